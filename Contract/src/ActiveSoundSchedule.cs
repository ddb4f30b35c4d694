/*
 * Holds the schedule and live operating parameters for one channel.
 */
using Contract;

namespace Contract
{
    public class ActiveSoundSchedule
    {
        public string ChannelId;
        public SoundScheduleM SoundSchedule;
        public LocoOperatingParameters OperatingParameters;
    }
}
