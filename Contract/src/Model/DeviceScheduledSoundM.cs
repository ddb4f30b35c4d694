/*
 * Holds one scheduled sound entry. Each backing field has a readable property, and most also have
 * a lowercase write-only alias that stores into the same field. The two reference-variable GUIDs
 * are kept as 32-character uppercase hex strings and exposed as Guid values. When none was set, a
 * fresh GUID is generated and stored on first read.
 */
using System;

namespace Contract.Model
{
    public class DeviceScheduledSoundM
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
        public string ssndName { get { return _name; } set { _name = value; } }
        /// <summary>
        /// Shares _name with ssndName, so setting either one changes what both return.
        /// </summary>
        public string Name { get { return _name; } set { _name = value; } }
        /// <summary>
        /// Parsed from SbUuid on every read; the Guid constructor throws when SbUuid is null or is
        /// not valid GUID text.
        /// </summary>
        public Guid Uuid { get { return new Guid(SbUuid); } }
        public string SbUuid { get { return _sbUuid; } set { _sbUuid = value; } }
        public string SchSndUuid { get { return _schSndUuid; } set { _schSndUuid = value; } }
        /// <summary>
        /// Write-only alias whose value is read back through SchSndUuid; the other lowercase
        /// setters below follow the same pattern for their own fields.
        /// </summary>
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
            // Reading has a side effect: when u0schUuid is null, a new GUID is stored there, so
            // later reads return that same value instead of a new one each time. A non-null string
            // that is not valid GUID text makes new Guid throw.
            get {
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
                // The default ToString gives the 36-character form of 8-4-4-4-12 hex groups joined
                // by hyphens. Removing the hyphens leaves 32 hex digits, which are then
                // uppercased: the same form the getter generates and parses back.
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
        /// Unlike cschChannel, this alias writes _compoundId, so setting channel changes CompoundId
        /// and leaves Channel as it was.
        /// </summary>
        public int channel { set { _compoundId = value; } }
    }
}
