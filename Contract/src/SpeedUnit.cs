/*
 * Speed units, miles or kilometres per hour, with default codes MPH 0 and KPH 1.
 */
namespace Contract
{
    public enum SpeedUnit
    {
        MPH,
        KPH
    }
}
