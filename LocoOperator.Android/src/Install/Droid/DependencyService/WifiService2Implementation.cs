/*
 * Joins, leaves and scans Wi-Fi networks through the Android WifiManager, blocking the caller
 * until a matching broadcast arrives or WAIT_MS passes. Each blocking method registers a receiver
 * on the background handler, resets the shared AutoResetEvent, starts a WifiManager action and
 * waits on the event, which WifiReceiver_WifiBroadcast sets. Broadcasts are delivered on the
 * handler thread, so they still arrive while the calling thread is blocked in WaitOne. The event
 * and handler are shared by all methods of an instance, so a broadcast from any registered
 * receiver, including the constructor's, ends whatever wait is pending.
 */
using Android.App;
using Android.Content;
using Android.Net.Wifi;
using Android.OS;
using Contract;
using Contract.Interface;
using Contract.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

[assembly: Xamarin.Forms.Dependency(typeof(Install.Droid.DependencyService.WifiService2Implementation))]
namespace Install.Droid.DependencyService
{
    public class WifiService2Implementation : IWifiService2
    {
        // maximum time to wait in milliseconds for receiver to complete
        private const int WAIT_MS = 2000;

        /// <summary>
        /// Set by every registered receiver's broadcast; the methods reset it before starting an
        /// action and wait on it with WAIT_MS as the limit, so a wait ends on the first broadcast
        /// of any registered kind.
        /// </summary>
        AutoResetEvent handle;

        // asynchronous BroadcastReceiver requires handler queue
        Handler handler;

        public WifiService2Implementation()
        {
            // A dedicated looper thread gives broadcasts somewhere to run other than the thread
            // that blocks in WaitOne; it is started before Looper is read, since Looper is null
            // until the thread is running.
            var thread = new HandlerThread("MyNewThread");

            thread.Start();
            var looper = thread.Looper;
            handler = new Handler(looper);

            // register handler for SUPPLICANT_CONNECTION_CHANGE_ACTION and
            //      WIFI_STATE_CHANGED_ACTION
            WifiReceiver wifiReceiver = new WifiReceiver();
            wifiReceiver.WifiBroadcast += WifiReceiver_WifiBroadcast;

            // register wifi broadcast receiver
            IntentFilter intentFilter = new IntentFilter("android.net.wifi.supplicant.CONNECTION_CHANGE");
            intentFilter.AddAction("android.net.wifi.WIFI_STATE_CHANGED");

            // This receiver is not unregistered in this class, so later connection and Wi-Fi state
            // changes keep setting handle, including during the waits in Connect and
            // ConnectWithoutScan.
            global::Android.App.Application.Context.RegisterReceiver(wifiReceiver, intentFilter, null, handler);

            // register wait handle
            handle = new AutoResetEvent(false);
        }

