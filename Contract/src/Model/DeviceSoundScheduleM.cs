/*
 * Holds a named sound schedule with an enabled flag and a compound id; each lowercase setter is a
 * write-only alias into the field its PascalCase property reads.
 */
namespace Contract.Model
{
    public class DeviceSoundScheduleM
    {
        private int _id;
        private int _compoundId;
        private string _name;
        private bool _enabled;

        public int Id { get { return _id; } set { _id = value; } }
        public int CompoundId { get { return _compoundId; } set { _compoundId = value; } }
        /// <summary>
        /// Setting channel changes CompoundId.
        /// </summary>
        public int channel { set { _compoundId = value; } }
        public string Name { get { return _name; } set { _name = value; } }
        public string nschName { set { _name = value; } }
        public bool Enabled { get { return _enabled; } set { _enabled = value; } }
        public bool eSchEnable { set { _enabled = value; } }
    }
}
