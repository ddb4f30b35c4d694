/*
 * Classifies the network connection kind; Unknown is zero and so the default, while None is four.
 */
namespace Contract.Enums
{
    public enum NetworkType
    {
        Unknown = 0,
        InfrastructureAP = 1,
        ControllerAP = 2,
        WiredLAN = 3,
        None = 4
    }
}