        /// <summary>
        /// Returns false when ssid is not in the latest scan results or a secured network has no
        /// password; otherwise it enables the network, waits up to WAIT_MS for a broadcast and
        /// returns true whether or not the connection was made.
        /// </summary>
        public bool Connect(string ssid, string password = null)
        {
            WifiManager manager = (WifiManager)global::Android.App.Application.Context.GetSystemService("wifi");
            // Configured networks store the SSID wrapped in double quotes while scan results hold
            // it bare, so "Yard1" is matched against ConfiguredNetworks and Yard1 against
            // ScanResults.
            string formattedSsid = $"\"{ssid}\"";

            int networkId;

            ScanResult scanResult = manager.ScanResults.FirstOrDefault(n => n.Ssid == ssid);

            if (scanResult == null)
            {
                return false;
            }

            // An existing configuration is reused as it is, so a password passed here is ignored
            // for a network that is already saved.
            WifiConfiguration wc = manager.ConfiguredNetworks.FirstOrDefault(n => n.Ssid == formattedSsid);

            if (wc == null)
            {
                // get password if we are addressing a secured network
                string remotePassword = password != null && password != string.Empty ? "\"" + password + "\"" : null;

                wc = new WifiConfiguration
                {
                    Ssid = formattedSsid
                };

                wc.AllowedProtocols.Set((int)ProtocolType.Rsn);
                wc.AllowedProtocols.Set((int)ProtocolType.Wpa);

                // The checks run in order on substrings of the lower-cased capabilities, so
                // [WPA2-PSK-CCMP][ESS] takes the WPA branch, [WEP][ESS] the WEP branch and [ESS]
                // the open branch.
                if (scanResult.Capabilities.ToLower().Contains("wpa"))
                {
                    if (remotePassword != null)
                    {
                        wc.AllowedKeyManagement.Set((int)KeyManagementType.WpaPsk);
                        wc.PreSharedKey = remotePassword;
                    }
                    else
                    {
                        // A WPA or WEP network without a password returns false before anything is
                        // added to the manager.
                        return false;
                    }
                }
                else if (scanResult.Capabilities.ToLower().Contains("wep"))
                {
                    if (remotePassword != null)
                    {
                        wc.AllowedKeyManagement.Set((int)KeyManagementType.None);
                        wc.WepKeys[0] = remotePassword;
                    }
                    else
                    {
                        return false;
                    }

                }
                else
                {
                    wc.AllowedKeyManagement.Set((int)KeyManagementType.None);
                    wc.AllowedAuthAlgorithms.Set((int)AuthAlgorithmType.Open);
                    wc.PreSharedKey = null;
                }

                wc.AllowedPairwiseCiphers.Set((int)PairwiseCipherType.Ccmp);
                wc.AllowedPairwiseCiphers.Set((int)PairwiseCipherType.Tkip);
                wc.AllowedGroupCiphers.Set((int)GroupCipherType.Wep40);
                wc.AllowedGroupCiphers.Set((int)GroupCipherType.Wep104);
                wc.AllowedGroupCiphers.Set((int)GroupCipherType.Ccmp);
                wc.AllowedGroupCiphers.Set((int)GroupCipherType.Tkip);
                wc.Priority = 40;
                wc.StatusField = WifiStatus.Disabled;


                // Wi-Fi is switched on before the network is added; AddNetwork returns the new
                // network id, or -1 when the manager rejects the configuration.
                manager.SetWifiEnabled(true);
                networkId = manager.AddNetwork(wc);
            }
            else
            {
                networkId = wc.NetworkId;
            }

            // A second, short-lived receiver listens for supplicant state changes so the wait
            // below can end as soon as the supplicant reacts to EnableNetwork.
            WifiReceiver wifiReceiver = new WifiReceiver();
            wifiReceiver.WifiBroadcast += WifiReceiver_WifiBroadcast;

            IntentFilter intentFilter = new IntentFilter();
            intentFilter.AddAction("android.net.wifi.supplicant.STATE_CHANGE");

            global::Android.App.Application.Context.RegisterReceiver(wifiReceiver, intentFilter, null, handler);

            // Reset drops any signal left by earlier broadcasts, such as those from the
            // constructor's receiver, so the wait covers only this attempt.
            handle.Reset();

            // Passing true disables the other configured networks so the device tries this one.
            manager.EnableNetwork(networkId, true);

            handle.WaitOne(WAIT_MS);

            handle.Reset();

            global::Android.App.Application.Context.UnregisterReceiver(wifiReceiver);

            return true;
        }


        /// <summary>
        /// Needs no scan result: it builds a WPA-style configuration for an unsaved network and
        /// disconnects first so the new network is joined from a disconnected state; every path
        /// that does not throw returns true.
        /// </summary>
        public bool ConnectWithoutScan(string ssid, string password = null)
        {
            WifiManager manager = (WifiManager)global::Android.App.Application.Context.GetSystemService("wifi");
            string SSID = $"\"{ssid}\"";

            int networkId;

            WifiConfiguration wc = manager.ConfiguredNetworks.FirstOrDefault(n => n.Ssid == SSID);

            if (wc == null)
            {
                WifiConfiguration w = new WifiConfiguration();

                w.Ssid = SSID;
                // A null password still gives a key of two quote characters, since concatenation
                // treats null as empty.
                w.PreSharedKey = "\"" + password + "\"";
                w.AllowedProtocols.Set((int)ProtocolType.Rsn);
                w.AllowedProtocols.Set((int)ProtocolType.Wpa);
                w.AllowedPairwiseCiphers.Set((int)PairwiseCipherType.Tkip);
                w.AllowedPairwiseCiphers.Set((int)PairwiseCipherType.Ccmp);
                w.AllowedGroupCiphers.Set((int)GroupCipherType.Tkip);
                w.AllowedGroupCiphers.Set((int)GroupCipherType.Ccmp);
                w.AllowedGroupCiphers.Set((int)GroupCipherType.Wep40);
                w.AllowedGroupCiphers.Set((int)GroupCipherType.Wep104);
                w.AllowedKeyManagement.Set((int)KeyManagementType.None);
                w.HiddenSSID = false;
                w.StatusField = WifiStatus.Disabled;
                networkId = manager.AddNetwork(w);
            }
            else
            {
                networkId = wc.NetworkId;
            }

            WifiReceiver wifiReceiver = new WifiReceiver();
            wifiReceiver.WifiBroadcast += WifiReceiver_WifiBroadcast;

            IntentFilter intentFilter = new IntentFilter();
            intentFilter.AddAction("android.net.wifi.supplicant.STATE_CHANGE");

            global::Android.App.Application.Context.RegisterReceiver(wifiReceiver, intentFilter, null, handler);

            handle.Reset();

            // When already associated or connecting, the method disconnects and waits up to
            // WAIT_MS for the state change, so with both waits the call can block for about four
            // seconds.
            if (manager.ConnectionInfo.SupplicantState != SupplicantState.Disconnected)
            {
                manager.Disconnect();

                handle.WaitOne(WAIT_MS);

                handle.Reset();
            }

            manager.EnableNetwork(networkId, true);

            handle.WaitOne(WAIT_MS);

            handle.Reset();

            global::Android.App.Application.Context.UnregisterReceiver(wifiReceiver);

            return true;
        }

