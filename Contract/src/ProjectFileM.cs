/*
 * A sound project with a name, its file path, its sound bytes and its sound schedules.
 */
namespace Contract
{
    public class ProjectFileM
    {
        private string _name;
        private string _filePathName;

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
        public string FilePathName
        {
            get
            {
                return _filePathName;
            }
            set
            {
                _filePathName = value;
            }
        }

        public SoundByteM[] SoundBytes { get; set; }
        public SoundScheduleM[] SoundSchedules { get; set; }
    }
}
