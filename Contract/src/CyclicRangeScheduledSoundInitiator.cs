/*
 * A sound initiator that selects a reference variable and fires while a speed lies in a threshold
 * range, with an extra PeriodsInFile count that nothing here reads.
 */
using System;
using System.Collections.Generic;

namespace Contract
{
    public class CyclicRangeScheduledSoundInitiator : ScheduledSoundInitiator
    {
        private global::Enum.ReferenceVariable _referenceVariable;
        private int _periodsInFile;
        private uint _lowThreshold;
        private uint _highThreshold;
        /// <summary>
        /// Builds a new array of every ReferenceVariable value on each read.
        /// </summary>
        public IEnumerable<global::Enum.ReferenceVariable> ReferenceVariables
        {
            get { return (global::Enum.ReferenceVariable[])System.Enum.GetValues(typeof(global::Enum.ReferenceVariable)); }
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
        public int PeriodsInFile
        {
            get
            {
                return _periodsInFile;
            }
            set
            {
                _periodsInFile = value;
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
        /// The range is half-open. With Low 10 and High 20, speeds 10 and 19 fire but 20 does not.
        /// If Low is greater than or equal to High, it never fires.
        /// </summary>
        public bool IsInitiated(uint speed)
        {
            return speed >= LowThreshold && speed < HighThreshold;
        }
    }
}
