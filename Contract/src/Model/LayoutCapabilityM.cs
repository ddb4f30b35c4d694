namespace Contract.Model
{
    /// <summary>
    /// Stored model linking a layout capability to a controller channel, DCC address and type.
    /// </summary>
    public class LayoutCapabilityM
    {
        public int CapabilityId { get; set; }
        /// <summary>
        /// An int here, while LayoutCapabilityVM holds CapabilityName as a string.
        /// </summary>
        public int CapabilityName { get; set; }
        public int ControllerId { get; set; }
        public int ControllerChannel { get; set; }
        public int DccAddr { get; set; }
        public int CapabilityTypeId { get; set; }

    }
}
