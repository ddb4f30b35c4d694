/*
 * A display label and a text value for one settings row.
 */
namespace Contract
{    
    public class SettingVM
    {
        public string DisplayName { get; set; }
        public string Value { get; set; }
    }
}
