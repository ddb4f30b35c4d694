/*
 * Pairs a display label with a SpeedUnit value for a selection list.
 */
namespace Contract
{
    public class MileKMOption
    {
        public string DisplayName { get; set; }
        public SpeedUnit Id { get; set; }
    }
}
