namespace Contract.Model
{
    /// <summary>
    /// View model joining a layout capability with its category, type display name, DCC address and
    /// controller network details, so one object carries what is needed to show and reach it.
    /// OnlineLayoutCapabilityVM extends it with live availability.
    /// </summary>
    public class LayoutCapabilityVM
    {
        public int CapabilityCategoryId { get; set; }
        public int CapabilityId { get; set; }
        public string DisplayName { get; set; }
        public string CapabilityName { get; set; }
        public string TypeDisplayName { get; set; }
        public int ControllerId { get; set; }
        public int ControllerChannel { get; set; }
        public int CapabilityTypeId { get; set; }
        public string Product { get; set; }
        public string IPAddress { get; set; }
        public string MacAddress { get; set; }
        public int DccAddr { get; set; }
        public string SSid { get; set; }
        public string APSSID { get; set; }

        /// <summary>
        /// Neither Command nor SettingsCommand is set by the OnlineLayoutCapabilityVM constructor.
        /// </summary>
        public string Command { get; set; }
        public string SettingsCommand { get; set; }


    }
}
