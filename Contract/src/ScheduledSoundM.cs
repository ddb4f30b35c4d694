/*
 * One sound in a schedule: it names a sound byte by uuid and id, holds the initiator that decides
 * when it plays, and sets a play mode and an output channel.
 */
using System;

namespace Contract
{
    public class ScheduledSoundM
    {
        private uint _id;
        private string _name;
        private string _sbUuid;
        private uint _sbId;
        /// <summary>
        /// Can hold any ScheduledSoundInitiator subtype, and the base type exposes only the
        /// initiation type and the reference uuid.
        /// </summary>
        private ScheduledSoundInitiator _initiator;
        private global::Enum.PlayMode _playMode;
        private uint _channel;

        public uint Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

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
                return _sbUuid;
            }
            set
            {
                _sbUuid = value;
            }
        }
        public uint SbId
        {
            get
            {
                return _sbId;
            }
            set
            {
                _sbId = value;
            }
        }

        public ScheduledSoundInitiator Initiator
        {
            get
            {
                return _initiator;
            }
            set
            {
                _initiator = value;
            }
        }
        public bool IsThresholdInitiated
        {
            get
            {
                // True only for the increasing and decreasing speed-threshold types. A null
                // Initiator throws NullReferenceException.
                return Initiator.InitiationType == global::Enum.InitiationType.SpeedThresholdDecreasing || Initiator.InitiationType == global::Enum.InitiationType.SpeedThresholdIncreasing;
            }
        }
        public global::Enum.PlayMode PlayMode
        {
            get
            {
                return _playMode;
            }
            set
            {
                _playMode = value;
            }
        }
        public uint Channel
        {
            get
            {
                return _channel;
            }
            set
            {
                _channel = value;
            }
        }
    }
}
