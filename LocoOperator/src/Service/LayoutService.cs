/*
 * Polls layout controllers over HTTP for the state of each layout capability and posts setting
 * changes back to them, all through one ControllerService queue. StartHeartbeat runs a background
 * loop that, once a second, queues a heartbeat request for each capability not already waiting on
 * a reply. HeartbeatComplete copies each reply into the matching capability's attributes and hands
 * it to the caller's delegate, while HeartbeatFail counts misses and blanks the attributes after
 * too many. The per-capability Waiting flag is set by the loop and cleared by either callback.
 * SendAttribute sets an inhibit count that pauses both polling and attribute updates for a few
 * rounds.
 */
using Contract;
using Contract.Enum;
using Contract.Interface;
using Contract.Model;
using controllerService;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using static controllerService.ControllerService;

namespace LocoOperator.Service
{
    public class LayoutService
    {
        /// <summary>
        /// Owns the request queue; every task built here goes through QueueTask, and each task
        /// carries its own target address.
        /// </summary>
        private ControllerService _controllerService;
        private bool _heartBeat;
        private Task heartbeatTask;
        private CancellationTokenSource _hearbeatCancellationToken;
        public delegate void HeartBeatDelegate(ControllableLayoutCapabilityVM capability, IDictionary<string, object> heartbeatData);
        private HeartBeatDelegate _heartBeatDelegate;
        public delegate void CapabilityDelegate(CapabilityVM capability);
        public delegate void TuningsDelegate(TuningsVM tunings);
        public delegate void SpeedCalibDelegate(SpeedCalibVM speedCalib);
        public delegate void FindLocoControllersCompleteDelegate(List<OnlineCapabilityVM> locoControllers, List<OnlineLayoutCapabilityVM> layoutControllers);
        public delegate void FindLocoControllersProgressDelegate(double percentComplete);
        public delegate void PingLocoControllerCompleteDelegate(CapabilityVM capability);
        private CommTask _heartbeatTask;
        private bool _locoConnected;
        private bool _locoLastConnected;
        public const int DeltaLimThresh1 = 100;
        public const int DeltaLimThresh2 = 400;
        public const int DeltaLimThresh3 = 800;
        public const int DeltaLimThresh4 = 900;
        public const int HeartbeatFailThreshold = 2;
        /// <summary>
        /// Number of one-second loop rounds skipped after SendAttribute; with 2 the loop counts 2
        /// to 1, then 1 to 0, and polls again on the third round, about three seconds later.
        /// </summary>
        public const int HeartbeatUpdateInhibitTime = 2;
        /// <summary>
        /// HeartbeatFail blanks a capability's attributes once its FailCount exceeds this, that is
        /// from the fourth consecutive failure; any matched reply resets the count to 0.
        /// </summary>
        public const int CapabilityHeartbeatFailThreshold = 3;
        /// <summary>
        /// Shared by the loop thread, SendAttribute and HeartbeatComplete; while non-zero it both
        /// skips polling rounds and stops replies from writing attribute values.
        /// </summary>
        private int _heartbeatInhibit;
        private IWifiService2 _wifiService2;
        /// <summary>
        /// Resolved from the Xamarin.Forms DependencyService on first use and cached.
        /// </summary>
        private IWifiService2 WifiService2 => _wifiService2 ?? (_wifiService2 = DependencyService.Get<IWifiService2>());

        public LayoutCapabilityListVM LayoutCapabilities { get; set; }

        public int LocoTimeout
        {
            get
            {
                return _controllerService.HttpTimeout;
            }
            set
            {
                _controllerService.HttpTimeout = value;
            }
        }
        public string IpAddress
        {
            get
            {
                return _controllerService.IpAddress;
            }
            set
            {
                _controllerService.IpAddress = value;
            }
        }

        /// <summary>
        /// Filters which capabilities the heartbeat loop polls; 0 means every category.
        /// </summary>
        public int CapabilityCategory { get; set; }

