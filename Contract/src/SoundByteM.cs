/*
 * Describes one sound clip, with its numeric id, name, file name, uuid string and duration. It has
 * no logic.
 */
namespace Contract
{
    public class SoundByteM
    {
        private uint _id;
        private string _name;
        private string _fileName;
        private string sbUuid;
        private double duration;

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

        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
            }
        }

        /// <summary>
        /// Kept as a plain string with no Guid view, so its format is whatever the caller assigns.
        /// </summary>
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

        public double Duration
        {
            get
            {
                return duration;
            }
            set
            {
                duration = value;
            }
        }
    }
}
