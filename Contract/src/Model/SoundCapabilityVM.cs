namespace Contract.Model
{
    /// <summary>
    /// View model for a sound capability with its controller's display and network details. Unlike
    /// LayoutCapabilityVM, it has no DCC address or type id, and it serves as the base of
    /// OnlineSoundCapabilityVM.
    /// </summary>
    public class SoundCapabilityVM
    {
        public int CapabilityCategoryId { get; set; }
        public int CapabilityId { get; set; }
        public string DisplayName { get; set; }
        public string CapabilityName { get; set; }
        public int ControllerId { get; set; }
        public int ControllerChannel { get; set; }
        public string Product { get; set; }
        public string IPAddress { get; set; }
        public string MacAddress { get; set; }
        public string SSid { get; set; }
        public string APSSID { get; set; }
  }
}