        /// <summary>
        /// The delegate runs for every reply that matches a capability, including replies to
        /// SendAttribute posts.
        /// </summary>
        public LayoutService(string ipAddress, HeartBeatDelegate heartBeatDelegate)
        {
            _controllerService = new ControllerService(ipAddress);
            _heartBeatDelegate = heartBeatDelegate;
            _heartbeatTask = new CommTask
            {
                Action = CommAction.GetLayoutHeartbeat,
                CompleteDelegate = HeartbeatComplete,
                FailDelegate = HeartbeatFail,
                Path = "/heartbeat?channel=0"
            };
        }
        private void HeartbeatUpdate()
        {
            // Cancellation is only checked here. After StopHeartbeat, the pass already in its
            // delay still finishes and may queue one more round. The loop keeps the token it
            // started with, so a later start does not revive it.
            CancellationToken token = _hearbeatCancellationToken.Token;
            while (!token.IsCancellationRequested)
            {
                // Blocks the thread for a second per round; the task is started LongRunning, which
                // suits a loop that holds its thread.
                Task.Delay(1000).Wait();
                // While inhibited the round only counts down; see HeartbeatUpdateInhibitTime.
                if (_heartbeatInhibit == 0)
                {
                    // Capabilities still Waiting on an earlier reply are skipped, so a slow
                    // controller does not collect repeated requests; LayoutCapabilities must be
                    // non-null while the loop runs.
                    foreach (var capability in LayoutCapabilities.Where(cb => !cb.Waiting && (cb.CapabilityCategoryId == CapabilityCategory || CapabilityCategory == 0)))
                    {
                        CommTask task = new CommTask();
                        task.Action = CommAction.GetLayoutHeartbeat;
                        task.Channel = capability.ControllerChannel;
                        // Example: SettingsCommand "sig" on channel 2 gives path "/sig?channel=2";
                        // the reply must carry IpAddress, Channel and CapabilityTypeId so
                        // HeartbeatComplete can find this capability again.
                        task.Path = $"/{capability.SettingsCommand}?channel={capability.ControllerChannel}";
                        task.Name = "update";
                        task.IPAddress = capability.IPAddress;
                        task.CompleteDelegate = HeartbeatComplete;
                        task.FailDelegate = HeartbeatFail;
                        task.CapabilityTypeId = capability.CapabilityTypeId;
                        // Set before queuing so later rounds skip this capability until
                        // HeartbeatComplete or HeartbeatFail clears it.
                        capability.Waiting = true;
                        _controllerService.QueueTask(task);
                    }
                }
                else
                    _heartbeatInhibit--;
            }
        }
        /// <summary>
        /// Returns the new state: true after starting, false after stopping.
        /// </summary>
        public bool ToggleHeartbeat()
        {
            if (!_heartBeat)
            {
                StartHeartbeat();
            }
            else
            {
                StopHeartbeat();
            }
            return _heartBeat;
        }

        /// <summary>
        /// Clears every Waiting flag first so capabilities left waiting when an earlier loop
        /// stopped are polled again, then starts a fresh token, inhibit count and loop.
        /// </summary>
        public void StartHeartbeat()
        {
            if (LayoutCapabilities != null)
            {
                foreach (ControllableLayoutCapabilityVM layoutCapability in LayoutCapabilities)
                {
                    layoutCapability.Waiting = false;
                }
            }
            _hearbeatCancellationToken = new CancellationTokenSource();
            _heartbeatInhibit = 0;
            // The token given here only prevents the task from starting if it is cancelled
            // beforehand; once running, the loop checks it itself.
            heartbeatTask = Task.Factory.StartNew(
                HeartbeatUpdate,
                _hearbeatCancellationToken.Token,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default
            );
            _heartBeat = true;
        }

