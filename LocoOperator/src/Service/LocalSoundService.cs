/*
 * Plays sounds from loaded sound packs according to a locomotive's operating state. Packs come
 * from a PackFileManager created on first use, and sound schedules are looked up by SbUuid across
 * all packs. StartSoundSchedule binds a schedule to a channel id in ActiveSchedules, and each
 * later UpdateOperatingParameters call for that channel picks, per player channel, a repeating or
 * cyclic sound whose speed range holds the current scale speed, or stops that channel.
 * ManualInitiate plays one-shot sounds chosen by initiator name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Contract;
using Contract.Interface;
using Enum;

using PackFileService;
using SoundPackService.Contract;
using Xamarin.Forms;

namespace LocoOperator.Service
{
    public class LocalSoundService
    {
        /// <summary>
        /// Keyed by channel id, not schedule uuid, so each channel holds at most one active
        /// schedule.
        /// </summary>
        public Dictionary<string, ActiveSoundSchedule> _activeSchedules = new Dictionary<string, ActiveSoundSchedule>();

        private PackFileManager _packManager;
        private Task soundScheduleTask = null;
        private bool active = false;
        private const int ChuffsPerWheelRotation = 2;
        private const double WheelDiaFeet = 4.921;
        private const double FeetInMile = 5280;
        private const int SecondsInHour = 3600;
        private const int ChuffsPerMile = 2144;
        /// <summary>
        /// Milliseconds per chuff: milliseconds in an hour divided by chuffs per hour at this
        /// speed, truncated. Example: speed 60 gives 3,600,000 / 128,640 = 27. Speed must be
        /// positive; 0 divides by zero.
        /// </summary>
        private int ChuffPeriodMs(int speed)
        {
            return (SecondsInHour * 1000) / (speed * ChuffsPerMile);
        }

        private PackFileManager PackManager => _packManager ?? (_packManager = new PackFileManager());

        private ISoundPlayer _soundPlayer;
        private ISoundPlayer SoundPlayer => _soundPlayer ?? (_soundPlayer = DependencyService.Get<ISoundPlayer>());

        public Dictionary<string, ActiveSoundSchedule> ActiveSchedules => _activeSchedules;

        private ProjectFileM _activePack;
        public ProjectFileM ActivePack
        {
            get
            {
                return _activePack;
            }
            set
            {
                _activePack = value;
            }
        }

        public void LoadAllPacks()
        {
            PackManager.LoadAllPacks();
        }

        /// <summary>
        /// Only a known pack name changes ActivePack and sets active; an unknown name leaves both
        /// as they were.
        /// </summary>
        public void PlayPack(string packName, string scheduleName)
        {
            if (PackManager.Packs.ContainsKey(packName))
            {
                ActivePack = PackManager.Packs[packName];
                active = true;
                soundScheduleTask = new Task(() =>
                {
                    do
                    {

                    }
                    while (active);
                });
            }
        }
        /// <summary>
        /// Clears only the flag PlayPack sets; ActiveSchedules and channels already playing are
        /// left as they are.
        /// </summary>
        public void Stop()
        {
            active = false;
        }
        /// <summary>
        /// Every scheduled sound in the schedule whose manual initiator has this name plays once;
        /// an unknown schedule uuid returns without playing anything.
        /// </summary>
        public void ManualInitiate(string soundScheduleUId, string initiatorName)
        {
            SoundScheduleM ss = FindSoundSchedule(soundScheduleUId);
            IEnumerable<ScheduledSoundM> matchingManualScheduledSounds = ss?.ScheduledSounds.Where(ss => ss.Initiator is ManualScheduledSoundInitiator && (ss.Initiator as ManualScheduledSoundInitiator).InitiatorName == initiatorName);
            if (matchingManualScheduledSounds == null)
                return;
            foreach (ScheduledSoundM scheduledSound in matchingManualScheduledSounds)
            {
                // Finds the pack that holds this schedule, the same one on every pass, to look up
                // the sound byte by uuid.
                ProjectFileM project = PackManager.Packs.Values.FirstOrDefault(sp => sp.SoundSchedules.Select(ss => ss.SbUuid).Contains(soundScheduleUId));
                if (project != null)
                {
                    SoundByteM soundByte = project.SoundBytes.FirstOrDefault(sb => sb.SbUuid == scheduledSound.SbUuid);
                    SoundPlayer.PlayOnce(soundByte.FileName);
                }
            }
        }

        public IEnumerable<SoundScheduleM> SoundSchedules => PackManager.Packs.Values.SelectMany(sp => sp.SoundSchedules);

        /// <summary>
        /// Returns the first match across packs in enumeration order, or null.
        /// </summary>
        public SoundScheduleM FindSoundSchedule(string soundScheduleUId)
        {
            return SoundSchedules.FirstOrDefault(ss => ss.SbUuid == soundScheduleUId);
        }

        /// <summary>
        /// Looks up by channel id; null when that channel has no active schedule.
        /// </summary>
        private SoundScheduleM GetActiveSoundSchedule(string soundScheduleUId)
        {
            if (!ActiveSchedules.ContainsKey(soundScheduleUId))
                return null;
            return ActiveSchedules[soundScheduleUId].SoundSchedule;
        }

        /// <summary>
        /// Registers the schedule on channelId with default operating parameters; sounds start only
        /// on the next UpdateOperatingParameters. Dictionary.Add throws if channelId is already
        /// active, so StopSoundSchedule must come first. An unknown uuid does nothing.
        /// </summary>
        internal void StartSoundSchedule(string soundScheduleUId, string channelId)
        {
            SoundScheduleM ss = FindSoundSchedule(soundScheduleUId);
            ProjectFileM project = PackManager.Packs.Values.FirstOrDefault(sp => sp.SoundSchedules.Select(ss => ss.SbUuid).Contains(soundScheduleUId));
            if (ss != null)
            {
                ActiveSchedules.Add(channelId, new ActiveSoundSchedule
                {
                    ChannelId = channelId,
                    SoundSchedule = ss,
                    OperatingParameters = new LocoOperatingParameters()
                });
                soundScheduleTask = new Task(() =>
                {
                    do
                    {

                    }
                    while (active);
                });
            }

        }

        /// <summary>
        /// Removing a channel that is not active does nothing.
        /// </summary>
        internal void StopSoundSchedule(string channelId)
        {
            ActiveSchedules.Remove(channelId);
        }

        /// <summary>
        /// The schedule must exist; a null from FindSoundSchedule makes this throw.
        /// </summary>
        internal IEnumerable<ManualScheduledSoundInitiator> GetManualInitiators(string soundScheduleUId) =>
            FindSoundSchedule(soundScheduleUId).ScheduledSounds
                .Select(ss => ss.Initiator).Where(ssi => ssi is ManualScheduledSoundInitiator).Select(ssi => ssi as ManualScheduledSoundInitiator);

        /// <summary>
        /// Ignored for channels without an active schedule.
        /// </summary>
        internal void UpdateOperatingParameters(string channelId, LocoOperatingParameters operatingParameters)
        {
            if (ActiveSchedules.ContainsKey(channelId))
            {
                ActiveSoundSchedule activeSchedule = ActiveSchedules[channelId];
                activeSchedule.OperatingParameters = operatingParameters;
                ProjectFileM sp = PackManager.Packs.Values.FirstOrDefault(sp => sp.SoundSchedules.Select(ss => ss.SbUuid).Contains(activeSchedule.SoundSchedule.SbUuid));
                // Each group is one player channel and ends with at most one sound playing, or
                // with the channel stopped.
                foreach (var scheduledSounds in activeSchedule.SoundSchedule.ScheduledSounds.GroupBy(ss => new { ss.Channel }))
                {
                    bool played = false;
                    // The first range initiator whose inclusive bounds hold ScaleSpeed wins; where
                    // ranges meet at one speed, list order decides.
                    foreach (var scheduledSound in scheduledSounds.Where(ss => ss.Initiator is RangeScheduledSoundInitiator))
                    {
                        var initiator = scheduledSound.Initiator as RangeScheduledSoundInitiator;
                        var reference = initiator.ReferenceVariable;
                        if (reference == ReferenceVariable.Speed)
                        {
                            if (activeSchedule.OperatingParameters.ScaleSpeed >= initiator.LowThreshold &&
                                activeSchedule.OperatingParameters.ScaleSpeed <= initiator.HighThreshold)
                            {
                                var soundByte = sp.SoundBytes.FirstOrDefault(sb => sb.SbUuid == scheduledSound.SbUuid);
                                SoundPlayer.PlayRepeat(soundByte.FileName, (int)scheduledSound.Channel, soundByte.Duration);
                                played = true;
                            }
                        }
                        if (played) break;
                    }
                    // The Where reads played lazily, so once a range sound has played this loop
                    // yields nothing; range sounds take priority over cyclic ones.
                    foreach (var scheduledSound in scheduledSounds.Where(ss => !played && ss.Initiator is CyclicRangeScheduledSoundInitiator))
                    {
                        var cyclicInitiator = scheduledSound.Initiator as CyclicRangeScheduledSoundInitiator;
                        var reference = cyclicInitiator.ReferenceVariable;
                        if (reference == ReferenceVariable.Speed)
                        {
                            if (activeSchedule.OperatingParameters.ScaleSpeed >= cyclicInitiator.LowThreshold &&
                                activeSchedule.OperatingParameters.ScaleSpeed <= cyclicInitiator.HighThreshold)
                            {
                                var soundByte = sp.SoundBytes.FirstOrDefault(sb => sb.SbUuid == scheduledSound.SbUuid);
                                // Example: at speed 60 with PeriodsInFile 4, period = 27 * 4 = 108
                                // ms.
                                var period = ChuffPeriodMs(activeSchedule.OperatingParameters.ScaleSpeed) * cyclicInitiator.PeriodsInFile;
                                SoundPlayer.PlayCyclic(soundByte.FileName, (int)scheduledSound.Channel, soundByte.Duration, period);
                                played = true;
                            }
                        }
                        if (played) break;
                    }
                    if (!played)
                    {
                        // With no sound in range at this speed, the group's channel is silenced.
                        SoundPlayer?.Stop((int)scheduledSounds.Key.Channel);
                    }
                }
            }
        }
    }
}
