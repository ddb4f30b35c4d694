/*
 * An SSID and password pair.
 */
namespace Contract.ServiceModel
{
    public class NetworkInfo
    {
        public string Ssid { get; set; }
        public string Password { get; set; }
    }
}