        /// <summary>
        /// Only signals cancellation and does not wait for the loop; the flags reset at once, so
        /// the next ToggleHeartbeat starts it again.
        /// </summary>
        public void StopHeartbeat()
        {
            if (_hearbeatCancellationToken != null)
                _hearbeatCancellationToken.Cancel();
            _locoConnected = _locoLastConnected = _heartBeat = false;
        }

        /// <summary>
        /// Handles both heartbeat replies and replies to SendAttribute posts. Data that is not a
        /// dictionary, lacks IpAddress or Channel, or matches no capability is ignored and leaves
        /// that capability Waiting.
        /// </summary>
        private void HeartbeatComplete(object hearbeatData, string iPAddress)
        {
            if (hearbeatData is IDictionary<string, object> heartbeatData)
            {
                if (heartbeatData.ContainsKey("IpAddress") && heartbeatData.ContainsKey("Channel"))
                {
                    string heartbeatIpAddress = heartbeatData["IpAddress"] as string;
                    // Unboxing casts: Channel and CapabilityTypeId must be boxed ints, and
                    // CapabilityTypeId must be present, or these lines throw.
                    int channel = (int)heartbeatData["Channel"];
                    int capabilityTypeId = (int)heartbeatData["CapabilityTypeId"];
                    // Matches on address, channel and type, so capabilities of different types
                    // sharing one channel on a controller are told apart.
                    ControllableLayoutCapabilityVM capability = LayoutCapabilities
                        .FirstOrDefault(lcb => lcb.IPAddress == heartbeatIpAddress && lcb.ControllerChannel == channel && lcb.CapabilityTypeId == capabilityTypeId);
                    if (capability != null)
                    {
                        // Attribute values are refreshed only when no SendAttribute inhibit is
                        // pending, yet Reversed, the delegate, Waiting and FailCount below are
                        // updated either way.
                        if (_heartbeatInhibit == 0)
                        {
                            foreach (var attribute in capability.Attributes)
                            {
                                if (heartbeatData.ContainsKey(attribute.AttributeName))
                                {
                                    // Keys missing from the reply, or present with a null value,
                                    // leave the attribute's RawValue unchanged.
                                    object val = heartbeatData[attribute.AttributeName];
                                    if (val != null)
                                    {
                                        switch (attribute.AttributeType)
                                        {
                                            case CapabilityAttributeType.Integer:
                                                {
                                                    attribute.RawValue = val.ToString();
                                                    break;
                                                }
                                            case CapabilityAttributeType.Double:
                                                {
                                                    // The reply value must be a boxed double for this
                                                    // unboxing cast to succeed.
                                                    attribute.RawValue = ((double)val).ToString();
                                                    break;
                                                }
                                            case CapabilityAttributeType.String:
                                                {
                                                    attribute.RawValue = val as string;
                                                    break;
                                                }
                                            case CapabilityAttributeType.Bool:
                                                {
                                                    // Any positive integer reads as true: 1 or 5 gives
                                                    // "True", 0 or -1 gives "False"; SendAttribute maps
                                                    // these strings back to 1 and 0.
                                                    attribute.RawValue = (int)val > 0 ? "True" : "False";
                                                    break;
                                                }

                                        }
                                    }
                                }
                            }
                        }
                        // dirRvsd must arrive as a JValue holding a long; Reversed is true only
                        // for 1, and false when the key is absent or not a JValue.
                        JValue dirRvsdJV = heartbeatData.ContainsKey("dirRvsd") ? heartbeatData["dirRvsd"] as JValue : null;
                        if (dirRvsdJV != null)
                            capability.Reversed = (dirRvsdJV != null && (long)dirRvsdJV.Value == 1);
                        else
                            capability.Reversed = false;
                        // After the caller sees the reply, Waiting and FailCount reset so the next
                        // round polls this capability again.
                        _heartBeatDelegate(capability, heartbeatData);
                        capability.Waiting = false;
                        capability.FailCount = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Matches by address and channel only, so with several capability types on one channel the
        /// first in the list takes the failure. Example: failures 1 to 3 keep the last values; the
        /// fourth sets every attribute to null and unavailable.
        /// </summary>
        private void HeartbeatFail(object data)
        {
            CommTask task = data as CommTask;
            ControllableLayoutCapabilityVM capability = LayoutCapabilities
                .FirstOrDefault(lcb => lcb.IPAddress == task.IPAddress && lcb.ControllerChannel == task.Channel);
            if (capability != null)
            {
                capability.FailCount++;
                if (capability.FailCount > CapabilityHeartbeatFailThreshold)
                {
                    foreach (var attribute in capability.Attributes)
                    {
                        attribute.RawValue = null;
                        attribute.IsAvailable = false;
                    }
                }
                // Cleared on failure too, so the loop retries next round.
                capability.Waiting = false;
            }
        }

        /// <summary>
        /// Converts RawValue back to a typed value, wraps it with the channel number and posts it;
        /// the reply goes through HeartbeatComplete like a heartbeat.
        /// </summary>
        internal void SendAttribute(LayoutCapabilityAttributeVM attribute)
        {
            // Set first so the loop pauses and HeartbeatComplete stops writing attribute values
            // while the change is in flight.
            _heartbeatInhibit = HeartbeatUpdateInhibitTime;
            ControllableLayoutCapabilityVM capability = attribute.LayoutCapability;
            dynamic settings = new ExpandoObject();
            string attributeName = attribute.AttributeName;
            object val = null;
            switch (attribute.AttributeType)
            {
                case CapabilityAttributeType.Integer:
                    {
                        // Parse uses the current culture, as does ToString in HeartbeatComplete; a
                        // RawValue that does not parse throws here and nothing is sent.
                        val = Int32.Parse(attribute.RawValue);
                        break;
                    }
                case CapabilityAttributeType.Double:
                    {
                        val = Double.Parse(attribute.RawValue);
                        break;
                    }
                case CapabilityAttributeType.String:
                    {
                        val = attribute.RawValue;
                        break;
                    }
                case CapabilityAttributeType.Bool:
                    {
                        // Inverse of HeartbeatComplete: only the exact string "True" sends 1;
                        // anything else, null included, sends 0.
                        val = attribute.RawValue == "True" ? 1 : 0;
                        break;
                    }
            }
            // val stays null only for a String attribute whose RawValue is null or for a type not
            // listed above, and then nothing is posted.
            if (val != null)
            {
                IDictionary<string, object> dictionary = settings as IDictionary<string, object>;
                // The ExpandoObject starts empty, so channel is always added; if the attribute
                // itself is named "channel", its value replaces the channel number below.
                if (dictionary.ContainsKey("channel"))
                    dictionary["channel"] = capability.ControllerChannel;
                else
                    dictionary.Add("channel", capability.ControllerChannel);
                if (dictionary.ContainsKey(attributeName))
                    dictionary[attributeName] = val;
                else
                    dictionary.Add(attributeName, val);
                // Example: attribute speed set to "40" on channel 1 posts {json: {channel: 1,
                // speed: 40}}.
                object _settings = new { json = settings };
                // An attribute-level command overrides the capability's; an empty string counts as
                // unset.
                string command =
                    string.IsNullOrEmpty(attribute.Command)
                    ? capability.Command
                    : attribute.Command;
                CommTask task = new CommTask
                {
                    Action = CommAction.PostSettings,
                    Channel = capability.ControllerChannel,
                    Path = $"/config?command={command}",
                    Name = "update",
                    IPAddress = capability.IPAddress,
                    CompleteDelegate = HeartbeatComplete,
                    FailDelegate = HeartbeatFail,
                    Data = _settings
                };
                _controllerService.QueueTask(task);
            }
        }
        /// <summary>
        /// Same body shape as SendAttribute under key dccAddr. Nothing is sent when SettingsCommand
        /// is null, no completion or failure handler is attached, and polling is not inhibited.
        /// </summary>
        public void SendDccAddr(ControllableLayoutCapabilityVM capability)
        {
            dynamic settings = new ExpandoObject();
            IDictionary<string, object> dictionary = settings as IDictionary<string, object>;
            if (dictionary.ContainsKey("channel"))
                dictionary["channel"] = capability.ControllerChannel;
            else
                dictionary.Add("channel", capability.ControllerChannel);
            if (dictionary.ContainsKey("dccAddr"))
                dictionary["dccAddr"] = capability.DccAddr;
            else
                dictionary.Add("dccAddr", capability.DccAddr);
            object _settings = new { json = settings };

            if (capability.SettingsCommand != null)
            {
                CommTask task = new CommTask
                {
                    Action = CommAction.PostSettings,
                    Channel = capability.ControllerChannel,
                    Path = $"/config?command={capability.SettingsCommand}",
                    Name = "settings",
                    IPAddress = capability.IPAddress,
                    Data = _settings
                };
                _controllerService.QueueTask(task);
            }
        }
        /// <summary>
        /// Like SendDccAddr, but sends CapabilityName under key name.
        /// </summary>
        public void SendName(ControllableLayoutCapabilityVM capability)
        {
            dynamic settings = new ExpandoObject();
            IDictionary<string, object> dictionary = settings as IDictionary<string, object>;
            if (dictionary.ContainsKey("channel"))
                dictionary["channel"] = capability.ControllerChannel;
            else
                dictionary.Add("channel", capability.ControllerChannel);
            if (dictionary.ContainsKey("name"))
                dictionary["name"] = capability.CapabilityName;
            else
                dictionary.Add("name", capability.CapabilityName);
            object _settings = new { json = settings };

            if (capability.SettingsCommand != null)
            {
                CommTask task = new CommTask
                {
                    Action = CommAction.PostSettings,
                    Channel = capability.ControllerChannel,
                    Path = $"/config?command={capability.SettingsCommand}",
                    Name = "settings",
                    IPAddress = capability.IPAddress,
                    Data = _settings
                };
                _controllerService.QueueTask(task);
            }
        }

        public delegate void RegisterDelegate();
        /// <summary>
        /// Posts the credentials to the address returned by WifiService2.ConnectedIpSubnet(1), not
        /// to IpAddress. registerDelegate runs only on completion; with no FailDelegate, a failed
        /// request never calls it.
        /// </summary>
        public void RegisterController(string ssid, string password, RegisterDelegate registerDelegate)
        {
            var localIp = WifiService2.ConnectedIpSubnet(1);
            CommTask task = new CommTask
            {
                Action = CommAction.RegisterController,
                Channel = 0,
                Path = "/config?command=wifi",
                CompleteDelegate = (data, iPAddress) =>
                        {
                            if (registerDelegate != null)
                                registerDelegate();
                        },
                Data = new
                {
                    json = new
                    {
                        wifi = new
                        {
                            ssid = ssid,
                            pwd = password
                        }
                    }
                },
                IPAddress = localIp
            };
            _controllerService.QueueTask(task);
        }
        /// <summary>
        /// Same action, path and target as RegisterController, with body {json: {wifi: {red: 1}}}
        /// in place of the credentials.
        /// </summary>
        public void DeregisterController(RegisterDelegate registerDelegate)
        {
            var localIp = WifiService2.ConnectedIpSubnet(1);
            CommTask task = new CommTask
            {
                Action = CommAction.RegisterController,
                Channel = 0,
                Path = "/config?command=wifi",
                CompleteDelegate = (data, iPAddress) =>
                {
                    if (registerDelegate != null)
                        registerDelegate();
                },
                Data = new
                {
                    json = new
                    {
                        wifi = new
                        {
                            red = 1,
                        }
                    }
                },
                IPAddress = localIp
            };
            _controllerService.QueueTask(task);
        }
    }
}
