namespace Contract.Model
{
    /// <summary>
    /// Stored model tying a sound capability to a controller channel and type; here CapabilityName
    /// is an int.
    /// </summary>
    public class SoundCapabilityM
    {
        public int CapabilityId { get; set; }
        public int CapabilityName { get; set; }
        public int ControllerId { get; set; }
        public int ControllerChannel { get; set; }
        public int CapabilityTypeId { get; set; }

    }
}
