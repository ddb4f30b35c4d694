using System.Collections.Generic;
using System.Linq;
using Contract;
using Java.Net;
using LocoOperator.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(WiredLanService))]
namespace LocoOperator.Droid
{
    /// <summary>
    /// Names of the phone's wired network adapters (Ethernet over USB), which are the adapters
    /// named "eth…".
    /// </summary>
    public class WiredLanService : IWiredLanService
    {
        public IEnumerable<string> GetAdapters()
        {
            return NetworkInterface.GetNetworkInterfaces().Where(ni => ni.IsUp && ni.Name.StartsWith("eth")).Select(ni => ni.Name).ToList();
        }
    }
}
