/*
 * A sound initiator triggered by name rather than by a speed range, with a flag for playing only
 * once.
 */
using Contract;

namespace SoundPackService.Contract
{
    public class ManualScheduledSoundInitiator : ScheduledSoundInitiator
    {
        private string _initiatorName;
        public string InitiatorName
        {
            get
            {
                return _initiatorName;
            }
            set
            {
                _initiatorName = value;
            }
        }
        public bool PlayOnce { get; set; }
        public ManualScheduledSoundInitiator() : base() { }
    }
}
