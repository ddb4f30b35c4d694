/*
 * A named sound schedule with its uuid and the scheduled sounds it contains.
 */
namespace Contract
{
    public class SoundScheduleM
    {
        private string _name;
        private string sbUuid;

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public string SbUuid
        {
            get
            {
                return sbUuid;
            }
            set
            {
                sbUuid = value;
            }
        }

        public ScheduledSoundM[] ScheduledSounds { get; set; }
    }
}
