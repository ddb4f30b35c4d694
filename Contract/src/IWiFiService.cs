/*
 * Declares operations to list Wi-Fi adapter ids and, for a given adapter id, list SSIDs, read the
 * connected SSID, connect or disconnect.
 */
using System.Collections.Generic;

namespace Contract {
    public interface IWiFiService {
        IEnumerable<string> GetAdapterIds();
        IEnumerable<string> GetNetworkSSIds(string adapterId);
        string GetConnectedNetworkSSiD(string adapterId);
        /// <summary>
        /// Callers that omit requireOpen pass false.
        /// </summary>
        bool Connect(string adapterId, string sSID, bool requireOpen = false);
        void Disconnect(string adapterId);
    }
}
