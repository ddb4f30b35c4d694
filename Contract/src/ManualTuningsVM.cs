/*
 * Builds a ManualSettingsVM from a TuningsVM by copying each setting the two types share.
 * restartCount, serialNumber, firmwareVersion, sSID and password are left out because
 * ManualSettingsVM has no such members.
 */
namespace Contract
{
    public class ManualTuningsVM
    {

        /// <summary>
        /// Created in the constructor, so it is non-null on construction unless it is later
        /// reassigned.
        /// </summary>
        public ManualSettingsVM settings { get; set; }

        /// <summary>
        /// Both tuningsVM and tuningsVM.settings must be non-null, or the first copy throws
        /// NullReferenceException. A field added to both settings types is copied only once an
        /// assignment for it is added here.
        /// </summary>
        public ManualTuningsVM(TuningsVM tuningsVM)
        {
            // A new object is created so that later edits do not change tuningsVM.settings. The
            // ints are copied by value, and the strings share immutable references.
            this.settings = new ManualSettingsVM();
            this.settings.channel = tuningsVM.settings.channel;
            this.settings.loPropTerm = tuningsVM.settings.loPropTerm;
            this.settings.loThrsh = tuningsVM.settings.loThrsh;
            this.settings.mdPropTerm = tuningsVM.settings.mdPropTerm;
            this.settings.mdThrsh = tuningsVM.settings.mdThrsh;
            this.settings.propTerm = tuningsVM.settings.propTerm;
            this.settings.diffTerm = tuningsVM.settings.diffTerm;
            this.settings.intTerm = tuningsVM.settings.intTerm;
            this.settings.mnSpd = tuningsVM.settings.mnSpd;
            this.settings.lcScale = tuningsVM.settings.lcScale;
            this.settings.dccChan = tuningsVM.settings.dccChan;
            this.settings.dcAddr = tuningsVM.settings.dcAddr;
            this.settings.dcEnabChan = tuningsVM.settings.dcEnabChan;
            this.settings.wiChan = tuningsVM.settings.wiChan;
            this.settings.netNum = tuningsVM.settings.netNum;
            this.settings.cb1Addr = tuningsVM.settings.cb1Addr;
            this.settings.cb2Addr = tuningsVM.settings.cb2Addr;
            this.settings.dcMaxChan = tuningsVM.settings.dcMaxChan;
            this.settings.mdName = tuningsVM.settings.mdName;
            this.settings.dfncGuid = tuningsVM.settings.dfncGuid;
            this.settings.fscanIp = tuningsVM.settings.fscanIp;
            this.settings.lscanIp = tuningsVM.settings.lscanIp;
            this.settings.dirRvsd = tuningsVM.settings.dirRvsd;
            this.settings.lghtRvsd = tuningsVM.settings.lghtRvsd;
            this.settings.name = tuningsVM.settings.name;
            this.settings.mass = tuningsVM.settings.mass;
            this.settings.currentLimit = tuningsVM.settings.currentLimit;
            this.settings.overCurrTime = tuningsVM.settings.overCurrTime;
            this.settings.idleStop = tuningsVM.settings.idleStop;
        }
    }

    /// <summary>
    /// Mirrors SettingsVM's names and types, minus the five fields the constructor skips, so each
    /// member here has a matching source there.
    /// </summary>
    public class ManualSettingsVM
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
        public int mass { get; set; }
        public int currentLimit { get; set; }
        public int overCurrTime { get; set; }
        public int idleStop { get; set; }
    }
}
