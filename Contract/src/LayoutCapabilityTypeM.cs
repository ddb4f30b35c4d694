/*
 * Describes a layout capability type, with its category, name, command and settings command.
 */
namespace Contract
{
    public class LayoutCapabilityTypeM
    {
        public int CapabilityTypeId { get; set; }
        public int CapabilityCategoryId { get; set; }
        public string DisplayName { get; set; }
        public string Command { get; set; }
        public string SettingsCommand { get; set; }
    }
}
