/*
 * Contract for Wi-Fi scanning, connecting by SSID, and reporting the current connection.
 */
using Contract.ServiceModel;
using System.Collections.Generic;

namespace Contract.Interface
{
    public interface IWifiService2
    {
        /// <summary>
        /// Results arrive through the complete callback, not as a return value; prefix defaults to
        /// null.
        /// </summary>
        void GetNetworkSSIDs(System.Action<IEnumerable<NetworkInfo>> complete, string prefix = null);

        /// <summary>
        /// Reports the outcome as a bool; password defaults to null.
        /// </summary>
        bool Connect(string ssid, string password = null);

        string ConnectedSsid();

        string ConnectedIpSubnet(int lsIp);

        void Disconnect();
    }
}
