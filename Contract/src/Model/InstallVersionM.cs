/*
 * Model holding a single integer installation version number.
 */
namespace Contract.Model
{
    public class InstallVersionM
    {
        public int VersionNumber { get; set; }
    }
}
