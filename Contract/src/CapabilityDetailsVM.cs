/*
 * Adds infrastructure network credentials to the capability record and stores it in the same table
 * as CapabilityVM.
 */
using SQLite;

namespace Contract
{
    /// <summary>
    /// Because it maps to the same table name as CapabilityVM, both types read and write the same
    /// rows, and this one adds two columns.
    /// </summary>
    [Table("CapabilityVM")]
    public class CapabilityDetailsVM : CapabilityVM
    {
        private string _InfrastructureSsid;
        private string _Password;

        public string InfrastructureSsid
        {
            get
            {
                return _InfrastructureSsid;
            }
            set
            {
                _InfrastructureSsid = value;
            }
        }
        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                _Password = value;
            }
        }
    }
}
