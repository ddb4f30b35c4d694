/*
 * The abstract base for sound initiators, holding the initiation type and one reference-variable
 * uuid. The uuid is stored as text, and RefVariableGuid0 converts it to and from a Guid.
 */
using System;
using System.Xml.Serialization;

namespace Contract
{
    /// <summary>
    /// Lets XmlSerializer write and read a RangeScheduledSoundInitiator through a base-typed
    /// member. Only that one derived type is listed here.
    /// </summary>
    [XmlInclude(typeof(RangeScheduledSoundInitiator))]
    public abstract class ScheduledSoundInitiator
    {
        private global::Enum.InitiationType _initiationType;
        private string _refVariableUuid0;
        public global::Enum.InitiationType InitiationType
        {
            get
            {
                return _initiationType;
            }
            set
            {
                _initiationType = value;
            }
        }

        public string RefVariableUuid0
        {
            get
            {
                return _refVariableUuid0;
            }
            set
            {
                _refVariableUuid0 = value;
            }
        }
        /// <summary>
        /// The getter parses on every read and throws for a null or malformed string. The setter
        /// stores 32 uppercase hex digits with no hyphens.
        /// </summary>
        public Guid RefVariableGuid0
        {
            get
            {
                return new Guid(RefVariableUuid0);
            }
            set
            {
                _refVariableUuid0 = value.ToString().Replace("-", "").Replace("{", "").Replace("}", "").ToUpper();
            }
        }
        protected ScheduledSoundInitiator() { }
    }
}
