/*
 * Wraps a SettingsVM, which holds a controller's control terms, thresholds, channels, addresses,
 * names, limits and identity fields such as the serial number and firmware version.
 */
namespace Contract
{
    public class TuningsVM
    {
        /// <summary>
        /// May be null, and the ManualTuningsVM constructor dereferences it without a check.
        /// </summary>
        public SettingsVM settings { get; set; }
    }

    /// <summary>
    /// restartCount, serialNumber, firmwareVersion, sSID and password exist only here and are not
    /// carried into ManualSettingsVM.
    /// </summary>
    public class SettingsVM
    {
        public int channel { get; set; }
        public int loPropTerm { get; set; }
        public int loThrsh { get; set; }
        public int mdPropTerm { get; set; }
        public int mdThrsh { get; set; }
        public int propTerm { get; set; }
        public int diffTerm { get; set; }
        public int intTerm { get; set; }
        public int mnSpd { get; set; }
        public int lcScale { get; set; }
        public int dccChan { get; set; }
        public int dcAddr { get; set; }
        public int dcEnabChan { get; set; }
        public int wiChan { get; set; }
        public int netNum { get; set; }
        public int cb1Addr { get; set; }
        public int cb2Addr { get; set; }
        public int dcMaxChan { get; set; }
        public string mdName { get; set; }
        public string dfncGuid { get; set; }
        public int fscanIp { get; set; }
        public int lscanIp { get; set; }
        public int dirRvsd { get; set; }
        public int lghtRvsd { get; set; }
        public string name { get; set; }
        public int restartCount { get; set; }
        public int serialNumber { get; set; }
        public string firmwareVersion { get; set; }
        public string sSID { get; set; }
        public string password { get; set; }
        public int mass { get; set; }
        public int currentLimit { get; set; }
        public int overCurrTime { get; set; }
        public int idleStop { get; set; }
    }
}
