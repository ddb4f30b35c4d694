/*
 * Builds one ProjectFileM in memory and serializes it to the given path, giving the tests a pack
 * file that the app finds in Downloads. Tests use ScheduleUId to name the steam schedule, and
 * check what the speaker plays through the sound file names and initiator names set here.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Contract;
using SoundPackService.Contract;

namespace LocoOperator.Tests
{
    /// <summary>
    /// Writes a sound pack (*.ssp) as the pack tools do: ProjectFileM as utf-8 XML. Its "Steam
    /// schedule" has a speed-range sound (horn.wav, scale speed 20 to 200, channel 1), a manual
    /// sound (bell.wav, initiator "Bell", channel 2) and a cyclic sound on channel 1 whose range
    /// (20 to 1000) takes in the first's (chuff.wav). Its "Électrique" schedule has a manual sound
    /// (horn.wav, initiator "Horn").
    /// </summary>
    internal static class SoundPack
    {
        /// <summary>
        /// This is the first schedule's SbUuid, used by tests that call ManualInitiate for that
        /// schedule.
        /// </summary>
        public const string ScheduleUId = "5C0E1B6A1A2B4C3D8E9F00112233AA01";

        public static void Write(string path)
        {
            // Scheduled sounds point at sound bytes through SbUuid: A1 is horn.wav, A2 is bell.wav
            // and A3 is chuff.wav. Both schedules use A1.
            var pack = new ProjectFileM
            {
                Name = "Steam",
                SoundBytes = new[]
                {
                    new SoundByteM { Id = 1, Name = "Horn", FileName = "horn.wav", SbUuid = "A1", Duration = 2 },
                    new SoundByteM { Id = 2, Name = "Bell", FileName = "bell.wav", SbUuid = "A2", Duration = 1 },
                    new SoundByteM { Id = 3, Name = "Chuff", FileName = "chuff.wav", SbUuid = "A3", Duration = 1 }
                },
                SoundSchedules = new[]
                {
                    new SoundScheduleM
                    {
                        // This name and "Électrique" appear in the loco's pack picker after
                        // "None", in this order.
                        Name = "Steam schedule",
                        SbUuid = ScheduleUId,
                        ScheduledSounds = new[]
                        {
                            new ScheduledSoundM { Id = 1, Name = "Running", SbUuid = "A1", Channel = 1, Initiator = new RangeScheduledSoundInitiator { ReferenceVariable = global::Enum.ReferenceVariable.Speed, LowThreshold = 20, HighThreshold = 200, RefVariableGuid0 = Guid.Empty } },
                            new ScheduledSoundM { Id = 2, Name = "Bell", SbUuid = "A2", Channel = 2, Initiator = new ManualScheduledSoundInitiator { InitiatorName = "Bell", PlayOnce = true, RefVariableGuid0 = Guid.Empty } },
                            new ScheduledSoundM { Id = 3, Name = "Chuffing", SbUuid = "A3", Channel = 1, Initiator = new CyclicRangeScheduledSoundInitiator { ReferenceVariable = global::Enum.ReferenceVariable.Speed, LowThreshold = 20, HighThreshold = 1000, PeriodsInFile = 4, RefVariableGuid0 = Guid.Empty } }
                        }
                    },
                    new SoundScheduleM
                    {
                        Name = "Électrique",
                        SbUuid = "5C0E1B6A1A2B4C3D8E9F00112233AA02",
                        ScheduledSounds = new[]
                        {
                            new ScheduledSoundM { Id = 1, Name = "Horn", SbUuid = "A1", Channel = 2, Initiator = new ManualScheduledSoundInitiator { InitiatorName = "Horn", PlayOnce = true, RefVariableGuid0 = new Guid("5A1D0001000040008000000000000001") } }
                        }
                    }
                }
            };
            // The derived initiator types are listed because Initiator holds subclasses;
            // XmlSerializer refuses types it was not told about.
            var serializer = new XmlSerializer(typeof(ProjectFileM), new[] { typeof(RangeScheduledSoundInitiator), typeof(CyclicRangeScheduledSoundInitiator), typeof(ManualScheduledSoundInitiator) });
            // UTF8Encoding(false) writes UTF-8 with no byte-order mark.
            using (var writer = XmlWriter.Create(path, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
            {
                // Disposing the writer at the end of the using block flushes and closes the file
                // before Write returns.
                serializer.Serialize(writer, pack);
            }
        }
    }
}
