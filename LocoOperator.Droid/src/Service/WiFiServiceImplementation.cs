/*
 * Android Wi-Fi service behind IWiFiService: it scans for networks, reports the connected SSID,
 * disconnects, and connects to an SSID by creating or reusing a saved network configuration.
 * Connect and GetNetworkSSIds block the caller on one AutoResetEvent that broadcast receivers set,
 * with each wait bounded by WAIT_MS. A single adapter id is reported, and the adapterId arguments
 * are not used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Android.Systems;

using Contract;
using Encoding = System.Text.Encoding;
using Thread = Java.Lang.Thread;

namespace LocoOperator.Droid.Service
{
    public class WiFiServiceImplementation : IWiFiService
    {
        #region Class WifiReceiver
        /// <summary>
        /// Forwards every broadcast it receives to the WifiBroadcast subscribers; with none
        /// subscribed, the broadcast is dropped.
        /// </summary>
        public class WifiReceiver : BroadcastReceiver
        {
            public event WifiBroadcastEvent WifiBroadcast;
            public delegate void WifiBroadcastEvent(Context context, Intent intent);

            public override void OnReceive(Context context, Intent intent)
            {
                if (WifiBroadcast != null)
                {
                    WifiBroadcast(context, intent);
                }
            }
        }
        #endregion

        /// <summary>
        /// Shared by every wait. Because it resets automatically, a successful wait consumes the
        /// signal, and any receiver registered here can end whichever wait is pending.
        /// </summary>
        private AutoResetEvent handle;
        private Handler handler;

        // maximum time to wait in milliseconds for a broadcast
        private const int WAIT_MS = 2000;

        public WiFiServiceImplementation()
        {
            // Receivers are scheduled on this thread's looper, so OnReceive can set handle while
            // the caller sits blocked in WaitOne, even when the caller is the main thread.
            HandlerThread thread = new HandlerThread("MyNewThread");
            thread.Start();
            Looper looper = thread.Looper;
            handler = new Handler(looper);

            var receiver = new WiFiServiceImplementation.WifiReceiver();
            receiver.WifiBroadcast += WifiReceiver_WifiBroadcast;

            IntentFilter filter = new IntentFilter("android.net.wifi.supplicant.CONNECTION_CHANGE");
            filter.AddAction("android.net.wifi.WIFI_STATE_CHANGED");
            // This receiver is held only in a local and is not unregistered here, so connection
            // and Wi-Fi state changes keep signalling handle for as long as it stays registered.
            Application.Context.RegisterReceiver(receiver, filter, null, handler);
            handle = new AutoResetEvent(false);
        }

        public bool Connect(string adapterId, string sSID, bool requireOpen)
        {
            bool returnValue;
            WifiManager wifiManager = (WifiManager)Application.Context.GetSystemService(Context.WifiService);
            // Saved configurations store the SSID in double quotes, so "Depot" is matched as
            // "\"Depot\"".
            var ssid = string.Format("\"{0}\"", sSID);
            string preSharedKey = null;
            // With Wi-Fi disabled there is no list of configured networks.
            WifiConfiguration wifiConfig = wifiManager.ConfiguredNetworks?.FirstOrDefault(n => n.Ssid == ssid);
            int networkId;

            if (wifiConfig != null)
            {
                // With requireOpen, an existing entry is opened up, saved and then removed, so the
                // branch below adds a fresh open configuration instead; networkId is overwritten
                // there.
                if (requireOpen)
                {
                    wifiConfig.AllowedKeyManagement.Set((int)KeyManagementType.None);
                    wifiManager.UpdateNetwork(wifiConfig);
                    wifiManager.RemoveNetwork(wifiConfig.NetworkId);
                    wifiConfig = null;
                    networkId = -1;
                }
            }

            if (wifiConfig == null)
            {
                // A new configuration has no pre-shared key and allows only key management None,
                // so it describes an open network; the protocol and cipher bits are set alongside.
                wifiConfig = new WifiConfiguration();
                wifiConfig.Ssid = ssid;
                wifiConfig.PreSharedKey = preSharedKey;

                wifiConfig.AllowedProtocols.Set((int)WifiProtocol.Wpa);
                wifiConfig.AllowedProtocols.Set((int)WifiProtocol.Rsn);

                wifiConfig.AllowedPairwiseCiphers.Set((int)PairwiseCipherType.Ccmp);
                wifiConfig.AllowedPairwiseCiphers.Set((int)PairwiseCipherType.Tkip);

                wifiConfig.AllowedGroupCiphers.Set((int)GroupCipherType.Ccmp);
                wifiConfig.AllowedGroupCiphers.Set((int)GroupCipherType.Tkip);
                wifiConfig.AllowedGroupCiphers.Set((int)GroupCipherType.Wep104);
                wifiConfig.AllowedGroupCiphers.Set((int)GroupCipherType.Wep40);
                
                wifiConfig.AllowedKeyManagement.Set((int)KeyManagementType.None); // for open networks

                wifiConfig.HiddenSSID = false;
                wifiConfig.StatusField = WifiStatus.Disabled;

                // AddNetwork returns -1 when the configuration cannot be added.
                networkId = wifiManager.AddNetwork(wifiConfig);
            }
            else
            {
                networkId = wifiConfig.NetworkId;
            }

            var receiver = new WiFiServiceImplementation.WifiReceiver();
            receiver.WifiBroadcast += WifiReceiver_WifiBroadcast;
            IntentFilter filter = new IntentFilter();
            filter.AddAction("android.net.wifi.supplicant.STATE_CHANGE");
            // A per-call receiver for supplicant state changes, unregistered once the three waits
            // are over.
            Application.Context.RegisterReceiver(receiver, filter, null, handler);

            // Each Reset, action, WaitOne pair blocks the caller until some broadcast arrives
            // after the action, or for WAIT_MS when a step raises none.
            handle.Reset();
            wifiManager.Disconnect();
            handle.WaitOne(WAIT_MS);

            handle.Reset();
            // The result only says whether enabling succeeded, not whether a connection came up;
            // passing true asks the system to disable the other networks. With three waits of
            // WAIT_MS each, Connect can block for about 6000 ms.
            returnValue = wifiManager.EnableNetwork(networkId, true);
            handle.WaitOne(WAIT_MS);

            handle.Reset();
            wifiManager.CreateWifiLock(WifiMode.Full, "myLockId");
            handle.WaitOne(WAIT_MS);

            Application.Context.UnregisterReceiver(receiver);

            return returnValue;
        }

        public void Disconnect(string adapterId)
        {
            WifiManager wifiManager = WifiManager.FromContext(Application.Context);
            wifiManager.Disconnect();
        }

        public IEnumerable<string> GetAdapterIds()
        {
            // The only adapter; every other method ignores adapterId.
            return new[] { "1" };
        }

        public string GetConnectedNetworkSSiD(string adapterId)
        {
            var wifiManager = WifiManager.FromContext(Application.Context);
            var wifiInfo = wifiManager.ConnectionInfo;

            // Reports an SSID only once the supplicant has completed, otherwise an empty string.
            // Quotes are stripped, so "\"Depot\"" becomes "Depot".
            if (wifiInfo.SupplicantState == SupplicantState.Completed)
            {
                return wifiInfo?.SSID.Replace("\"", string.Empty);
            }

            return string.Empty;
        }

        public IEnumerable<string> GetNetworkSSIds(string adapterId)
        {

            WifiManager wifiManager = WifiManager.FromContext(Application.Context);
            var wifiReceiver = new WiFiServiceImplementation.WifiReceiver();
            wifiReceiver.WifiBroadcast += WifiReceiver_WifiBroadcast;

            // Blocks until a scan result broadcast (or any other broadcast signalling the shared
            // handle) arrives after the scan starts, or for WAIT_MS.
            Application.Context.RegisterReceiver(wifiReceiver, new IntentFilter("android.net.wifi.SCAN_RESULTS"), null, handler);
            handle.Reset();
            wifiManager.StartScan();
            handle.WaitOne(WAIT_MS);

            Application.Context.UnregisterReceiver(wifiReceiver);

            // Reads whatever scan results the system holds, which may be older ones if the wait
            // timed out. There is one entry per result, so an SSID heard from several access
            // points repeats.
            return wifiManager.ScanResults.Select(n => n.Ssid).ToArray();
        }

        void WifiReceiver_WifiBroadcast(Context context, Intent intent)
        {
            // A broadcast delivered while the constructor is still registering finds no handle yet.
            handle?.Set();
        }

    }
}
