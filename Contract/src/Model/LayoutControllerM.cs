namespace Contract.Model
{
    /// <summary>
    /// Stored row for one layout controller, keyed by MacAddress and APSSID.
    /// </summary>
    public class LayoutControllerM
    {
        public int ControllerId { get; set; }
        public string DisplayName { get; set; }
        public string Product { get; set; }
        public string IPAddress { get; set; }
        public string MacAddress { get; set; }
        public string SSid { get; set; }
        public string APSSID { get; set; }
    }
}
