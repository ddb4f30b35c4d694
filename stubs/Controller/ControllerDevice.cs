// Stands in for one Wi-Fi controller device (loco, layout or sound controller, or a device that
// combines them): it serves the device protocol over HTTP on its loopback address(es), port 80,
// keeps the device's state and answers from it.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Controller
{
    public class ControllerDevice
    {
        private const int LocoType = 21;
        private const int SoundType = 50;
        private const int SpeedCalibCount = 15;
        private const int SoundScheduleCount = 6;

        private readonly object _lock = new object();
        private readonly List<HttpEndpoint> _endpoints = new List<HttpEndpoint>();
        private readonly List<DeviceCapability> _capabilities = new List<DeviceCapability>();
        private readonly List<DeviceRequest> _requests = new List<DeviceRequest>();
        private readonly Action<string> _log;

        // Loco state.
        private JObject _settings;
        private readonly int[] _speedCalib = new int[SpeedCalibCount];
        private readonly Dictionary<int, int> _cvs = new Dictionary<int, int>();
        private readonly List<string> _dccValues = new List<string>();
        private readonly List<int> _dccCommands = new List<int>();
        private readonly List<string> _dccFunctionSettings = new List<string>();
        private int _demand;
        private int _forward = 1;
        private int _headLights;
        private int _rearLights;
        private int _auto;
        private int _saveFlashCount;
        private int _restoreFactoryCount;
        private bool _readPending;
        private int _readValue;
        private int _serviceModeAck;

        // Layout state: per channel, the flat object the poll returns (attributes, name, dccAddr, dirRvsd).
        private readonly Dictionary<int, JObject> _layoutChannels = new Dictionary<int, JObject>();

        // Sound state.
        private readonly List<SoundSelection> _soundSelections = new List<SoundSelection>();

        // Wi-Fi registration.
        private string _wifiSsid;
        private string _wifiPassword;
        private bool _wifiResetReceived;
        private string _apSsid;

        internal ControllerDevice(string address, string name, string product, IEnumerable<DeviceCapability> capabilities, Action<string> log)
        {
            string[] addresses = address.Split('+');
            foreach (string a in addresses)
            {
                if (!a.StartsWith("127."))
                    throw new ArgumentException("Controller stand-ins serve only loopback addresses (127.x.x.x): " + a);
            }
            _log = log;
            Name = name;
            Address = addresses[0];
            Product = product;
            string lastOctet = int.Parse(Address.Split('.')[3]).ToString("X2");
            MacAddress = "02:00:00:00:00:" + lastOctet;
            SSid = "ESP_" + lastOctet;
            _capabilities.AddRange(capabilities);
            foreach (string a in addresses)
                _endpoints.Add(new HttpEndpoint(a, Handle));

            ResetSettings();
            _settings["name"] = _capabilities.FirstOrDefault(c => c.Type == LocoType)?.Name ?? name;
            for (int i = 0; i < SpeedCalibCount; i++)
                _speedCalib[i] = i * 70;
            _cvs[1] = 3;
            _cvs[7] = 1;
            _cvs[8] = 13;
            _cvs[29] = 6;
            foreach (DeviceCapability capability in _capabilities.Where(c => c.Type != LocoType && c.Type != SoundType))
                _layoutChannels[capability.Channel] = NewLayoutChannel(capability);

            string[] soundNames = { "Horn", "Bell", "Whistle" };
            for (int i = 0; i < soundNames.Length; i++)
            {
                ScheduledSounds.Add(new ScheduledSound
                {
                    Name = soundNames[i],
                    SignalUuid = $"5A1D{i + 1:X4}00004000800000000000{lastOctet}{i + 1:X2}",
                    ButtonUuid = $"B7710{i + 1:X3}00004000800000000000{lastOctet}{i + 1:X2}",
                    ItrFlags = i == 1 ? 0 : 1
                });
            }
        }

        /// <summary>First address served; the device also serves any further '+'-joined addresses.</summary>
        public string Address { get; }
        public IEnumerable<string> Addresses => _endpoints.Select(e => e.Address).ToList();
        public string Name { get; }
        public string Product { get; set; }
        public string MacAddress { get; set; }
        /// <summary>The device's own access point SSID (default ESP_ + last address byte in hex).</summary>
        public string SSid { get; set; }
        /// <summary>The network it was installed on; set by a wifi registration, cleared by a reset.</summary>
        public string APSSID
        {
            get { lock (_lock) { return _apSsid; } }
            set { lock (_lock) { _apSsid = value; } }
        }
        public IList<DeviceCapability> Capabilities => _capabilities.ToList();
        public bool IsLoco => _capabilities.Any(c => c.Type == LocoType);
        public bool IsSound => _capabilities.Any(c => c.Type == SoundType);
        public bool IsRunning => _endpoints.Any(e => e.IsRunning);
        public int LocoChannel => _capabilities.FirstOrDefault(c => c.Type == LocoType)?.Channel ?? 0;
        public int SoundChannel => _capabilities.FirstOrDefault(c => c.Type == SoundType)?.Channel ?? 0;

        public int Demand { get { lock (_lock) { return _demand; } } }
        /// <summary>Last "dir"/"forward" value received (starts at 1).</summary>
        public int Forward { get { lock (_lock) { return _forward; } } }
        public int HeadLights { get { lock (_lock) { return _headLights; } } }
        public int RearLights { get { lock (_lock) { return _rearLights; } } }
        public int Auto { get { lock (_lock) { return _auto; } } }
        /// <summary>A copy of the settings object that GET /settings returns.</summary>
        public JObject Settings { get { lock (_lock) { return (JObject)_settings.DeepClone(); } } }
        public int SaveFlashCount { get { lock (_lock) { return _saveFlashCount; } } }
        public int RestoreFactoryCount { get { lock (_lock) { return _restoreFactoryCount; } } }
        public int[] SpeedCalib { get { lock (_lock) { return (int[])_speedCalib.Clone(); } } }
        /// <summary>DCC "values" hex strings received (functions, accessories), oldest first.</summary>
        public IList<string> DccValues { get { lock (_lock) { return _dccValues.ToList(); } } }
        public string LastDccValues { get { lock (_lock) { return _dccValues.LastOrDefault(); } } }
        /// <summary>DCC "cmd" values received (direct write/read, mode changes), oldest first.</summary>
        public IList<int> DccCommands { get { lock (_lock) { return _dccCommands.ToList(); } } }
        /// <summary>dfSetting strings received, e.g. "05TFHorn".</summary>
        public IList<string> DccFunctionSettings { get { lock (_lock) { return _dccFunctionSettings.ToList(); } } }
        public string WifiSsid { get { lock (_lock) { return _wifiSsid; } } }
        public string WifiPassword { get { lock (_lock) { return _wifiPassword; } } }
        public bool WifiResetReceived { get { lock (_lock) { return _wifiResetReceived; } } }
        public IList<SoundSelection> SoundSelections { get { lock (_lock) { return _soundSelections.ToList(); } } }
        /// <summary>Manual scheduled sounds reported on GET /sndSched (set up before Start).</summary>
        public List<ScheduledSound> ScheduledSounds { get; } = new List<ScheduledSound>();
        public IList<DeviceRequest> Requests { get { lock (_lock) { return _requests.ToList(); } } }

        public int Cv(int cv)
        {
            lock (_lock) { return _cvs.TryGetValue(cv, out int value) ? value : 0; }
        }

        public void SetCv(int cv, int value)
        {
            lock (_lock) { _cvs[cv] = value; }
        }

        /// <summary>The last value received for a sound selection name, or null.</summary>
        public int? SoundValue(string name)
        {
            lock (_lock) { return _soundSelections.LastOrDefault(s => s.Name == name)?.Value; }
        }

        /// <summary>A copy of a layout channel's state: attribute values, "name", "dccAddr", "dirRvsd".</summary>
        public JObject LayoutChannel(int channel)
        {
            lock (_lock) { return (JObject)_layoutChannels[channel].DeepClone(); }
        }

        /// <summary>An attribute of a layout channel, e.g. "thrown", "on", "up", "mode".</summary>
        public int LayoutValue(int channel, string attribute)
        {
            lock (_lock) { return (int)_layoutChannels[channel][attribute]; }
        }

        public void SetLayoutValue(int channel, string attribute, JToken value)
        {
            lock (_lock) { _layoutChannels[channel][attribute] = value; }
        }

        /// <summary>Writes one setting as a settings POST would (dcAddr bit 31 = long address).</summary>
        public void SetSetting(string name, JToken value)
        {
            lock (_lock) { WriteSettings(new JObject { [name] = value }); }
        }

        public void Start()
        {
            foreach (HttpEndpoint endpoint in _endpoints)
                endpoint.Start();
        }

        /// <summary>Stops listening: requests are refused, as when the device goes away.</summary>
        public void Stop()
        {
            foreach (HttpEndpoint endpoint in _endpoints)
                endpoint.Stop();
        }

        public JObject StateJson()
        {
            lock (_lock)
            {
                JObject state = new JObject
                {
                    ["address"] = string.Join("+", Addresses),
                    ["name"] = Name,
                    ["product"] = Product,
                    ["running"] = IsRunning,
                    ["ssid"] = SSid,
                    ["apssid"] = _apSsid,
                    ["wifiSsid"] = _wifiSsid,
                    ["wifiPassword"] = _wifiPassword,
                    ["wifiReset"] = _wifiResetReceived,
                    ["requests"] = _requests.Count
                };
                if (IsLoco)
                {
                    state["demand"] = _demand;
                    state["forward"] = _forward;
                    state["fLghts"] = _headLights;
                    state["rLghts"] = _rearLights;
                    state["auto"] = _auto;
                    state["saveFlash"] = _saveFlashCount;
                    state["restFact"] = _restoreFactoryCount;
                    state["settings"] = _settings.DeepClone();
                    state["speedCalib"] = new JArray(_speedCalib);
                    state["dccValues"] = new JArray(_dccValues);
                    state["dccCmds"] = new JArray(_dccCommands);
                    state["dfSettings"] = new JArray(_dccFunctionSettings);
                    state["cvs"] = JObject.FromObject(_cvs.ToDictionary(kv => kv.Key.ToString(), kv => kv.Value));
                }
                if (_layoutChannels.Count > 0)
                {
                    state["layout"] = JObject.FromObject(_layoutChannels.ToDictionary(kv => kv.Key.ToString(), kv => kv.Value));
                }
                if (IsSound)
                {
                    state["sounds"] = new JArray(_soundSelections.Select(s => s.ToString()));
                }
                return state;
            }
        }

        private void ResetSettings()
        {
            JObject old = _settings;
            _settings = new JObject
            {
                ["channel"] = LocoChannel,
                ["loPropTerm"] = 40,
                ["loThrsh"] = 100,
                ["mdPropTerm"] = 30,
                ["mdThrsh"] = 400,
                ["propTerm"] = 20,
                ["diffTerm"] = 5,
                ["intTerm"] = 10,
                ["mnSpd"] = 50,
                ["lcScale"] = 87,
                ["dccChan"] = 3,
                ["dcAddr"] = 3,
                ["dcEnabChan"] = 1,
                ["wiChan"] = 6,
                ["netNum"] = 0,
                ["cb1Addr"] = 0,
                ["cb2Addr"] = 0,
                ["dcMaxChan"] = 4,
                ["mdName"] = "Module",
                ["dfncGuid"] = "",
                ["fscanIp"] = 2,
                ["lscanIp"] = 20,
                ["dirRvsd"] = 0,
                ["lghtRvsd"] = 0,
                ["name"] = Name,
                ["restartCount"] = 0,
                ["serialNumber"] = 1000 + int.Parse(Address.Split('.')[3]),
                ["firmwareVersion"] = "1.0.0",
                ["sSID"] = "",
                ["password"] = "",
                ["mass"] = 50,
                ["currentLimit"] = 2000,
                ["overCurrTime"] = 100,
                ["idleStop"] = 0
            };
            if (old != null)
            {
                // A factory reset keeps the name and the home network.
                _settings["name"] = old["name"];
                _settings["sSID"] = old["sSID"];
                _settings["password"] = old["password"];
            }
        }

        private static JObject NewLayoutChannel(DeviceCapability capability)
        {
            JObject state = new JObject();
            switch (capability.Type)
            {
                case 10:
                case 11:
                    state["thrown"] = 1;
                    break;
                case 12:
                    state["thrown"] = 2;
                    break;
                case 20:
                    state["on"] = 1;
                    break;
                case 30:
                    state["up"] = 1;
                    state["extInEn"] = 0;
                    break;
                default:
                    state["mode"] = 1;
                    break;
            }
            state["name"] = capability.Name ?? "";
            state["dccAddr"] = 0;
            state["dirRvsd"] = 0;
            return state;
        }

        private (int Status, string Body) Handle(string localAddress, string method, string pathAndQuery, string body)
        {
            DeviceRequest request = new DeviceRequest { Address = localAddress, Method = method, Path = pathAndQuery, Body = body };
            _log?.Invoke(request.ToString());

            int q = pathAndQuery.IndexOf('?');
            string path = (q < 0 ? pathAndQuery : pathAndQuery.Substring(0, q)).ToLowerInvariant();
            Dictionary<string, string> query = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (q >= 0)
            {
                foreach (string part in pathAndQuery.Substring(q + 1).Split('&'))
                {
                    int eq = part.IndexOf('=');
                    query[eq < 0 ? part : part.Substring(0, eq)] = eq < 0 ? "" : Uri.UnescapeDataString(part.Substring(eq + 1));
                }
            }
            int channel = query.TryGetValue("channel", out string channelText) && int.TryParse(channelText, out int c) ? c : 0;
            JObject json = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(body))
                    json = JObject.Parse(body);
            }
            catch (JsonException)
            {
            }

            lock (_lock)
            {
                _requests.Add(request);
                if (method == "GET")
                {
                    if (path == "/discover")
                        return Ok(Discover());
                    if ((path == "/settings" || path == "/swsetngs" || path == "/acsetngs") && _layoutChannels.ContainsKey(channel))
                        return Ok(LayoutReply(channel));
                    if ((path == "/settings" || path == "/locoset") && IsLoco)
                        return Ok(new JObject { ["settings"] = _settings.DeepClone() });
                    if (path == "/speedcal" && IsLoco)
                        return Ok(SpeedCalibJson());
                    if (path == "/sndsched" && IsSound)
                        return SoundSchedule(channel);
                }
                else if (method == "POST" && path == "/config" && json != null)
                {
                    query.TryGetValue("command", out string command);
                    JObject data = json["data"] as JObject;
                    JObject layoutJson = json["json"] as JObject;
                    if (command == "wifi")
                        return Ok(Wifi(data?["data"] as JObject, layoutJson?["wifi"] as JObject));
                    if (command == "ssdState" && json["selectionObj"] is JObject selection)
                    {
                        _soundSelections.Add(new SoundSelection { Address = (int?)selection["address"] ?? 0, Name = (string)selection["name"], Value = (int?)selection["value"] ?? 0 });
                        return Ok(new JObject());
                    }
                    if (layoutJson != null)
                    {
                        int layoutChannel = (int?)layoutJson["channel"] ?? 0;
                        if (_layoutChannels.TryGetValue(layoutChannel, out JObject state))
                        {
                            foreach (JProperty property in layoutJson.Properties().Where(p => p.Name != "channel"))
                                state[property.Name] = property.Value.DeepClone();
                            return Ok(LayoutReply(layoutChannel));
                        }
                    }
                    else if (IsLoco)
                    {
                        if (command == "lococab")
                            return Ok(LocoCab(data ?? json, localAddress));
                        if (command == "settings" || command == "locoSet")
                        {
                            WriteSettings((data?["settings"] ?? json["settings"]) as JObject);
                            return Ok(_settings.DeepClone());
                        }
                        if (command == "speedcal")
                        {
                            JObject calib = data ?? json;
                            for (int i = 0; i < SpeedCalibCount; i++)
                            {
                                if (calib["spd" + i + "Calib"] != null)
                                    _speedCalib[i] = (int)calib["spd" + i + "Calib"];
                            }
                            return Ok(SpeedCalibJson());
                        }
                    }
                }
                return (404, "{}");
            }
        }

        private static (int Status, string Body) Ok(JToken reply)
        {
            return (200, reply.ToString(Formatting.None));
        }

        private JObject Discover()
        {
            JObject reply = new JObject();
            if (_capabilities.Count == 1 && _capabilities[0].Type == LocoType)
            {
                reply["Capability"] = "21";
                reply["Channel"] = LocoChannel;
                reply["DccAddr"] = _settings["dcAddr"];
                reply["DisplayName"] = _settings["name"];
            }
            else
            {
                JArray entries = new JArray();
                foreach (DeviceCapability capability in _capabilities)
                {
                    JObject entry = new JObject { ["c"] = capability.Type.ToString(), ["C"] = capability.Channel };
                    if (capability.Type == LocoType)
                    {
                        entry["A"] = _settings["dcAddr"];
                        entry["N"] = _settings["name"];
                    }
                    else if (capability.Type == SoundType)
                    {
                        entry["N"] = capability.Name ?? Name;
                    }
                    else
                    {
                        JObject state = _layoutChannels[capability.Channel];
                        entry["A"] = state["dccAddr"];
                        entry["N"] = state["name"];
                    }
                    entries.Add(entry);
                }
                reply["Capability"] = entries.ToString(Formatting.None);
                reply["Channel"] = 0;
                reply["DccAddr"] = 0;
                reply["DisplayName"] = Name;
            }
            reply["Product"] = Product;
            reply["MacAddress"] = MacAddress;
            reply["SSid"] = SSid;
            reply["APSSID"] = _apSsid;
            return reply;
        }

        private JObject LayoutReply(int channel)
        {
            JObject reply = (JObject)_layoutChannels[channel].DeepClone();
            reply["channel"] = channel;
            reply["sSID"] = _wifiSsid ?? "";
            reply["password"] = _wifiPassword ?? "";
            return reply;
        }

        private JObject SpeedCalibJson()
        {
            JObject reply = new JObject();
            for (int i = 0; i < SpeedCalibCount; i++)
                reply["spd" + i + "Calib"] = _speedCalib[i];
            return reply;
        }

        /// <summary>
        /// channel = i &lt;&lt; 16 reads schedule i (0..5); channel = sound channel + k reads scheduled
        /// sound k. Channel 0 can be both, so one object carries both shapes.
        /// </summary>
        private (int Status, string Body) SoundSchedule(int channel)
        {
            JObject reply = null;
            int schedule = channel >> 16;
            if ((channel & 0xFFFF) == 0 && schedule < SoundScheduleCount)
            {
                reply = new JObject
                {
                    ["channel"] = channel,
                    ["nschName"] = schedule == 0 ? "Manual" : "Schedule" + schedule,
                    ["eSchEnable"] = schedule < 2
                };
            }
            int k = channel - SoundChannel;
            if (k >= 0 && k < ScheduledSounds.Count)
            {
                ScheduledSound sound = ScheduledSounds[k];
                reply = reply ?? new JObject();
                reply["ssndName"] = sound.Name;
                reply["bschBtId"] = sound.ButtonUuid;
                reply["ischBtId"] = k;
                reply["cschChannel"] = SoundChannel;
                reply["itrFlags"] = sound.ItrFlags;
                reply["u0schUuid"] = sound.SignalUuid;
                reply["u1schUuid"] = null;
                reply["l0schThrsh"] = 0;
                reply["h0schThrsh"] = 0;
                reply["l1schThrsh"] = 0;
                reply["h1schThrsh"] = 0;
                reply["channel"] = channel;
            }
            return reply == null ? (404, "{}") : Ok(reply);
        }

        private JObject Wifi(JObject locoWifi, JObject layoutWifi)
        {
            JObject wifi = locoWifi ?? layoutWifi;
            if (wifi != null)
            {
                if (wifi["reset"] != null || wifi["red"] != null)
                {
                    _wifiResetReceived = true;
                    _wifiSsid = _wifiPassword = _apSsid = null;
                }
                else
                {
                    _wifiSsid = (string)wifi["ssid"];
                    _wifiPassword = (string)(wifi["password"] ?? wifi["pwd"]);
                    _apSsid = _wifiSsid;
                }
                _settings["sSID"] = _wifiSsid ?? "";
                _settings["password"] = _wifiPassword ?? "";
            }
            return new JObject();
        }

        private void WriteSettings(JObject settings)
        {
            if (settings == null)
                return;
            foreach (JProperty property in settings.Properties().Where(p => p.Name != "channel"))
            {
                switch (property.Name)
                {
                    case "saveFlash":
                        _saveFlashCount++;
                        break;
                    case "restFact":
                        _restoreFactoryCount++;
                        ResetSettings();
                        break;
                    case "dfSetting":
                        _dccFunctionSettings.Add((string)property.Value);
                        break;
                    case "dcAddr":
                        {
                            // Bit 31 marks a long address; reads report it as dccChan bit 0x20000.
                            long value = (long)property.Value;
                            int address = (int)(value & 0x3FFF);
                            _settings["dcAddr"] = address;
                            _settings["dccChan"] = address | ((value & 0x80000000L) != 0 ? 0x20000 : 0);
                            break;
                        }
                    default:
                        _settings[property.Name] = property.Value.DeepClone();
                        break;
                }
            }
        }

        private JObject LocoCab(JObject data, string localAddress)
        {
            bool demandBearing = data["demand"] != null;
            if (demandBearing)
                _demand = Math.Max(0, Math.Min(1000, (int)data["demand"]));
            if (data["dir"] != null)
                _forward = (int)data["dir"];
            if (data["forward"] != null)
                _forward = (int)data["forward"];
            if (data["fLghts"] != null)
                _headLights = (int)data["fLghts"];
            if (data["rLghts"] != null)
                _rearLights = (int)data["rLghts"];
            if (data["auto"] != null)
                _auto = (int)data["auto"];
            if (data["increment"] != null)
                _demand = Math.Min(1000, _demand + (int)data["increment"]);
            if (data["decrement"] != null)
                _demand = Math.Max(0, _demand - (int)data["decrement"]);
            JToken values = data["values"];
            if (values != null)
            {
                if (values.Type == JTokenType.String)
                {
                    _dccValues.Add((string)values);
                }
                else
                {
                    // Operations-mode CV write: (cv << 8) + value.
                    int v = (int)values;
                    _cvs[v >> 8] = v & 0xFF;
                }
            }
            if (data["cmd"] != null)
            {
                int cmd = (int)data["cmd"];
                _dccCommands.Add(cmd);
                _serviceModeAck = 0;
                int tag = cmd >> 16;
                if (tag == 12)
                {
                    // Direct write: (12 << 16) + (cv << 8) + value.
                    _cvs[(cmd & 0xFFFF) >> 8] = cmd & 0xFF;
                }
                else if (tag == 4)
                {
                    // Verify: (4 << 16) + ((cv - 1) << 8) + candidate; acknowledged by rsSvm = 1.
                    int cv = ((cmd & 0xFFFF) >> 8) + 1;
                    _serviceModeAck = (_cvs.TryGetValue(cv, out int cvValue) ? cvValue : 0) == (cmd & 0xFF) ? 1 : 0;
                }
                else if (tag == 0)
                {
                    // Direct read of CV cmd: the next heartbeat carries dnDcCmd = 1 and dccvVal.
                    _readPending = true;
                    _readValue = _cvs.TryGetValue(cmd, out int cvValue) ? cvValue : 0;
                }
            }

            int demand = _demand;
            int milliAmps = demand > 0 ? 100 + demand / 4 : 20;
            JObject heartbeat = new JObject
            {
                ["scaleSpeed"] = demand / 10,
                ["filteredTarget"] = demand,
                ["demandSpeed"] = demand,
                ["tSpd"] = demand,
                ["mSpd"] = demand,
                ["pR"] = 0,
                ["pT"] = demand / 20,
                ["dT"] = 0,
                ["iT"] = demand / 2,
                ["duty"] = demand / 10,
                ["current"] = milliAmps,
                ["cLim"] = _settings["currentLimit"],
                ["fwd"] = _forward,
                ["fLghts"] = _headLights,
                ["rLghts"] = _rearLights,
                ["restartCount"] = _settings["restartCount"],
                ["ipAddress"] = localAddress,
                ["power"] = milliAmps * 12,
                ["rsSvm"] = _serviceModeAck,
                ["dccvVal"] = 0,
                ["dnDcCmd"] = 0
            };
            if (demandBearing && _readPending)
            {
                heartbeat["dnDcCmd"] = 1;
                heartbeat["dccvVal"] = _readValue;
                _readPending = false;
            }
            return heartbeat;
        }
    }
}
