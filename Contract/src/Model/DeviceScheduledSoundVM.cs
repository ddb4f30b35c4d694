/*
 * Carries a scheduled sound together with the controller it runs on. ControllerId, CapabilityId,
 * ControllerChannel and the network identifiers sit beside the same sound fields as
 * DeviceScheduledSoundM. Lowercase setters are write-only aliases into the backing fields that the
 * PascalCase properties read. The two reference-variable GUIDs are stored as uppercase hex without
 * hyphens and are generated on first read when absent.
 */
using System;

namespace Contract.Model
{
    public class DeviceScheduledSoundVM
    {
        private int _id;
        private string _name;
        private string _sbUuid;
        private string _schSndUuid;
        private int _schSndId;
        private int _channel;
        private int _itrFlags;
        private string _svGuid0;
        private string _svGuid1;
        private int _loThreshold0;
        private int _hiThreshold0;
        private int _loThreshold1;
        private int _hiThreshold1;
        private int _compoundId;

        public int Id { get { return _id; } set { _id = value; } }
        /// <summary>
        /// Plain auto-properties down to ControllerChannel; nothing here links them to the sound
        /// fields or checks their values.
        /// </summary>
        public int ControllerId { get; set; }
        public int CapabilityId { get; set; }

        public string Product { get; set; }
        public string IPAddress { get; set; }
        public string MacAddress { get; set; }
        public string SSid { get; set; }

        public string APSSID { get; set; }
        /// <summary>
        /// Kept apart from Channel, which is backed by _channel and set through cschChannel.
        /// </summary>
        public int ControllerChannel { get; set; }

        public string ssndName { get { return _name; } set { _name = value; } }
        /// <summary>
        /// Same backing field as ssndName; this class calls it ManualSoundName, where
        /// DeviceScheduledSoundM calls it Name.
        /// </summary>
        public string ManualSoundName { get { return _name; } set { _name = value; } }
        /// <summary>
        /// Parses SbUuid again on each read and throws if SbUuid is null or is not GUID text.
        /// </summary>
        public Guid Uuid { get { return new Guid(SbUuid); } }
        public string SbUuid { get { return _sbUuid; } set { _sbUuid = value; } }
        public string SchSndUuid { get { return _schSndUuid; } set { _schSndUuid = value; } }
        public string bschBtId { set { _schSndUuid = value; } }
        public int SchSndId { get { return _schSndId; } set { _schSndId = value; } }
        public int ischBtId { set { _schSndId = value; } }
        public int Channel { get { return _channel; } set { _channel = value; } }
        public int cschChannel { set { _channel = value; } }
        public int ItrFlags { get { return _itrFlags; } set { _itrFlags = value; } }
        public int itrFlags { set { _itrFlags = value; } }
        public string u0schUuid { get { return _svGuid0; } set { _svGuid0 = value; } }
        public Guid RefVariableGuid0
        {
            // A null u0schUuid is filled with a new GUID in 32-digit uppercase form before
            // parsing, so the first read fixes the value for all later reads.
            get
            {
                if (u0schUuid == null)
                {
                    u0schUuid = System.Guid.NewGuid().ToString()
                        .Replace("-", string.Empty)
                        .Replace("{", string.Empty)
                        .Replace("}", string.Empty)
                        .ToUpper();
                }
                return new Guid(u0schUuid);
            }
            set
            {
                // Turns any Guid into the same form the getter creates, so a value set here and
                // then read back compares equal.
                string valueString = value.ToString();
                u0schUuid = valueString
                    .Replace("-", string.Empty)
                    .Replace("{", string.Empty)
                    .Replace("}", string.Empty)
                    .ToUpper();
            }
        }
        public string u1schUuid { get { return _svGuid1; } set { _svGuid1 = value; } }
        public Guid RefVariableGuid1
        {
            get
            {
                // Same lazy generation as RefVariableGuid0, but into u1schUuid; the two GUIDs are
                // created independently of each other.
                if (u1schUuid == null)
                {
                    u1schUuid = System.Guid.NewGuid().ToString()
                                   .Replace("-", string.Empty)
                                   .Replace("{", string.Empty)
                                   .Replace("}", string.Empty)
                                   .ToUpper();
                }
                return new Guid(u1schUuid);
            }
            set
            {
                string valueString = value.ToString();
                u1schUuid = valueString
                    .Replace("-", string.Empty)
                    .Replace("{", string.Empty)
                    .Replace("}", string.Empty)
                    .ToUpper();
            }
        }
        public int LoThreshold0 { get { return _loThreshold0; } set { _loThreshold0 = value; } }
        public int l0schThrsh { set { _loThreshold0 = value; } }
        public int HiThreshold0 { get { return _hiThreshold0; } set { _hiThreshold0 = value; } }
        public int h0schThrsh { set { _hiThreshold0 = value; } }
        public int LoThreshold1 { get { return _loThreshold1; } set { _loThreshold1 = value; } }
        public int l1schThrsh { set { _loThreshold1 = value; } }
        public int HiThreshold1 { get { return _hiThreshold1; } set { _hiThreshold1 = value; } }
        public int h1schThrsh { set { _hiThreshold1 = value; } }
        public int CompoundId { get { return _compoundId; } set { _compoundId = value; } }
        /// <summary>
        /// Writes CompoundId, not Channel.
        /// </summary>
        public int channel { set { _compoundId = value; } }
    }
}
