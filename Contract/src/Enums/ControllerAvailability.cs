/*
 * Tracks whether a controller is reachable; Unknown is zero, the default, and the starting value
 * in the online capability view models.
 */
namespace Contract.Enums
{
   public enum ControllerAvailability
    {
        Unknown = 0,
        Unavailable = 1,
        Available = 2
    }
}
