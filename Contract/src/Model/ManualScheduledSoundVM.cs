using System;

namespace Contract.Model
{
    /// <summary>
    /// View model for a manually scheduled sound, adding the controller's display and network
    /// details, an on/off State and a PlayOnce flag read from ItrFlags. Like the stored model, it
    /// keeps the signal id as a string and exposes it as a Guid.
    /// </summary>
    public class ManualScheduledSoundVM
    {
        public int ManualScheduledSoundId { get; set; }
        public string SchSndUuid { get; set; }
        public int CapabilityId { get; set; }
        public int ControllerId { get; set; }
        public string DisplayName { get; set; }
        public string Product { get; set; }
        public string IPAddress { get; set; }
        public string MacAddress { get; set; }
        public string SSid { get; set; }
        public string APSSID { get; set; }
        public int ControllerChannel { get; set; }
        public string ManualSoundName { get; set; }
        /// <summary>
        /// Backing string for both SignalUuid and SignalGuid; it is null until set.
        /// </summary>
        private string _signalUuid=null;
        public string SignalUuid
        {
            get
            {
                return _signalUuid;

            }
            set {
                _signalUuid = value;
            }
        }

        public Guid SignalGuid
        {
            get
            {
                // Parses on each read, so a null or malformed SignalUuid makes this getter throw.
                return new Guid(_signalUuid);
            }
            set
            {
                // Stores the Guid as 32 uppercase hex digits without hyphens, a form the
                // constructor above can parse back.
                _signalUuid = value.ToString().Replace("-","").Replace("{","").Replace("}","").ToUpper();
            }
        }
        public int ItrFlags { get; set; }
        public bool State { get; set; }
        /// <summary>
        /// Only bit 0 of ItrFlags counts: flags 5 (binary 101) give true, while flags 4 (binary
        /// 100) give false.
        /// </summary>
        public bool PlayOnce { get { return (ItrFlags & 1) != 0; } }

    }
}