        /// <summary>
        /// Disabling the current network before disconnecting keeps the manager from rejoining it
        /// automatically.
        /// </summary>
        public void Disconnect()
        {
            WifiManager wifiManager = WifiManager.FromContext(global::Android.App.Application.Context);
            int currentNetworkId = wifiManager.ConnectionInfo.NetworkId;
            wifiManager.DisableNetwork(currentNetworkId);
            wifiManager.Disconnect();
        }

        /// <summary>
        /// Blocks up to two seconds for scan results, then calls complete with whatever results the
        /// manager holds, which may be from an older scan if none came in time; prefix is not used.
        /// </summary>
        public void GetNetworkSSIDs(Action<IEnumerable<NetworkInfo>> complete, string prefix = null)
        {
            // get WifiManager instance
            WifiManager wifiManager = WifiManager.FromContext(global::Android.App.Application.Context);

            // register wifi scan receiver
            WifiReceiver wifiReceiver = new WifiReceiver();
            wifiReceiver.WifiBroadcast += WifiReceiver_WifiBroadcast;

            global::Android.App.Application.Context.RegisterReceiver(wifiReceiver, new IntentFilter(global::Android.Net.Wifi.WifiManager.ScanResultsAvailableAction), null, handler);

            // initiate scan
            handle.Reset();
            // StartScan only requests a scan; the results broadcast sets handle when the scan
            // finishes.
            wifiManager.StartScan();

            // wait for receiver
            handle.WaitOne(WAIT_MS);

            global::Android.App.Application.Context.UnregisterReceiver(wifiReceiver);

            // get result
            IEnumerable<ScanResult>  results = wifiManager.ScanResults;

            // Select is lazy, so the NetworkInfo objects are built each time complete enumerates
            // the sequence.
            complete(results.Select(n => new NetworkInfo { Ssid = n.Ssid }));
        }


        /**
     * Called when a registered WiFi event occurs.
     */
        private void WifiReceiver_WifiBroadcast(Context context, Intent intent)
        {
            // The null-conditional covers a broadcast delivered on the handler thread before the
            // constructor assigns handle, which happens after its receiver is registered.
            handle?.Set();
        }

        public class WifiReceiver : BroadcastReceiver
        {
            public delegate void WifiBroadcastEvent(Context context, Intent intent);

            public event WifiBroadcastEvent WifiBroadcast;

            /// <summary>
            /// Runs on the handler thread given at registration; with no subscriber the broadcast
            /// is ignored.
            /// </summary>
            public override void OnReceive(Context context, Intent intent)
            {
                if (WifiBroadcast != null)
                {
                    WifiBroadcast(context, intent);
                }
            }
        }

        public string ConnectedSsid()
        {
            WifiManager wifiManager = WifiManager.FromContext(global::Android.App.Application.Context);

            // The manager reports the SSID in quotes, so "Yard1" becomes Yard1; every quote is
            // removed, including any inside the name.
            return wifiManager.ConnectionInfo.SSID.Replace("\"", string.Empty);
        }

        public string ConnectedIpSubnet(int lsIp)
        {
            WifiManager wifiManager = WifiManager.FromContext(global::Android.App.Application.Context);

            var ipAddress = wifiManager.ConnectionInfo.IpAddress;
            return string.Format("{0}.{1}.{2}.{3}", ipAddress & 0xff, ipAddress >> 8 & 0xff, ipAddress >> 16 & 0xff, lsIp);
        }
    }
}
