// Stands in for Android.Net.Wifi of Mono.Android: the phone's Wi-Fi radio.
//
// The networks in range are set on this machine by the environment variable LOCO_WIFI_NETWORKS,
// a comma-separated list of entries "SSID" (an open network) or "SSID=password" (a WPA2 network
// that takes only that password), e.g. LOCO_WIFI_NETWORKS="HomeNet=secret,ESP_01". It is read
// again at every scan. The phone starts connected to the first entry; unset or empty, it sees no
// network and is not connected. On any connected network the phone's address is 127.0.0.100.
// Connecting and disconnecting send the supplicant and network state broadcasts; a scan sends
// ScanResultsAvailableAction.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Net.Wifi
{
    public enum SupplicantState
    {
        Disconnected,
        Completed
    }

    public enum WifiStatus
    {
        Current = 0,
        Disabled = 1,
        Enabled = 2
    }

    public enum ProtocolType
    {
        Wpa = 0,
        Rsn = 1
    }

    public enum KeyManagementType
    {
        None = 0,
        WpaPsk = 1,
        WpaEap = 2,
        Ieee8021x = 3
    }

    public enum AuthAlgorithmType
    {
        Open = 0,
        Shared = 1,
        Leap = 2
    }

    public enum PairwiseCipherType
    {
        None = 0,
        Tkip = 1,
        Ccmp = 2
    }

    public enum GroupCipherType
    {
        Wep40 = 0,
        Wep104 = 1,
        Tkip = 2,
        Ccmp = 3
    }

    public class ScanResult : Java.Lang.Object
    {
        public string Ssid { get; internal set; }

        public string Capabilities { get; internal set; }

        // The password the network takes, null for an open network.
        internal string Password { get; set; }
    }

    public class WifiConfiguration : Java.Lang.Object
    {
        public string Ssid { get; set; }
        public string PreSharedKey { get; set; }
        public int NetworkId { get; set; } = -1;
        public int Priority { get; set; }
        public bool HiddenSSID { get; set; }
        public WifiStatus StatusField { get; set; }
        public IList<string> WepKeys { get; } = new string[4];
        public Java.Util.BitSet AllowedAuthAlgorithms { get; } = new Java.Util.BitSet();
        public Java.Util.BitSet AllowedGroupCiphers { get; } = new Java.Util.BitSet();
        public Java.Util.BitSet AllowedKeyManagement { get; } = new Java.Util.BitSet();
        public Java.Util.BitSet AllowedPairwiseCiphers { get; } = new Java.Util.BitSet();
        public Java.Util.BitSet AllowedProtocols { get; } = new Java.Util.BitSet();
    }

    public class WifiInfo : Java.Lang.Object
    {
        // Quoted, e.g. "\"HomeNet\"", or "<unknown ssid>" when not connected.
        public string SSID { get; internal set; } = "<unknown ssid>";

        // IPv4 address with the first octet in the low byte; 0 when not connected.
        public int IpAddress { get; internal set; }

        public int NetworkId { get; internal set; } = -1;

        public SupplicantState SupplicantState { get; internal set; } = SupplicantState.Disconnected;
    }

    public class WifiManager : Java.Lang.Object
    {
        public const string NetworkStateChangedAction = "android.net.wifi.STATE_CHANGE";
        public const string ScanResultsAvailableAction = "android.net.wifi.SCAN_RESULTS";
        public const string SupplicantConnectionChangeAction = "android.net.wifi.supplicant.CONNECTION_CHANGE";
        public const string SupplicantStateChangedAction = "android.net.wifi.supplicant.STATE_CHANGE";
        public const string WifiStateChangedAction = "android.net.wifi.WIFI_STATE_CHANGED";

        // 127.0.0.100
        private const int PhoneIpAddress = 127 | (100 << 24);

        private static WifiManager s_instance;

        private readonly object _lock = new object();
        private List<ScanResult> _scanResults;
        private readonly List<WifiConfiguration> _configured = new List<WifiConfiguration>();
        private int _nextNetworkId;
        private WifiInfo _connectionInfo = new WifiInfo();
        private bool _enabled = true;

        private WifiManager()
        {
            _scanResults = ReadNetworks();
            var first = _scanResults.FirstOrDefault();
            if (first != null)
            {
                var config = new WifiConfiguration { Ssid = "\"" + first.Ssid + "\"", PreSharedKey = first.Password == null ? null : "\"" + first.Password + "\"" };
                AddNetwork(config);
                Join(config);
            }
        }

        internal static WifiManager Instance
        {
            get
            {
                lock (typeof(WifiManager))
                {
                    return s_instance ?? (s_instance = new WifiManager());
                }
            }
        }

        // Forgets all state; the next use reads LOCO_WIFI_NETWORKS again and connects to its first entry.
        internal static void Reset()
        {
            lock (typeof(WifiManager))
            {
                s_instance = null;
            }
        }

        public static WifiManager FromContext(Context context) => Instance;

        public IList<ScanResult> ScanResults
        {
            get { lock (_lock) return _scanResults.ToList(); }
        }

        public IList<WifiConfiguration> ConfiguredNetworks
        {
            get { lock (_lock) return _configured.ToList(); }
        }

        public WifiInfo ConnectionInfo
        {
            get { lock (_lock) return _connectionInfo; }
        }

        public bool IsWifiEnabled => _enabled;

        public bool SetWifiEnabled(bool enabled)
        {
            if (_enabled != enabled)
            {
                _enabled = enabled;
                if (!enabled)
                {
                    Disconnect();
                }
                Send(WifiStateChangedAction);
            }
            return true;
        }

        public bool StartScan()
        {
            lock (_lock)
            {
                // The list is replaced and the broadcast sent before StartScan returns, unlike
                // Android, where results arrive later.
                _scanResults = _enabled ? ReadNetworks() : new List<ScanResult>();
            }
            Send(ScanResultsAvailableAction);
            return true;
        }

        public int AddNetwork(WifiConfiguration config)
        {
            lock (_lock)
            {
                config.NetworkId = _nextNetworkId++;
                _configured.Add(config);
                return config.NetworkId;
            }
        }

        public bool DisableNetwork(int netId)
        {
            lock (_lock)
            {
                var config = _configured.FirstOrDefault(c => c.NetworkId == netId);
                if (config != null)
                {
                    // Only marks the configuration, and a connection to it stays up, unlike
                    // Android, where disabling the current network disconnects.
                    config.StatusField = WifiStatus.Disabled;
                }
                return config != null;
            }
        }

        // Joins the network when it is in range and the password matches; either way the
        // supplicant reports a state change.
        public bool EnableNetwork(int netId, bool attemptConnect)
        {
            WifiConfiguration config;
            lock (_lock)
            {
                config = _configured.FirstOrDefault(c => c.NetworkId == netId);
            }
            if (config == null)
            {
                return false;
            }

            config.StatusField = WifiStatus.Enabled;
            // Other configured networks keep their status, unlike Android, where attemptConnect
            // true disables them all.
            if (attemptConnect)
            {
                if (!Join(config))
                {
                    lock (_lock)
                    {
                        _connectionInfo = new WifiInfo();
                    }
                }
                Send(SupplicantStateChangedAction);
                Send(NetworkStateChangedAction);
            }
            return true;
        }

        public bool Disconnect()
        {
            lock (_lock)
            {
                _connectionInfo = new WifiInfo();
            }
            Send(SupplicantStateChangedAction);
            Send(NetworkStateChangedAction);
            return true;
        }

        private bool Join(WifiConfiguration config)
        {
            var network = ReadNetworks().FirstOrDefault(n => "\"" + n.Ssid + "\"" == config.Ssid);
            if (!_enabled || network == null || (network.Password != null && config.PreSharedKey != "\"" + network.Password + "\""))
            {
                return false;
            }

            lock (_lock)
            {
                _connectionInfo = new WifiInfo
                {
                    SSID = config.Ssid,
                    IpAddress = PhoneIpAddress,
                    NetworkId = config.NetworkId,
                    SupplicantState = SupplicantState.Completed
                };
            }
            return true;
        }

        private static List<ScanResult> ReadNetworks()
        {
            string setting = Environment.GetEnvironmentVariable("LOCO_WIFI_NETWORKS") ?? string.Empty;
            return setting.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(entry =>
                {
                    int eq = entry.IndexOf('=');
                    string password = eq < 0 ? null : entry.Substring(eq + 1);
                    return new ScanResult
                    {
                        Ssid = eq < 0 ? entry : entry.Substring(0, eq),
                        Password = password,
                        Capabilities = password == null ? "[ESS]" : "[WPA2-PSK-CCMP][ESS]"
                    };
                })
                .ToList();
        }

        private static void Send(string action)
        {
            // The intents carry no extras, unlike Android, where for example the network state
            // broadcast holds a NetworkInfo and the scan broadcast says whether results were
            // updated.
            Android.App.Application.Context.SendBroadcast(new Intent(action));
        }
    }
}
