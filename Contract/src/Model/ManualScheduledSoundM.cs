using System;

namespace Contract.Model
{
   /// <summary>
   /// Stored model of a manually scheduled sound on a controller channel; its signal id is kept as
   /// a string with a Guid view over the same field.
   /// </summary>
   public class ManualScheduledSoundM
    {
        public int ManualScheduledSoundId { get; set; }
        public string SchSndUuid { get; set; }
        public int CapabilityId { get; set; }
        public int ControllerId { get; set; }
        public int ControllerChannel { get; set; }
        /// <summary>
        /// An int here, unlike the string ManualSoundName of ManualScheduledSoundVM.
        /// </summary>
        public int ManualSoundName { get; set; }
        /// <summary>
        /// Backing string shared by SignalUuid and SignalGuid; it stays null until one of them is
        /// set.
        /// </summary>
        private string _signalUuid = null;
        public string SignalUuid
        {
            get
            {
                return _signalUuid;
            }
            set
            {
                _signalUuid = value;
            }
        }

        public Guid SignalGuid
        {
            get
            {
                // Parses on every read, so a null or malformed SignalUuid makes this getter throw.
                return new Guid(_signalUuid);
            }
            set
            {
                // Stores 32 uppercase hex digits with no hyphens or braces, a form the Guid
                // constructor above parses back.
                _signalUuid = value.ToString().Replace("-", "").Replace("{", "").Replace("}", "").ToUpper();
            }
        }
        public int ItrFlags { get; set; }
    }
}
