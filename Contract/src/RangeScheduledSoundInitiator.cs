/*
 * A sound initiator that fires while a chosen reference variable's speed is in a range. Unlike the
 * cyclic variant, it has no PeriodsInFile.
 */
using System;
using System.Collections.Generic;
using Contract;

namespace Contract
{
    public class RangeScheduledSoundInitiator : ScheduledSoundInitiator
    {
        private global::Enum.ReferenceVariable _referenceVariable;
        private uint _lowThreshold;
        private uint _highThreshold;
        /// <summary>
        /// Returns a new array of all ReferenceVariable values on each read.
        /// </summary>
        public IEnumerable<global::Enum.ReferenceVariable> ReferenceVariables
        {
            get {return  (global::Enum.ReferenceVariable[])System.Enum.GetValues(typeof(global::Enum.ReferenceVariable)); }
        }
        public global::Enum.ReferenceVariable ReferenceVariable
        {
            get
            {
                return _referenceVariable;
            }
            set
            {
                _referenceVariable = value;
            }
        }
        public uint LowThreshold
        {
            get
            {
                return _lowThreshold;
            }
            set
            {
                _lowThreshold = value;
            }
        }
        public uint HighThreshold
        {
            get
            {
                return _highThreshold;
            }
            set
            {
                _highThreshold = value;
            }
        }
        /// <summary>
        /// The low bound is inclusive and the high bound exclusive. With Low 5 and High 5, nothing
        /// fires. With Low 0 and High 1, only speed 0 fires.
        /// </summary>
        public bool IsInitiated(uint speed)
        {
            return speed >= LowThreshold && speed < HighThreshold;
        }
    }
}
