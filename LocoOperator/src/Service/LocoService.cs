/*
 * Drives model-locomotive controllers over HTTP through a ControllerService task queue: each
 * command becomes a CommTask that is queued, and replies come back through delegates. Raw target
 * values are mapped onto a demand scale by per-mode lookup tables. A once-a-second heartbeat loop
 * ramps demand toward the target and spreads it across consist members using per-loco speed
 * offsets. Heartbeat replies drive connection state, service-mode acknowledgements and CV read
 * results, which other methods poll for. Discovery and installation join controller Wi-Fi networks
 * one at a time through IWifiService2 and block their calling thread on wait handles or sleeps,
 * while DCC function state is kept as packed latched bits per DCC address.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Contract.Interface;
using controllerService;
using Contract;
using Contract.Enums;
using Contract.Model;
using Contract.ServiceModel;
using DccConfigService;
using Newtonsoft.Json;
using Xamarin.Forms;
using static controllerService.ControllerService;

namespace LocoOperator.Service
{
    /// <summary>
    /// Each instance owns its own ControllerService, so IpAddress, LocoTimeout and queued tasks are
    /// per instance; the DCC latched-function dictionary is static and shared by every instance.
    /// </summary>
    public class LocoService
    {
        /// <summary>
        /// Thresh1 is the width of one lookup-table segment on the raw scale, so raw 0 to 1000
        /// spans ten segments of 100. Thresh1 to Thresh4 also mark the demand ranges that pick
        /// which of a consist member's five speed offsets applies.
        /// </summary>
        public const int DeltaLimThresh1 = 100;
        public const int DeltaLimThresh2 = 400;
        public const int DeltaLimThresh3 = 800;
        public const int DeltaLimThresh4 = 900;
        /// <summary>
        /// Number of failed heartbeats, with no success in between, that marks a drivable or a
        /// consist member disconnected; each successful reply resets the counter to this value.
        /// </summary>
        public const int HeartbeatFailThreshold = 2;
        private const int DccAddressCount = 128;
        /// <summary>
        /// Number of schedule requests GetSoundSchedules sends at once, and of scheduled-sound
        /// requests GetScheduledSounds sends one after another.
        /// </summary>
        private const int SoundScheduleCount = 6;
        private const int ScheduledSoundCount = 16;

        private IWifiService2 _wifiService2;

        /// <summary>
        /// Fetched from the Xamarin DependencyService global instance on first use and then cached;
        /// every Wi-Fi call in this class goes through it.
        /// </summary>
        private IWifiService2 WifiService2
        {
            get
            {
                if (_wifiService2 == null) _wifiService2 = DependencyService.Get<IWifiService2>(DependencyFetchTarget.GlobalInstance);
                return _wifiService2;
            }
        }

        /// <summary>
        /// Chooses the table that TranslateTarget, TranslateTargetIncrement and UntranslateTarget
        /// use. Switching maps the full raw range linearly onto 0 to 500, and MainLine maps it onto
        /// 0 to 1000 along a non-linear curve.
        /// </summary>
        public enum DrivingMode
        {
            Switching,
            MainLine
        }

        /// <summary>
        /// Raw-scale step that FilterDemand converts to the translated scale on each heartbeat
        /// tick; it is read afresh on every tick, so changes apply to a ramp already under way.
        /// </summary>
        public int DemandIncrement { get; set; }
        /// <summary>
        /// Forwarded to the controller service's HttpTimeout; this class holds no copy.
        /// </summary>
        public int LocoTimeout
        {
            get => _controllerService.HttpTimeout;
            set => _controllerService.HttpTimeout = value;
        }

        public string IpAddress
        {
            get => _controllerService.IpAddress;
            set => _controllerService.IpAddress = value;
        }

        /// <summary>
        /// Either a single CapabilityVM or a ConsistVM; most commands branch on which type it is,
        /// and a null drivable makes the posting helpers queue nothing.
        /// </summary>
        public DrivableVM Drivable
        {
            get => _drivable;
            set
            {
                _drivable = value;
                // Points the controller service at the drivable's first address, and
                // FirstOrDefault gives null for an empty list. Posts that fan out still use every
                // entry of IPAddresses.
                if (_drivable != null) _controllerService.IpAddress = _drivable.IPAddresses.FirstOrDefault();
            }
        }

        private DrivableVM _drivable;
        private ControllerService _controllerService;
        /// <summary>
        /// _translatedDemand is the target on the translated scale, _translatedDemandStart is the
        /// demand when that target was set, and _filteredDemand is the ramped value actually sent.
        /// FilterDemand reads the ramp direction from start versus target.
        /// </summary>
        private int _translatedDemand;
        private int _translatedDemandStart;
        private int _filteredDemand;
        private bool _heartBeat;
        /// <summary>
        /// Counts down from HeartbeatFailThreshold on failed heartbeats of a single drivable;
        /// consist members keep their own counters.
        /// </summary>
        private int _heartbeatFailCount;
        private bool _locoConnected;
        private bool _locoLastConnected;
        private int _fLghts;
        private int _rLghts;

        /// <summary>
        /// 1 = forward, 0 = reverse
        /// </summary>
        private int _forward = 1;
        /// <summary>
        /// 1 = auto, 0 = manual
        /// </summary>
        private int _auto = 1;

        /// <summary>
        /// Controller-reported demand, converted back to the raw scale by UntranslateTarget in
        /// HeartbeatComplete.
        /// </summary>
        private int _filteredTarget;
        private DrivingMode _drivingMode;
        /// <summary>
        /// Saved by StartHeartbeat; HeartbeatFail uses its password when it rejoins the
        /// capability's access-point SSID.
        /// </summary>
        private ControllerNetVM OperatingNetwork;

        /// <summary>
        /// Set by HeartbeatComplete from each reply's rsSvm and polled by ReadDccDirCvValByVerify.
        /// </summary>
        private bool serviceModeResponse;

        /// <summary>
        /// Holds the last long-running task started, by StartHeartbeat or by
        /// FindLocoControllersOnWifiNetwork.
        /// </summary>
        private Task heartbeatTask;
        private CancellationTokenSource _hearbeatCancellationToken;

        public int TranslatedDemand => _translatedDemand;
        public int FilteredTarget => _filteredTarget;

        /// <summary>
        /// Hand-off between HeartbeatComplete, which sets both when a reply carries dnDcCmd 1, and
        /// ReadDccDirCvVal, which clears the flag and polls it.
        /// </summary>
        private bool cvRdDone = false;
        private int cvRdVal = 0;

        public delegate void HeartBeatDelegate(HeartbeatVM heartbeat);

        /// <summary>
        /// Creates the ControllerService for the given address. It also prepares a GET heartbeat
        /// task on channel 0, wired to HeartbeatComplete and HeartbeatFail. The delegate later
        /// receives parsed heartbeat replies, and null when the connection is judged lost.
        /// </summary>
        public LocoService(string ipAddress, HeartBeatDelegate heartBeatDelegate)
        {
            _controllerService = new ControllerService(ipAddress);

            _heartBeatDelegate = heartBeatDelegate;
            _heartbeatTask = new CommTask() { Action = CommAction.GetHeartbeat, CompleteDelegate = HeartbeatComplete, FailDelegate = HeartbeatFail, Path = "/heartbeat?channel=0" };
        }

        /// <summary>
        /// Maps a raw target onto the translated scale by linear interpolation inside one table
        /// segment. MainLine, raw 250: index 2, base 257, t = 50 x (464 - 257) / 100 = 103, result
        /// 360. Switching, raw 250: 100 + 50 x 50 / 100 = 125.
        /// </summary>
        private int TranslateTarget(int rawTarget)
        {
            int[] translation;
            if (_drivingMode == DrivingMode.Switching) translation = _targetTranslationSW;
            else translation = _targetTranslationML;

            int index = rawTarget / DeltaLimThresh1;
            // Raw values of 1000 and above land on the last table entry, so raw 1000 and raw 1500
            // both give the table maximum; interpolation is skipped because there is no entry 11.
            if (index > 10) index = 10;
            int translatedValue = translation[index];
            if (index < 10)
            {
                int t = (rawTarget % DeltaLimThresh1) * (translation[index + 1] - translatedValue) / DeltaLimThresh1;
                translatedValue += t;
            }
            return translatedValue;
        }

        /// <summary>
        /// Turns a raw-scale step into a translated-scale step using the slope of the segment that
        /// holds translatedTarget. MainLine at demand 300: the search stops at index 2 (300 &gt;
        /// 257, not &gt; 464), so a raw step of 10 becomes 10 x 207 / 100 = 20. In Switching every
        /// segment rises 50, so a step of 10 gives 5 and a step of 1 truncates to 0.
        /// </summary>
        private int TranslateTargetIncrement(int translatedTarget, int rawIncrement)
        {
            int[] translation;

            if (_drivingMode == DrivingMode.Switching) translation = _targetTranslationSW;
            else translation = _targetTranslationML;

            int index = 0;
            // Finds the segment whose upper end is at least translatedTarget. The index stops at 9
            // so that index + 1 stays inside the eleven-entry table, and a value equal to an entry
            // stays in the lower segment.
            while (index < 9 && translatedTarget > translation[index + 1])
                index++;

            return (rawIncrement * (translation[index + 1] - translation[index]) / DeltaLimThresh1);
        }

        /// <summary>
        /// Switching table: eleven entries 50 apart, topping out at 500; the constants only supply
        /// the values 100 and 400.
        /// </summary>
        private static int[] _targetTranslationSW = new int[] { 0, 50, DeltaLimThresh1, 150, 200, 250, 300, 350, DeltaLimThresh2, 450, 500 };
        /// <summary>
        /// MainLine table: a shallow first segment of 50, steep middle segments of 207, then steps
        /// of about 24 up to 1000. It must keep eleven strictly increasing entries, because
        /// UntranslateTarget divides by the differences between neighbours.
        /// </summary>
        private static int[] _targetTranslationML = new int[] { 0, 50, 257, 464, 671, 878, 902, 927, 951, 976, 1000 };
        /// <summary>
        /// Latched DCC function bits per DCC address, packed as laid out on the LatchedValue
        /// properties; it is static, so every LocoService in the process shares it.
        /// </summary>
        private static Dictionary<int, uint> DCCFuncValues = new Dictionary<int, uint>();

        /// <summary>
        /// Inverse of TranslateTarget. MainLine, translated 360: segment 2, 200 + (360 - 257) x 100
        /// / 207 = 249. Integer truncation in both directions means raw 250 comes back as 249.
        /// </summary>
        private int UntranslateTarget(int translatedTarget)
        {
            int[] translation;
            if (_drivingMode == DrivingMode.Switching) translation = _targetTranslationSW;
            else translation = _targetTranslationML;

            int index = 0;
            while (index < 9 && translatedTarget > translation[index + 1])
                index++;

            return (index * DeltaLimThresh1 + (translatedTarget - translation[index]) * DeltaLimThresh1 / (translation[index + 1] - translation[index]));
        }

        /// <summary>
        /// Queues the same lococab post to each address of the drivable, one task per address;
        /// nothing is queued while Drivable or its address list is null.
        /// </summary>
        private void PostData(int channel, string name, object data)
        {
            if (Drivable != null && Drivable.IPAddresses != null)
            {
                foreach (var ipAddress in Drivable.IPAddresses)
                {
                    CommTask commTask = new CommTask() { Action = CommAction.PostData, Channel = channel, Path = "/config?command=lococab", Name = name, Data = data, IPAddress = ipAddress };
                    _controllerService.QueueTask(commTask);
                }
            }
        }

        /// <summary>
        /// Sends one named setting. The payload is {data: {channel: 0, settings: {channel, name:
        /// value}}}, where the inner channel is read from the drivable as a CapabilityVM. One task
        /// is queued per address.
        /// </summary>
        private void PostSettings(int channel, string name, object value, string refName = null)
        {
            if (Drivable != null)
            {
                CapabilityVM capabilityVMTemp = Drivable as CapabilityVM;
                // The product string picks the endpoint: when it contains the marker tested here,
                // the locoSet command path is used, otherwise the settings path; a missing product
                // falls back to settings.
                bool wb = capabilityVMTemp?.Product?.Contains("WUFP") ?? false;

                // An ExpandoObject lets a setting name chosen at run time become a property in the
                // serialized JSON, e.g. name loThrsh with value 30 on channel 2 gives settings
                // {channel: 2, loThrsh: 30}.
                dynamic wSettings = new ExpandoObject();
                var wDict = wSettings as IDictionary<string, Object>;

                if (wDict.ContainsKey("channel")) { wDict["channel"] = capabilityVMTemp.Channel; }
                else { wDict.Add("channel", capabilityVMTemp.Channel); }
                if (wDict.ContainsKey(name)) { wDict[name] = value; }
                else { wDict.Add(name, value); }

                var wPostData = new
                {
                    data = new { channel = 0, settings = wSettings }
                };

                foreach (var ip in Drivable.IPAddresses)
                {
                    // The task Name is refName when given, otherwise the setting name.
                    // UpdateDccConfig uses this to give each function's post its own name, such as
                    // dfSetting5, while the JSON key stays dfSetting.
                    CommTask commTask = new CommTask()
                    {
                        Action = CommAction.PostSettings,
                        Channel = capabilityVMTemp.Channel,
                        Path = wb ? "/config?command=locoSet" : "/config?command=settings",
                        Name = refName ?? name,
                        Data = wPostData,
                        IPAddress = ip
                    };
                    _controllerService.QueueTask(commTask);
                }
            }
        }

        /// <summary>
        /// Queues to a single capability's address rather than to all of the drivable's addresses;
        /// a non-null Drivable is still required even though the address comes from capability.
        /// </summary>
        private void PostDataToCapability(CapabilityVM capability, int channel, string name, object data, string path)
        {
            if (Drivable != null)
            {
                CommTask commTask = new CommTask() { Action = CommAction.PostData, Channel = channel, Path = path, Name = name, Data = data, IPAddress = capability.IPAddress };
                _controllerService.QueueTask(commTask);
            }
        }

        private void PostDataToPath(int channel, string name, object data, string path)
        {
            if (Drivable != null)
            {
                foreach (var ipAddress in Drivable.IPAddresses)
                {
                    CommTask commTask = new CommTask() { Action = CommAction.PostData, Channel = channel, Path = path, Name = name, Data = data, IPAddress = ipAddress };
                    _controllerService.QueueTask(commTask);
                }
            }
        }

        /// <summary>
        /// Like PostDataToPath, but queued as a heartbeat post: success gets the reply cast to
        /// HeartbeatVM (null for any other type), and fail gets the failure data. With several
        /// addresses, each reply calls success or fail separately, so the callbacks can run more
        /// than once.
        /// </summary>
        private void PostDataToPathReturnHeartbeat(int channel, string name, object data, string path, Action<HeartbeatVM> success, Action<object> fail)
        {
            if (Drivable != null)
            {
                foreach (var ipAddress in Drivable.IPAddresses)
                {
                    CommTask commTask =
                        new CommTask()
                        {
                            Action = CommAction.PostHeartbeat,
                            Channel = channel,
                            Path = path,
                            Name = name,
                            Data = data,
                            IPAddress = ipAddress,
                            CompleteDelegate = new CommCompleteDelegate((heartbeatData, iPAddress) =>
                            {
                                success?.Invoke(heartbeatData as HeartbeatVM);
                            }),
                            FailDelegate = new CommFailDelegate((failData) =>
                            {
                                fail?.Invoke(failData);
                            })
                        };
                    _controllerService.QueueTask(commTask);
                }
            }
        }

        /// <summary>
        /// Single-address overload, used for consist members because each member has its own
        /// address.
        /// </summary>
        private void PostData(int channel, string name, object data, string ipAddress)
        {
            CommTask commTask = new CommTask() { Action = CommAction.PostData, Channel = channel, Path = "/config?command=lococab", Name = name, Data = data, IPAddress = ipAddress };
            _controllerService.QueueTask(commTask);
        }

        /// <summary>
        /// Stores the mode before posting, so the returned value is the requested one, not a
        /// controller confirmation; nothing is posted unless the drivable is a CapabilityVM.
        /// </summary>
        public int SetControlMode(int auto)
        {
            _auto = auto;
            UpdateControlMode();

            return _auto;
        }

        private void UpdateControlMode()
        {
            if (_drivable is CapabilityVM)
            {
                CapabilityVM capability = _drivable as CapabilityVM;
                var data = new
                {
                    data = new { channel = capability.Channel, auto = _auto }
                };

                PostData(capability.Channel, "auto", data);
            }
        }

        /// <summary>
        /// Posts the whole calibration object unchanged to the speedcal path; the drivable must be
        /// a CapabilityVM so that its channel can be read.
        /// </summary>
        public void SetAllSpeedCalib(SpeedCalibVM speedCalibVM)
        {
            CapabilityVM capability = _drivable as CapabilityVM;

            PostDataToPath(capability.Channel, "auto", speedCalibVM, "/config?command=speedcal");
        }

        public int SetSpeedCal(int index, int speedCal)
        {
            CapabilityVM capability = _drivable as CapabilityVM;

            dynamic settings = new ExpandoObject();
            var dict = settings as IDictionary<string, Object>;

            // The setting key is built from the index, e.g. index 3 gives spd3Calib, and the
            // payload becomes {data: {channel, spd3Calib: value}}.
            var name = "spd" + index + "Calib";

            if (dict.ContainsKey("channel")) { dict["channel"] = capability.Channel; }
            else { dict.Add("channel", capability.Channel); }
            if (dict.ContainsKey(name)) { dict[name] = speedCal; }
            else { dict.Add(name, speedCal); }

            var data = new
            {
                data = settings
            };

            PostDataToPath(0, "auto", data, "/config?command=speedcal");

            return speedCal;
        }

        public int GetDirection()
        {
            return _forward;
        }

        /// <summary>
        /// Stores 1 for forward or 0 for reverse and pushes it at once; the heartbeat loop also
        /// resends _forward as dir on every tick.
        /// </summary>
        public int SetDirection(int forward)
        {
            _forward = forward;
            UpdateDirection();

            return _forward;
        }

        private void UpdateDirection()
        {
            if (_drivable is CapabilityVM)
            {
                CapabilityVM capability = _drivable as CapabilityVM;
                var data = new
                {
                    data = new { channel = capability.Channel, forward = _forward }
                };

                PostData(capability.Channel, "forward", data);
            }
            else if (_drivable is ConsistVM)
            {
                // Members with Forward false face the other way, so they get the opposite value:
                // _forward 1 sends 0 and 0 sends 1.
                foreach (var locoCapability in (_drivable as ConsistVM).Locos)
                {
                    var data = new
                    {
                        data = new { channel = 0, forward = locoCapability.Forward ? _forward : _forward == 1 ? 0 : 1 }
                    };

                    PostData(0, "forward", data, locoCapability.IPAddress);
                }
            }
        }

        /// <summary>
        /// The front-light value is stored and posted only for a single capability; for a consist,
        /// only the heartbeat and target posts carry it.
        /// </summary>
        public int SetFLghts(int fLghts)
        {
            _fLghts = fLghts;
            UpdateFLights();

            return _fLghts;
        }

        private void UpdateFLights()
        {
            if (_drivable is CapabilityVM)
            {
                CapabilityVM capability = _drivable as CapabilityVM;
                var data = new
                {
                    data = new { channel = capability.Channel, fLghts = _fLghts }
                };

                PostData(capability.Channel, "fLghts", data);
            }
        }

        public int SetRLghts(int rLghts)
        {
            _rLghts = rLghts;
            UpdateRLights();

            return _rLghts;
        }

        private void UpdateRLights()
        {
            CapabilityVM capability = _drivable as CapabilityVM;

            if (_drivable is CapabilityVM)
            {
                var data = new
                {
                    data = new { channel = capability.Channel, rLghts = _rLghts }
                };

                PostData(capability.Channel, "rLghts", data);
            }
        }

        /// <summary>
        /// Sets direction and both lights in one post with channel 0 to each address in
        /// Drivable.IPAddresses. Unlike SetDirection, it sends the same direction value with no
        /// per-member inversion.
        /// </summary>
        public void SetAll(int forward, int fLghts, int rLghts)
        {
            _forward = forward;
            _fLghts = fLghts;
            _rLghts = rLghts;

            UpdateAll();
        }

        private void UpdateAll()
        {
            var data = new
            {
                data = new { channel = 0, fLghts = _fLghts, rLghts = _rLghts, forward = _forward }
            };

            PostData(0, "all", data);
        }

        /// <summary>
        /// Only changes which table later translations use. The current _translatedDemand and
        /// _filteredDemand are not recomputed, so the new curve applies from the next SetTarget.
        /// </summary>
        public DrivingMode SetDrivingMode(DrivingMode drivingMode)
        {
            _drivingMode = drivingMode;

            return _drivingMode;
        }
        public DrivingMode GetDrivingMode()
        {
            return _drivingMode;
        }

        public delegate void CapabilityDelegate(CapabilityVM capability);

        /// <summary>
        /// Queues a capability discovery request to ipAddress. The callback gets the reply cast to
        /// CapabilityVM, or null on failure, so a callback that sets a wait handle is released on
        /// either outcome.
        /// </summary>
        internal void GetCapability(CapabilityDelegate capabilityDelegate, string ipAddress = null, int channel = 0)
        {
            CommTask commTask =
                new CommTask()
                {
                    Action = CommAction.GetCapability,
                    Channel = channel,
                    Path = "/discover?capability",
                    CompleteDelegate = new CommCompleteDelegate((data, iPAddress) =>
                    {
                        CapabilityVM capabilityData = data as CapabilityVM;
                        capabilityDelegate.Invoke(capabilityData);
                    }),
                    FailDelegate = new CommFailDelegate((data) =>
                    {
                        capabilityDelegate.Invoke(null);
                    }),
                    IPAddress = ipAddress
                };
            _controllerService.QueueTask(commTask);
        }

        public delegate void TuningsDelegate(TuningsVM tunings);
        /// <summary>
        /// Reads the drivable's settings from the path that matches its product string. The
        /// delegate runs only for a TuningsVM reply; no failure handler is set, so a caller waiting
        /// on the delegate gets no callback when the request fails.
        /// </summary>
        public void GetTunings(TuningsDelegate tuningsDelegate)
        {
            CapabilityVM capabilityVMTemp = Drivable as CapabilityVM;
            bool wb = capabilityVMTemp?.Product?.Contains("WUFP") ?? false;

            CommTask tuningsTask =
                new CommTask()
                {
                    Action = CommAction.GetTunings,
                    Channel = capabilityVMTemp.Channel,
                    Path = (wb ? "/locoSet?channel=" : "/settings?channel=") + capabilityVMTemp.Channel,
                    CompleteDelegate = new CommCompleteDelegate((data, iPAddress) =>
                    {
                        TuningsVM tunings = data as TuningsVM;
                        if (tunings != null)
                        {
                            tuningsDelegate.Invoke(tunings);
                        }
                    })
                };
            _controllerService.QueueTask(tuningsTask);
        }

        public delegate void SpeedCalibDelegate(SpeedCalibVM speedCalib);
        /// <summary>
        /// Reads calibration for the drivable's channel. As in GetTunings, only a SpeedCalibVM
        /// reply reaches the delegate.
        /// </summary>
        public void GetSpeedCalib(SpeedCalibDelegate speedCalibDelegate)
        {
            CapabilityVM capabilityVMTemp = Drivable as CapabilityVM;

            CommTask speedCalibTask =
                new CommTask()
                {
                    Action = CommAction.GetSpeedCalib,
                    Channel = 0,
                    Path = "/speedcal?channel=" + capabilityVMTemp.Channel,
                    CompleteDelegate = new CommCompleteDelegate((data, iPAddress) =>
                    {
                        SpeedCalibVM speedCalib = data as SpeedCalibVM;
                        if (speedCalib != null)
                        {
                            speedCalibDelegate.Invoke(speedCalib);
                        }
                    })
                };
            _controllerService.QueueTask(speedCalibTask);
        }

        public delegate void SoundScheduleDelegate(DeviceSoundScheduleM scheduleSoundData);
        /// <summary>
        /// Queues all six schedule requests at once and counts replies down; done runs when the
        /// count reaches zero, after the last success or failure. Each schedule index sits in the
        /// upper bits of the channel, e.g. index 2 gives 2 &lt;&lt; 16 = 131072.
        /// </summary>
        internal void GetSoundSchedules(string iPAddress, int controllerChannel, SoundScheduleDelegate soundScheduleDelegate, Action done)
        {
            int scheduleCount = SoundScheduleCount;
            for (var i = 0; i < SoundScheduleCount; i++)
            {
                CommTask scheduleTask =
                    new CommTask()
                    {
                        Action = CommAction.GetSoundSchedules,
                        IPAddress = iPAddress,
                        Name = i.ToString(),
                        Channel = i << 16,
                        Path = "/sndSched?channel=" + (i << 16),
                        CompleteDelegate = new CommCompleteDelegate((data, iPAddrss) =>
                        {
                            DeviceSoundScheduleM soundSchedule = data as DeviceSoundScheduleM;
                            if (soundSchedule != null)
                            {
                                soundScheduleDelegate?.Invoke(soundSchedule);
                            }
                            if (--scheduleCount == 0) done?.Invoke();
                        }),
                        FailDelegate = new CommFailDelegate((data) =>
                        {
                            if (--scheduleCount == 0) done?.Invoke();
                        })
                    };
                _controllerService.QueueTask(scheduleTask);
            }
        }

        public delegate void ScheduledSoundDelegate(DeviceScheduledSoundVM scheduleSoundData);
        /// <summary>
        /// Unlike GetSoundSchedules, this sends the sixteen requests strictly one after another, on
        /// channels controllerChannel to controllerChannel + 15. After each QueueTask the thread
        /// blocks until that task's complete or fail callback sets the event, so done runs on the
        /// calling thread after the last reply.
        /// </summary>
        internal void GetScheduledSounds(string iPAddress, int controllerChannel, ScheduledSoundDelegate soundScheduleDelegate, Action done)
        {
            var wait = new AutoResetEvent(false);
            for (var i = 0; i < ScheduledSoundCount; i++)
            {
                CommTask soundTask =
                    new CommTask()
                    {
                        Action = CommAction.GetScheduledSound,
                        IPAddress = iPAddress,
                        Name = i.ToString(),
                        Channel = controllerChannel + i,
                        Path = "/sndSched?channel=" + (controllerChannel + i),
                        CompleteDelegate = new CommCompleteDelegate((data, iPAddrss) =>
                        {
                            if (data is DeviceScheduledSoundVM scheduledSoundData)
                            {
                                soundScheduleDelegate?.Invoke(scheduledSoundData);
                            }
                            wait.Set();
                        }),
                        FailDelegate = new CommFailDelegate((data) =>
                        {
                            wait.Set();
                        })
                    };
                _controllerService.QueueTask(soundTask);
                wait.WaitOne();
            }
            done?.Invoke();
        }

        public delegate void RegisterDelegate();
        /// <summary>
        /// Sends the given SSID and password, nested three levels under data, to the address that
        /// ConnectedIpSubnet(1) returns for the current connection. registerDelegate runs only on
        /// success, since no fail handler is set.
        /// </summary>
        public void RegisterController(string ssid, string password, RegisterDelegate registerDelegate)
        {
            string subnet = WifiService2.ConnectedIpSubnet(1);

            CommTask registerTask =
                new CommTask()
                {
                    Action = CommAction.RegisterController,
                    Channel = 0,
                    Path = "/config?command=wifi",
                    CompleteDelegate = new CommCompleteDelegate((data, iPAddress) =>
                    {
                        registerDelegate?.Invoke();
                    }),
                    
                    Data = new { data = new { data = new { ssid = ssid, password = password } } },
                    IPAddress = subnet

                };
            _controllerService.QueueTask(registerTask);
        }

        /// <summary>
        /// Sends the same wifi command to a known address, carrying reset = 1 in place of
        /// credentials.
        /// </summary>
        public void DeregisterController(string ipAddress, RegisterDelegate registerDelegate)
        {
            CommTask registerTask =
                new CommTask()
                {
                    Action = CommAction.RegisterController,
                    Channel = 0,
                    Path = "/config?command=wifi",
                    CompleteDelegate = new CommCompleteDelegate((data, iPAddress) =>
                    {
                        registerDelegate?.Invoke();
                    }),
                    
                    Data = new { data = new { data = new { reset = 1 } } },
                    IPAddress = ipAddress
                };
            _controllerService.QueueTask(registerTask);
        }

        /// <summary>
        /// Created for each Wi-Fi scan; CancelFindLocoControllers cancels it.
        /// </summary>
        private CancellationTokenSource findControllersCancellationToken;

        /// <summary>
        /// Stops a Wi-Fi scan at its next network boundary, after any ConnectAndCheck in progress
        /// has finished, and asks the controller service to stop its address-range scan.
        /// </summary>
        public void CancelFindLocoControllers()
        {
            findControllersCancellationToken?.Cancel();
            _controllerService.CancelFindControllers();
        }

        /// <summary>
        /// For ControllerAP networks, controller Wi-Fi networks are joined one at a time. Otherwise
        /// the phone is brought onto the operating network and the range startIp to endIp on subnet
        /// is scanned.
        /// </summary>
        public void FindLocoControllers(ControllerNetVM operatingNetwork, string subnet, int startIp, int endIp, FindLocoControllersCompleteDelegate findControllersComplete, FindLocoControllersProgressDelegate findLocoControllersProgress = null)
        {
            if (operatingNetwork.NetType == NetworkType.ControllerAP)
            {
                FindLocoControllersOnWifiNetwork(subnet, startIp, endIp, findControllersComplete, findLocoControllersProgress);
            }
            else
            {
                string connectedSSID = string.Empty;
                int i = 0;
                // Blocks the calling thread for up to five connect attempts, each followed by a 5
                // s sleep; the subnet scan starts from the pass that finds the operating SSID.
                do
                {
                    connectedSSID = WifiService2.ConnectedSsid();
                    if (connectedSSID == operatingNetwork.SSID)
                    {
                        findLocoControllersProgress?.Invoke(0, $"Connected to {connectedSSID}");
                        FindLocoControllersOnOperatingNetwork(subnet, startIp, endIp, findControllersComplete, findLocoControllersProgress);
                    }
                    else
                    {
                        findLocoControllersProgress?.Invoke(0, $"Attempting to connect to {operatingNetwork.SSID}");
                        WifiService2.Connect(operatingNetwork.SSID, operatingNetwork.Password);
                        ++i;
                        Thread.Sleep(5000);
                    }

                } while (connectedSSID != operatingNetwork.SSID && i < 5);

                // After five unsuccessful attempts, the complete delegate still runs with three
                // empty lists, so callers get a completion on this path as well.
                if (i >= 5)
                {
                    findLocoControllersProgress?.Invoke(0, $"Could not connect to {operatingNetwork.SSID}. Please connect manually using your computer or tablet's Settings and repeat scan.");
                    findControllersComplete?.Invoke(new List<OnlineCapabilityVM>(), new List<OnlineLayoutCapabilityVM>(), new List<OnlineSoundCapabilityVM>());
                }
            }
        }

        /// <summary>
        /// Hands the address scan to ControllerService and wraps each capability found as
        /// Available. Progress messages pass straight through, and a final summary is reported at
        /// progress 1.
        /// </summary>
        public void FindLocoControllersOnOperatingNetwork(string subnet, int startIp, int endIp, FindLocoControllersCompleteDelegate findControllersComplete, FindLocoControllersProgressDelegate findLocoControllersProgress = null)
        {
            _controllerService.FindControllers(subnet, startIp, endIp, (locoList, layoutList, soundList) =>
            {
                List<OnlineCapabilityVM> locoControllers = locoList.Select(c => new OnlineCapabilityVM(c) { Availability = Contract.Enums.ControllerAvailability.Available }).ToList();
                List<OnlineLayoutCapabilityVM> layoutControllers =
                    layoutList.Select(c => new OnlineLayoutCapabilityVM(c) { Availability = Contract.Enums.ControllerAvailability.Available }).ToList();
                List<OnlineSoundCapabilityVM> soundControllers = soundList.Select(c => new OnlineSoundCapabilityVM(c) { Availability = Contract.Enums.ControllerAvailability.Available }).ToList();
                findLocoControllersProgress?.Invoke(1, $"Scan complete. {locoControllers.Count()} Locomotives Found");

                findControllersComplete(locoControllers, layoutControllers, soundControllers);
            }, (progress, message) =>
            {
                findLocoControllersProgress?.Invoke(progress, message);
            });
        }

        /// <summary>
        /// Runs the scan on a long-running task. The task lists visible networks, keeps those whose
        /// SSID contains either marker, then joins each one in turn and reads its capability. The
        /// task is stored in heartbeatTask, the same field StartHeartbeat writes.
        /// </summary>
        public void FindLocoControllersOnWifiNetwork(string subnet, int startIp, int endIp, FindLocoControllersCompleteDelegate findControllersComplete, FindLocoControllersProgressDelegate findLocoControllersProgress = null)
        {
            findControllersCancellationToken = new CancellationTokenSource();

            Action<IEnumerable<NetworkInfo>> scanNetworks = (networks) =>
            {
                // Matching uses Contains, so either marker may appear anywhere in the SSID; the
                // layout and sound lists stay empty on this route.
                NetworkInfo[] controllerNetworks = networks.Where(n => n.Ssid.Contains("ESP_") || n.Ssid.Contains("wftrx_")).ToArray();
                List<OnlineCapabilityVM> locoControllers = new List<OnlineCapabilityVM>();
                List<OnlineLayoutCapabilityVM> layoutControllers = new List<OnlineLayoutCapabilityVM>();
                List<OnlineSoundCapabilityVM> soundControllers = new List<OnlineSoundCapabilityVM>();
                var netCount = controllerNetworks.Length;

                // Cancellation is checked only before each network, so a network already being
                // joined is finished first.
                for (var i = 0; i < netCount && !findControllersCancellationToken.IsCancellationRequested; ++i)
                {
                    var success = false;
                    // Each network gets up to three attempts. Only the fail callback decrements
                    // retries, and Disconnect runs after every attempt, whether it succeeded or
                    // not.
                    var retries = 3;
                    do
                    {
                        findLocoControllersProgress?.Invoke((double)i / netCount, $"Connecting to {controllerNetworks[i].Ssid}");
                        // ConnectAndCheck is waited on synchronously, so its callbacks run before
                        // the next iteration and the captured i still names the current network.
                        ConnectAndCheck(controllerNetworks[i].Ssid, capability =>
                        {
                            // A capability of 21 is taken as one driving channel. Any other value
                            // is parsed as a JSON array of channel capabilities, keeping entries
                            // whose own Capability is 21. Each kept entry combines its channel,
                            // DCC address and display name (falling back to the parent's) with the
                            // parent's product, addresses and SSID.
                            if (capability.Capability == "21")
                            {
                                capability.APSSID = controllerNetworks[i].Ssid;
                                locoControllers.Add(new OnlineCapabilityVM(capability) { Availability = Contract.Enums.ControllerAvailability.Available });
                            }
                            else
                            {
                                foreach (var c in JsonConvert.DeserializeObject<CapabilityVM[]>(capability.Capability).Where(cjm => cjm.Capability == "21").Select(cjm => new CapabilityVM() { DisplayName = cjm?.DisplayName ?? capability.DisplayName, Capability = cjm.Capability, Product = capability.Product, IPAddress = capability.IPAddress, MacAddress = capability.MacAddress, SSid = capability.SSid, Channel = cjm.Channel, DccAddr = cjm.DccAddr, APSSID = controllerNetworks[i].Ssid, }).ToArray())
                                {
                                    locoControllers.Add(new OnlineCapabilityVM(c) { Availability = Contract.Enums.ControllerAvailability.Available });
                                }
                            }
                            success = true;
                        }, () => { --retries; }, (prgress) =>
                        {
                            findLocoControllersProgress?.Invoke((double)i / netCount, prgress);
                        }).Wait();
                        WifiService2.Disconnect();

                    } while (!success && retries > 0);
                    findLocoControllersProgress?.Invoke((double)i / netCount, null);

                }
                findLocoControllersProgress?.Invoke(1, "Scan Complete.");
                findLocoControllersProgress?.Invoke(1, $"{locoControllers.Count()} locomotives or other driving channels discovered.");

                findControllersComplete?.Invoke(locoControllers, layoutControllers, soundControllers);
            };

            heartbeatTask =
                Task.Factory.StartNew(() =>
                {
                    WifiService2?.GetNetworkSSIDs(scanNetworks);
                },
                findControllersCancellationToken.Token,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default);
        }

        /// <summary>
        /// If the connect call itself returns false, fail is called at once. Otherwise the method
        /// polls up to 11 times. It waits 1 second while the SSID or address is not yet ready, and
        /// 2 seconds after each capability request.
        /// </summary>
        public Task ConnectAndCheck(
            string ssid, Action<CapabilityVM> success, Action fail, Action<string> progress, string password = null)
        {
            // Runs on the thread pool, and the callers here call Wait() on it, which blocks them
            // for the whole exchange. A failed capability request still calls the callback with
            // null and sets the handle, so the loop retries rather than hanging.
            return Task.Run(() =>
            {
                if (WifiService2.Connect(ssid, password))
                {
                    AutoResetEvent handle = new AutoResetEvent(false);
                    CapabilityVM capability = null;
                    int retries = 0;
                    do
                    {
                        var currSsid = WifiService2.ConnectedSsid();
                        string ipAddress = WifiService2.ConnectedIpSubnet(1);
                        // Both the expected SSID and an address must be present before the
                        // capability request, which goes to the address ConnectedIpSubnet(1)
                        // returns.
                        if (currSsid == ssid && ipAddress != null)
                        {
                            GetCapability((capabilityVM) =>
                            {
                                capability = capabilityVM;
                                handle.Set();
                            }, ipAddress);
                            handle.WaitOne();
                            Thread.Sleep(2000);
                        }
                        else
                        {
                            progress?.Invoke("Waiting for connection ...");
                            Thread.Sleep(1000);
                        }
                        if (capability == null) progress?.Invoke("Waiting for details ...");
                    } while (retries++ < 10 && capability == null);
                    if (capability != null)
                    {
                        progress?.Invoke("Successfully obtained details.");
                        success?.Invoke(capability);
                    }
                    else
                    {
                        progress?.Invoke($"Failed to obtain controller details from {ssid}");
                        fail?.Invoke();
                    }
                }
                else
                {
                    fail?.Invoke();
                }
            });
        }

        public delegate void FindLocoControllersCompleteDelegate(List<OnlineCapabilityVM> locoControllers, List<OnlineLayoutCapabilityVM> layoutControllers, List<OnlineSoundCapabilityVM> soundControllers);
        public delegate void FindLocoControllersProgressDelegate(double percentComplete, string progressMessage = null);

        public delegate void PingLocoControllerCompleteDelegate(CapabilityVM capability);

        /// <summary>
        /// Blocks while trying up to five times, 5 s apart, to join the operating network; once
        /// joined, it queues a capability request and returns without waiting. The delegate gets
        /// the capability, null on request failure, or null after five failed joins.
        /// </summary>
        public void PingLocoController(ControllerNetVM operatingNetwork, string ipAddress, int channel, PingLocoControllerCompleteDelegate pingLocoControllerCompleteDelegate)
        {
            string ip = ipAddress;
            string connectedSSID = string.Empty;
            int i = 0;
            do
            {
                connectedSSID = WifiService2.ConnectedSsid();
                if (connectedSSID == operatingNetwork.SSID)
                {
                    GetCapability(capability =>
                    {
                        if (ip == null) ip = WifiService2.ConnectedIpSubnet(1);
                        pingLocoControllerCompleteDelegate.Invoke(capability);
                    }, ip, channel);
                }
                else
                {
                    WifiService2.Connect(operatingNetwork.SSID, operatingNetwork.Password);
                    ++i;
                    Thread.Sleep(5000);
                }

            } while (connectedSSID != operatingNetwork.SSID && i < 5);

            if (i >= 5)
            {
                pingLocoControllerCompleteDelegate.Invoke(null);
            }
        }

        /// <summary>
        /// Blocks until the Wi-Fi service delivers its list. The result is a deferred Where query
        /// over that list, filtered on the two SSID markers, and it is evaluated each time the
        /// caller enumerates it.
        /// </summary>
        public IEnumerable<NetworkInfo> GetAvailableNetworks()
        {
            IEnumerable<NetworkInfo> networksResult = null;
            var networksDone = new AutoResetEvent(false);

            WifiService2.GetNetworkSSIDs((networks) =>
            {
                networksResult = networks.Where(ni => ni.Ssid.Contains("ESP_") || ni.Ssid.Contains("wftrx_"));
                networksDone.Set();
            });
            networksDone.WaitOne();

            return networksResult;
        }

        /// <summary>
        /// Asks the controller to step its demand down. The local targets and _filteredDemand do
        /// not change, so a running heartbeat loop keeps sending its own demand on the next tick.
        /// </summary>
        internal void Slower(int increment)
        {
            var data = new
            {
                data = new
                {
                    channel = 0,
                    decrement = increment
                }
            };
            PostData(0, "slower", data);
        }

        /// <summary>
        /// Counterpart of Slower with an increment field, posted with channel 0 to each address.
        /// </summary>
        internal void Faster(int increment)
        {
            var data = new
            {
                data = new
                {
                    channel = 0,
                    increment = increment
                }
            };
            PostData(0, "faster", data);
        }

        /// <summary>
        /// Zeroes all demand state, then posts target 0 at once rather than waiting for the next
        /// heartbeat tick.
        /// </summary>
        internal void Stop()
        {
            StopWithoutUpdate();
            UpdateTarget();
        }

        /// <summary>
        /// With start and target both 0, FilterDemand finds no direction and adds nothing, so
        /// demand stays 0 until the next SetTarget.
        /// </summary>
        internal void StopWithoutUpdate()
        {
            _filteredDemand = _translatedDemand = _translatedDemandStart = 0;
        }

        /// <summary>
        /// Starts a new ramp from the demand currently being sent. MainLine, filtered 100,
        /// SetTarget(250): start 100, target 360, and the heartbeat climbs from 100 toward 360.
        /// With immediate set, all three values jump to 360 and the post carries it at once.
        /// </summary>
        internal void SetTarget(int target, bool immediate = false)
        {
            _translatedDemandStart = _filteredDemand;
            _translatedDemand = TranslateTarget(target);
            if (immediate) _filteredDemand = _translatedDemandStart = _translatedDemand;
            UpdateTarget();
        }

        /// <summary>
        /// Moves _filteredDemand one step toward _translatedDemand. The step is sized by the slope
        /// of the segment the demand is in, so the ramp rate changes along the curve. Direction
        /// comes from target versus start, not target versus current demand.
        /// </summary>
        private void FilterDemand()
        {
            var increment = TranslateTargetIncrement(_filteredDemand, DemandIncrement);
            // MainLine with DemandIncrement 10, ramping from 0 toward 360: while demand is at most
            // 50 each step is 10 x 50 / 100 = 5. Above 50 the segment rise is 207, so each step
            // becomes 20.
            _filteredDemand += (_translatedDemand > _translatedDemandStart ? increment : (_translatedDemand < _translatedDemandStart ? -increment : 0));

            // Overshoot in the ramp's direction is clamped to the target, so demand settles
            // exactly on it.
            if ((_translatedDemand > _translatedDemandStart && _filteredDemand > _translatedDemand) ||
                (_translatedDemand < _translatedDemandStart && _filteredDemand < _translatedDemand)) _filteredDemand = _translatedDemand;
        }

        /// <summary>
        /// Body of the long-running task that StartHeartbeat creates. Each pass waits about one
        /// second, advances the ramp, and posts the current state as an update heartbeat, with
        /// replies going to HeartbeatComplete and HeartbeatFail. A new post is queued every second
        /// whether or not the previous one has answered.
        /// </summary>
        private void HeartbeatUpdate()
        {
            // The loop keeps the token it started with, so a later start does not revive it.
            CancellationToken token = _hearbeatCancellationToken.Token;
            while (!token.IsCancellationRequested)
            {
                Task.Delay(1000).Wait();
                FilterDemand();

                // Single drivable: one post to its first address, carrying demand, dir and both
                // light values.
                if (_drivable is CapabilityVM)
                {
                    var data = new
                    {
                        data = new { channel = (_drivable as CapabilityVM).Channel, demand = _filteredDemand, dir = _forward, fLghts = _fLghts, rLghts = _rLghts }
                    };

                    CommTask heartbeatTask = new CommTask()
                    {
                        Action = CommAction.PostHeartbeat,
                        Channel = 0,
                        Path = "/config?command=lococab",
                        Name = "update",
                        Data = data,
                        IPAddress = _drivable.IPAddresses.First(),
                        CompleteDelegate = HeartbeatComplete,
                        FailDelegate = HeartbeatFail
                    };
                    _controllerService.QueueTask(heartbeatTask);
                }
                else if (_drivable is ConsistVM)
                {
                    // Consist: each member gets the shared demand plus the offset for the range
                    // the demand falls in, clamped to 0 to 1000.
                    IList<ConsistMemberLocoVM> consist = (_drivable as ConsistVM).Locos;
                    var c = consist.Count();
                    int[] eFD = new int[c];
                    int i = 0;

                    foreach (var locoCapability in consist)
                    {
                        var fd = _filteredDemand;
                        if (fd > 0)
                        {
                            // Above 900 uses Range5, above 800 Range4, above 400 Range3, above 100
                            // Range2, and anything else Range1. Demand 0 gets no offset, so a
                            // stopped consist stays at 0.
                            if (fd > DeltaLimThresh4)
                                fd += locoCapability.Range5DeltaSpeed;
                            else if (fd > DeltaLimThresh3)
                                fd += locoCapability.Range4DeltaSpeed;
                            else if (fd > DeltaLimThresh2)
                                fd += locoCapability.Range3DeltaSpeed;
                            else if (fd > DeltaLimThresh1)
                                fd += locoCapability.Range2DeltaSpeed;
                            else
                                fd += locoCapability.Range1DeltaSpeed;
                        }

                        if (fd < 0)
                            fd = 0;
                        else if (fd > 1000)
                            fd = 1000;

                        eFD[i++] = fd;
                    }
                    // A member pushed to 0 by a negative offset is lifted to the slowest non-zero
                    // member, so it does not get demand 0 while others move. Example: {0, 120, 90}
                    // becomes {90, 120, 90}; if all are 0, they stay 0.
                    var minEFD = 0;
                    for (var j = 0; j < c; ++j)
                        if (minEFD == 0 || (eFD[j] != 0 && eFD[j] < minEFD))
                            minEFD = eFD[j];
                    for (var j = 0; j < c; ++j)
                        if (eFD[j] == 0)
                            eFD[j] = minEFD;

                    i = 0;
                    foreach (var locoCapability in consist)
                    {
                        // The member's effective demand is stored on it. Its post uses the
                        // member's own channel and address, with direction inverted when Forward
                        // is false.
                        locoCapability.FilteredTarget = eFD[i];

                        var data = new
                        {
                            data = new { channel = locoCapability.Channel, demand = eFD[i++], dir = (locoCapability.Forward ? _forward : _forward == 1 ? 0 : 1), fLghts = _fLghts, rLghts = _rLghts }
                        };

                        // A member that stops answering is counted down by HeartbeatFail.
                        CommTask heartbeatTask = new CommTask() { Action = CommAction.PostHeartbeat, Channel = 0, Path = "/config?command=lococab", Name = "update", Data = data, IPAddress = locoCapability.IPAddress, CompleteDelegate = HeartbeatComplete, FailDelegate = HeartbeatFail };
                        _controllerService.QueueTask(heartbeatTask);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the current state as a target post at once, without advancing the ramp; SetTarget
        /// and Stop use it. Consist spreading here mirrors the heartbeat loop, so changing one copy
        /// without the other makes target posts and ticks send different demands; consist posts
        /// here carry channel 0.
        /// </summary>
        private void UpdateTarget()
        {
            if (_drivable is CapabilityVM)
            {
                CapabilityVM capability = _drivable as CapabilityVM;
                var data = new
                {
                    data = new { channel = capability.Channel, demand = _filteredDemand, dir = _forward, fLghts = _fLghts, rLghts = _rLghts }
                };

                PostData(capability.Channel, "target", data);
            }
            else if (_drivable is ConsistVM)
            {
                IList<ConsistMemberLocoVM> consist = (_drivable as ConsistVM).Locos;
                var c = consist.Count();
                int[] eFD = new int[c];
                int i = 0;

                foreach (var locoCapability in consist)
                {
                    var fd = _filteredDemand;
                    if (fd > 0)
                    {
                        if (fd > DeltaLimThresh4)
                            fd += locoCapability.Range5DeltaSpeed;
                        else if (fd > DeltaLimThresh3)
                            fd += locoCapability.Range4DeltaSpeed;
                        else if (fd > DeltaLimThresh2)
                            fd += locoCapability.Range3DeltaSpeed;
                        else if (fd > DeltaLimThresh1)
                            fd += locoCapability.Range2DeltaSpeed;
                        else
                            fd += locoCapability.Range1DeltaSpeed;
                    }

                    if (fd < 0)
                        fd = 0;
                    else if (fd > 1000)
                        fd = 1000;

                    eFD[i++] = fd;
                }
                var minEFD = 0;
                for (var j = 0; j < c; ++j)
                    if (minEFD == 0 || (eFD[j] != 0 && eFD[j] < minEFD))
                        minEFD = eFD[j];
                for (var j = 0; j < c; ++j)
                    if (eFD[j] == 0)
                        eFD[j] = minEFD;

                i = 0;
                foreach (var locoCapability in consist)
                {
                    locoCapability.FilteredTarget = eFD[i];

                    var data = new
                    {
                        data = new { channel = 0, demand = eFD[i++], dir = (locoCapability.Forward ? _forward : _forward == 1 ? 0 : 1), fLghts = _fLghts, rLghts = _rLghts }
                    };

                    PostData(0, "target", data, locoCapability.IPAddress);
                }
            }
        }

        /// <summary>
        /// Starts or stops the loop according to _heartBeat and returns the new state; stopping
        /// from here passes disconnect = true.
        /// </summary>
        public bool ToggleHeartbeat(ControllerNetVM operatingNetwork)
        {
            if (!_heartBeat)
                StartHeartbeat(operatingNetwork);
            else
                StopHeartbeat(operatingNetwork, true);

            return _heartBeat;
        }

        /// <summary>
        /// Records the operating network for later rejoins in HeartbeatFail. When connectWifi is
        /// set and the drivable is a capability not on its access-point SSID, that SSID is joined
        /// first. This join runs even if the loop is already running, and a second start does not
        /// create a second loop.
        /// </summary>
        public void StartHeartbeat(ControllerNetVM operatingNetwork, bool connectWifi = false)
        {
            OperatingNetwork = operatingNetwork;

            CapabilityVM capability = _drivable as CapabilityVM;
            var currSSID = WifiService2.ConnectedSsid();
            if (connectWifi && capability != null && currSSID != capability.APSSID)
                WifiService2.Connect(capability.APSSID, operatingNetwork?.Password);

            if (!_heartBeat)
            {
                _hearbeatCancellationToken = new CancellationTokenSource();
                // LongRunning gives the loop, which blocks once a second, its own thread rather
                // than a pool thread.
                heartbeatTask =
                    Task.Factory.StartNew(HeartbeatUpdate,
                    _hearbeatCancellationToken.Token,
                    TaskCreationOptions.LongRunning,
                    TaskScheduler.Default);
                _heartBeat = true;
            }
        }

        /// <summary>
        /// Cancels the loop, which sees the request after its current one-second wait, and clears
        /// the connection flags at once; a reply to a post already queued still reaches
        /// HeartbeatComplete afterwards.
        /// </summary>
        public void StopHeartbeat(ControllerNetVM operatingNetwork, bool disconnect)
        {
            if (_hearbeatCancellationToken != null) _hearbeatCancellationToken.Cancel();
            _locoConnected = _locoLastConnected = _heartBeat = false;
        }
        HeartBeatDelegate _heartBeatDelegate;
        CommTask _heartbeatTask;

        /// <summary>
        /// Handles a heartbeat reply: it records any service-mode acknowledgement and CV read
        /// result, refreshes the fail counter of the drivable or of the consist member that
        /// answered, converts the reported demand back to the raw scale, and forwards the reply to
        /// the delegate.
        /// </summary>
        private void HeartbeatComplete(object data, string iPAddress)
        {
            var heartBeatData = data as HeartbeatVM;
            // A reply whose rsSvm is not 1, or a null reply, clears the flag, so it reflects only
            // the most recent reply.
            serviceModeResponse = (heartBeatData?.rsSvm ?? 0) == 1;

            // dnDcCmd 1 marks a finished CV read, and the value defaults to 0 when absent; only
            // ReadDccDirCvVal clears the flag again.
            if (heartBeatData?.dnDcCmd == 1)
            {
                cvRdDone = true;
                cvRdVal = heartBeatData?.dccvVal ?? 0;
            }

            if (_drivable is ConsistVM)
            {
                ConsistVM locoConsist = (_drivable as ConsistVM);
                foreach (var l in locoConsist.Locos)
                {
                    // Members are matched on the reply's ipAddress, so members sharing one address
                    // are refreshed together.
                    if (heartBeatData.ipAddress == l.IPAddress)
                    {
                        l.HeartbeatFailCount = HeartbeatFailThreshold;
                        l.ScaleSpeed = heartBeatData.scaleSpeed;
                        l.FilteredTargetReturned = UntranslateTarget(heartBeatData.demandSpeed);
                    }
                }
                // A consist counts as connected only when every member has a non-zero fail
                // counter.
                if (locoConsist.Locos.All(l => l.HeartbeatFailCount > 0))
                    _locoConnected = true;
            }
            else
            {
                _heartbeatFailCount = HeartbeatFailThreshold;
                _locoConnected = true;
            }

            if (heartBeatData != null)
            {
                // The same untranslated value is written both to the reply, for the delegate, and
                // to FilteredTarget.
                heartBeatData.filteredTarget = _filteredTarget = UntranslateTarget(heartBeatData.demandSpeed);

                if (_heartBeatDelegate != null) _heartBeatDelegate.Invoke(heartBeatData);
            }
        }

        /// <summary>
        /// Counts down a failure budget. For a consist, the failed task's address picks the member.
        /// On every failure the delegate gets null once for each member whose counter is at 0, and
        /// the consist is marked disconnected.
        /// </summary>
        private void HeartbeatFail(object data)
        {
            var commTask = data as CommTask;
            if (_drivable is ConsistVM && commTask != null)
            {
                ConsistVM locoConsist = (_drivable as ConsistVM);
                foreach (var l in locoConsist.Locos)
                {
                    if (commTask.IPAddress == l.IPAddress && l.HeartbeatFailCount > 0)
                        l.HeartbeatFailCount--;
                    if (l.HeartbeatFailCount == 0)
                    {
                        _locoLastConnected = _locoConnected = false;
                        if (_heartBeatDelegate != null) _heartBeatDelegate.Invoke(null);
                    }
                }
            }
            else
            {
                if (_heartbeatFailCount > 0)
                    _heartbeatFailCount--;
                // At 0 the drivable is marked disconnected, and if the phone is off the
                // capability's access-point SSID, it is rejoined with the operating network's
                // password. This repeats on every later failure, because the counter stays at 0.
                if (_heartbeatFailCount == 0)
                {
                    _locoLastConnected = _locoConnected = false;
                    if (_heartBeatDelegate != null) _heartBeatDelegate.Invoke(null);

                    var currSSID = WifiService2.ConnectedSsid();
                    CapabilityVM capability = _drivable as CapabilityVM;
                    if (capability != null && currSSID != capability.APSSID)
                        WifiService2.Connect(capability.APSSID, OperatingNetwork?.Password);
                }
            }
        }

        /// <summary>
        /// Each setter from here sends one named controller setting through PostSettings, so each
        /// needs a CapabilityVM drivable and queues one task per address. The key string becomes
        /// the JSON property name in the settings object.
        /// </summary>
        internal void SetLowProp(int lowProp)
        {
            PostSettings(0, "loPropTerm", lowProp);
        }

        internal void SetLowPropThresh(int loThrsh)
        {
            PostSettings(0, "loThrsh", loThrsh);
        }

        internal void SetMidProp(int midProp)
        {
            PostSettings(0, "mdPropTerm", midProp);
        }

        internal void SetMidPropThresh(int mdThrsh)
        {
            PostSettings(0, "mdThrsh", mdThrsh);
        }

        internal void SetHighProp(int propTerm)
        {
            PostSettings(0, "propTerm", propTerm);
        }

        internal void SetDerivTerm(int diffTerm)
        {
            PostSettings(0, "diffTerm", diffTerm);
        }

        internal void SetMass(int mass)
        {
            PostSettings(0, "mass", mass);
        }

        internal void SetCurrentLim(int currentLimit)
        {
            PostSettings(0, "currentLimit", currentLimit);
        }

        internal void SetOverCurrentTime(int overCurrTime)
        {
            PostSettings(0, "overCurrTime", overCurrTime);
        }

        internal void SetIdleStop(int idleStop)
        {
            PostSettings(0, "idleStop", idleStop);
        }

        internal void SetIntegTerm(int intTerm)
        {
            PostSettings(0, "intTerm", intTerm);
        }

        internal void SetMinSpeed(int mnSpd)
        {
            PostSettings(0, "mnSpd", mnSpd);
        }

        internal void SetReversed(int dirRvsd)
        {
            PostSettings(0, "dirRvsd", dirRvsd);
        }

        internal void SetScale(int lcScale)
        {
            PostSettings(0, "lcScale", lcScale);
        }

        internal void SetDccAddr(uint dcAddr)
        {
            PostSettings(0, "dcAddr", dcAddr);
        }

        internal void SetDccEnChan(int dccEnChan)
        {
            PostSettings(0, "dcEnabChan", dccEnChan);
        }

        internal void SetWiFiChan(int wiChan)
        {
            PostSettings(0, "wiChan", wiChan);
        }

        internal void SetNetNum(int netNum)
        {
            PostSettings(0, "netNum", netNum);
        }

        internal void SetOtherCabAddr1(int cb1Addr)
        {
            PostSettings(0, "cb1Addr", cb1Addr);
        }

        internal void SetOtherCabAddr2(int cb2Addr)
        {
            PostSettings(0, "cb2Addr", cb2Addr);
        }

        /// <summary>
        /// String values take the same path and are serialized as JSON strings.
        /// </summary>
        internal void SetModuleName(string mdName)
        {
            PostSettings(0, "mdName", mdName);
        }

        internal void SetLghtsReversed(int lghtRvsd)
        {
            PostSettings(0, "lghtRvsd", lghtRvsd);
        }

        internal void ScanAddressFirst(int fscanIp)
        {
            PostSettings(0, "fscanIp", fscanIp);
        }

        internal void ScanAddressLast(int lscanIp)
        {
            PostSettings(0, "lscanIp", lscanIp);
        }

        internal void SetLocoName(string name)
        {
            PostSettings(0, "name", name);
        }

        internal void SetSerialNumber(int serialNumber)
        {
            PostSettings(0, "serialNumber", serialNumber);
        }

        /// <summary>
        /// Writes the drivable's channel into the settings, then posts the whole object to the
        /// settings path; unlike PostSettings, the product string is not consulted.
        /// </summary>
        internal void SetAllTunings(ManualTuningsVM tuningsVM)
        {
            if (Drivable != null)
            {
                CapabilityVM capabilityVMTemp = Drivable as CapabilityVM;
                tuningsVM.settings.channel = capabilityVMTemp.Channel;

                PostDataToPath(0, "settings", tuningsVM, "/config?command=settings");
            }
        }

        internal void MakePermanent()
        {
            PostSettings(0, "saveFlash", 1);
        }

        internal void RestoreFactorySettings()
        {
            PostSettings(0, "restFact", 1);
        }

        /// <summary>
        /// Inserts or replaces an entry in the static dictionary; an address never written reads
        /// back as 0 in GetDccLatchedValue, so every function starts off.
        /// </summary>
        private void SetDccLatchedValue(int dccAddrs, uint value)
        {
            if (DCCFuncValues.ContainsKey(dccAddrs))
                DCCFuncValues[dccAddrs] = value;
            else
                DCCFuncValues.Add(dccAddrs, value);
        }

        private uint GetDccLatchedValue(int dccAddrs)
        {
            if (DCCFuncValues.ContainsKey(dccAddrs))
                return DCCFuncValues[dccAddrs];
                
            return 0;
        }
        
        /// <summary>
        /// Function commands for a consist act on its lead loco. With no drivable this is null, and
        /// the latched-value properties read 0 and ignore writes.
        /// </summary>
        private CapabilityVM CurrentFunctionCapability
        {
            get
            {
                if (_drivable is CapabilityVM)
                    return _drivable as CapabilityVM;
                else if (_drivable is ConsistVM)
                    return (_drivable as ConsistVM).LeadLoco;
                else
                    return null;
            }
        }
        
        private enum DccPhase { Func0_4, Func5_8, Func9_12 }
        /// <summary>
        /// Per-group masks built by the DccConfiguration setter: latchedMask bits mark functions
        /// that latch, and displayLatched bits mark functions whose stored state is reported back
        /// as locked. Bit order inside each group follows the LatchedValue layout.
        /// </summary>
        byte latchedMask0_4, latchedMask5_8, latchedMask9_12, latchedMask13_20, latchedMask21_28;
        byte displayLatched0_4, displayLatched5_8, displayLatched9_12, displayLatched13_20, displayLatched21_28;
        DccPhase _dccPhase;
        /// <summary>
        /// Layout of an address's latched word: bits 0-4 hold F0-F4 (F1-F4 in bits 0-3, F0 in bit
        /// 4), bits 5-8 hold F5-F8, 9-12 hold F9-F12, 13-20 hold F13-F20 and 21-28 hold F21-F28.
        /// Each property reads or replaces only its own slice, and only DCC capabilities have
        /// storage.
        /// </summary>
        private byte LatchedValue0_4
        {
            get
            {
                var dccCapability = CurrentFunctionCapability;
                if (dccCapability != null && dccCapability.IsDCC)
                    return (byte)(GetDccLatchedValue(dccCapability.DccAddr) & 0b11111);
                return 0;
            }
            set
            {
                var dccCapability = CurrentFunctionCapability;
                if (dccCapability != null && dccCapability.IsDCC)
                {
                    var curr = GetDccLatchedValue(dccCapability.DccAddr);
                    curr &= ~(uint)(0b11111);
                    curr |= (uint)(value & 0b11111);
                    SetDccLatchedValue(dccCapability.DccAddr, curr);
                }
            }
        }
        
        /// <summary>
        /// The setter keeps only the low four bits, so a whole command byte can be passed in.
        /// Example: 0xB5 (1011 0101) stores 0101 into bits 5-8, which are F5 and F7.
        /// </summary>
        private byte LatchedValue5_8
        {
            get
            {
                var dccCapability = CurrentFunctionCapability;
                if (dccCapability != null && dccCapability.IsDCC)
                    return (byte)((GetDccLatchedValue(dccCapability.DccAddr) & 0b111100000) >> 5);
                return 0;
            }
            set
            {
                var dccCapability = CurrentFunctionCapability;
                if (dccCapability != null && dccCapability.IsDCC)
                {
                    var curr = GetDccLatchedValue(dccCapability.DccAddr);
                    curr &= ~(uint)(0b111100000);
                    curr |= (uint)((value << 5) & 0b111100000);
                    SetDccLatchedValue(dccCapability.DccAddr, curr);
                }
            }
        }
        
        private byte LatchedValue9_12
        {
            get
            {
                var dccCapability = CurrentFunctionCapability;
                if (dccCapability != null && dccCapability.IsDCC)
                    return (byte)((GetDccLatchedValue(dccCapability.DccAddr) & 0b1111000000000) >> 9);
                return 0;
            }
            set
            {
                var dccCapability = CurrentFunctionCapability;
                if (dccCapability != null && dccCapability.IsDCC)
                {
                    var curr = GetDccLatchedValue(dccCapability.DccAddr);
                    curr &= ~(uint)(0b1111000000000);
                    curr |= (uint)((value << 9) & 0b1111000000000);
                    SetDccLatchedValue(dccCapability.DccAddr, curr);
                }
            }
        }
        
        /// <summary>
        /// An eight-bit group with no command prefix; the value shifted left by 13 fills bits
        /// 13-20.
        /// </summary>
        private byte LatchedValue13_20
        {
            get
            {
                var dccCapability = CurrentFunctionCapability;
                if (dccCapability != null && dccCapability.IsDCC)
                    return (byte)((GetDccLatchedValue(dccCapability.DccAddr) & 0b111111110000000000000) >> 13);
                return 0;
            }
            set
            {
                var dccCapability = CurrentFunctionCapability;
                if (dccCapability != null && dccCapability.IsDCC)
                {
                    var curr = GetDccLatchedValue(dccCapability.DccAddr);
                    curr &= ~(uint)(0b111111110000000000000);
                    curr |= (uint)((value << 13) & 0b111111110000000000000);
                    SetDccLatchedValue(dccCapability.DccAddr, curr);
                }
            }
        }
        
        private byte LatchedValue21_28
        {
            get
            {
                var dccCapability = CurrentFunctionCapability;
                if (dccCapability != null && dccCapability.IsDCC)
                    return (byte)((GetDccLatchedValue(dccCapability.DccAddr) & 0b11111111000000000000000000000) >> 21);
                return 0;
            }
            set
            {
                var dccCapability = CurrentFunctionCapability;
                if (dccCapability != null && dccCapability.IsDCC)
                {
                    var curr = GetDccLatchedValue(dccCapability.DccAddr);
                    curr &= ~(uint)(0b11111111000000000000000000000);
                    curr |= (uint)((value << 21) & 0b11111111000000000000000000000);
                    SetDccLatchedValue(dccCapability.DccAddr, curr);
                }
            }
        }

        private DccConfigM _dccConfiguration;
        /// <summary>
        /// Setting a configuration clears all ten masks and rebuilds them from its Functions list.
        /// A function absent from the list counts as neither latching nor display-latched.
        /// </summary>
        public DccConfigM DccConfiguration
        {
            get => _dccConfiguration;
            set
            {
                _dccConfiguration = value;

                latchedMask0_4 = latchedMask5_8 = latchedMask9_12 = latchedMask13_20 = latchedMask21_28 = 0;
                displayLatched0_4 = displayLatched5_8 = displayLatched9_12 = displayLatched13_20 = displayLatched21_28 = 0;

                if (_dccConfiguration.DccConfigGuid != Guid.Empty)
                {
                    var f = _dccConfiguration.Functions.FirstOrDefault(fn => fn.DccFunction == 0);
                    // F0 goes to bit 4 of the first group, matching the F0 bit of LatchedValue0_4,
                    // and F1-F4 then fill bits 0-3 as the mask shifts. Example: latching F0 and F3
                    // gives 0b10100.
                    latchedMask0_4 |= (byte)((f?.Latching ?? false) == true ? 0b10000 : 0);
                    displayLatched0_4 |= (byte)((f?.DisplayLatched ?? false) == true ? 0b10000 : 0);
                    byte mask = 1;
                    for (int i = 1; i <= 4; ++i)
                    {
                        f = _dccConfiguration.Functions.FirstOrDefault(fn => fn.DccFunction == i);
                        latchedMask0_4 |= (byte)((f?.Latching ?? false) == true ? mask : 0);
                        displayLatched0_4 |= (byte)((f?.DisplayLatched ?? false) == true ? mask : 0);
                        mask <<= 1;
                    }

                    mask = 1;
                    for (int i = 5; i <= 8; ++i)
                    {
                        f = _dccConfiguration.Functions.FirstOrDefault(fn => fn.DccFunction == i);
                        latchedMask5_8 |= (byte)((f?.Latching ?? false) == true ? mask : 0);
                        displayLatched5_8 |= (byte)((f?.DisplayLatched ?? false) == true ? mask : 0);
                        mask <<= 1;
                    }

                    mask = 1;
                    for (int i = 9; i <= 12; ++i)
                    {
                        f = _dccConfiguration.Functions.FirstOrDefault(fn => fn.DccFunction == i);
                        latchedMask9_12 |= (byte)((f?.Latching ?? false) == true ? mask : 0);
                        displayLatched9_12 |= (byte)((f?.DisplayLatched ?? false) == true ? mask : 0);
                        mask <<= 1;
                    }

                    mask = 1;
                    // Eight-function groups: F13 lands in bit 0 and F20 in bit 7.
                    for (int i = 13; i <= 20; ++i)
                    {
                        f = _dccConfiguration.Functions.FirstOrDefault(fn => fn.DccFunction == i);
                        latchedMask13_20 |= (byte)((f?.Latching ?? false) == true ? mask : 0);
                        displayLatched13_20 |= (byte)((f?.DisplayLatched ?? false) == true ? mask : 0);
                        mask <<= 1;
                    }

                    mask = 1;
                    for (int i = 21; i <= 28; ++i)
                    {
                        f = _dccConfiguration.Functions.FirstOrDefault(fn => fn.DccFunction == i);
                        latchedMask21_28 |= (byte)((f?.Latching ?? false) == true ? mask : 0);
                        displayLatched21_28 |= (byte)((f?.DisplayLatched ?? false) == true ? mask : 0);
                        mask <<= 1;
                    }
                }
            }
        }

        /// <summary>
        /// Clears every stored function bit for a single capability's DCC address; it does nothing
        /// for a consist.
        /// </summary>
        internal void ClearAllDccFuncs()
        {
            if (_drivable is CapabilityVM)
            {
                SetDccLatchedValue((_drivable as CapabilityVM).DccAddr, 0);
            }
        }

        /// <summary>
        /// Fetches the controller's settings and, when its stored dfncGuid differs from the
        /// drivable's DccConfigUUid, pushes every function of DccConfiguration followed by the new
        /// GUID. If the tunings request fails, nothing is pushed, since GetTunings has no failure
        /// callback.
        /// </summary>
        internal void UpdateDccConfig()
        {
            if (_drivable is CapabilityVM)
            {
                CapabilityVM capabiltity = _drivable as CapabilityVM;
                GetTunings((data) =>
                {
                    if (data.settings.dfncGuid != _drivable.DccConfigUUid)
                    {
                        foreach (var f in DccConfiguration.Functions)
                        {
                            // Each function is packed as two-digit number, T or F for latching, T
                            // or F for display-latched, then the name. Example: function 5,
                            // latching, not display-latched, named Bell gives 05TFBell.
                            string dccFuncSettings = $"{f.DccFunction:d2}{(f.Latching ? "T" : "F")}{(f.DisplayLatched ? "T" : "F")}{f.DisplayName}";
                            PostSettings(capabiltity.Channel, "dfSetting", dccFuncSettings, "dfSetting" +f.DccFunction);
                        }

                        // Queued after all of the function settings.
                        PostSettings(capabiltity.Channel, "dfncGuid", capabiltity.DccConfigUUid);
                    }
                });
            }
        }

        /// <summary>
        /// Resends the latched state of F0-F12 as three group bytes, where only functions that both
        /// latch and are on are set. Example: latchedMask0_4 0b10001 with stored bits 0b10011 gives
        /// 0x80 | 0x11 = 0x91, sent as the text 91. F13-F28 are not resent here.
        /// </summary>
        internal void SendAllDccFuncs()
        {
            if (_drivable is CapabilityVM)
            {
                CapabilityVM capability = _drivable as CapabilityVM;
                byte cmd = 0;

                // 0x80, 0xB0 and 0xA0 are the DCC function-group instruction prefixes for F0-F4,
                // F5-F8 and F9-F12.
                cmd = (byte)((0b10000000 | (latchedMask0_4 & LatchedValue0_4)) & 0xFF);
                string values = cmd.ToString("X2");
                var data = new
                {
                    data = new
                    {
                        channel = capability.Channel,
                        values = values
                    }
                };
                PostDataToPath(0, "dccFnGp1", data, "/config?command=lococab");

                cmd = (byte)((0b10110000 | (latchedMask5_8 & LatchedValue5_8)) & 0xFF);
                values = cmd.ToString("X2");
                data = new
                {
                    data = new
                    {
                        channel = capability.Channel,
                        values = values
                    }
                };
                PostDataToPath(0, "dccFnGp2", data, "/config?command=lococab");

                cmd = (byte)((0b10100000 | (latchedMask9_12 & LatchedValue9_12)) & 0xFF);
                values = cmd.ToString("X2");
                data = new
                {
                    data = new
                    {
                        channel = capability.Channel,
                        values = values
                    }
                };
                PostDataToPath(0, "dccFnGp3", data, "/config?command=lococab");
            }
        }

        /// <summary>
        /// Builds the DCC instruction for one button event and sends it unless a latching function
        /// is being released; returns true when the function's stored bit is on and it is
        /// display-latched. Example, F1 latching and off: a press gives 0x81, which is stored and
        /// sent; the release gives 0x80 ^ 0x01 = 0x81, not sent; the next press gives 0x81 ^ 0x01 =
        /// 0x80 and is sent, so each press toggles the function.
        /// </summary>
        internal bool SendDccFunc(int dccFunc, bool dccFuncVal, CapabilityVM capability = null)
        {
            bool locked = false;
            bool latched = false;

            // For a consist drivable, capability must be passed in; otherwise it stays null and
            // the call returns false without sending.
            if ((capability == null) && (_drivable is CapabilityVM))
                capability = _drivable as CapabilityVM;

            if (capability != null)
            {
                string values = null;
                byte cmd = 0;
                byte mask = 0;
                // Functions outside 0 to 28 leave values null, are never sent, and return false.
                if ((0 <= dccFunc) && (dccFunc <= 4))
                {
                    cmd |= 0b10000000;
                    if (dccFunc == 0)
                    {
                        mask = 0b10000;
                        cmd |= (byte)(dccFuncVal ? 0b10000 : 0);
                    }
                    else
                    {
                        mask = (byte)(1 << (dccFunc - 1));
                        cmd |= (byte)((dccFuncVal ? 0b1 : 0b0) << (dccFunc - 1));
                    }
                    // The XOR with latched bits that are on carries other latched functions into
                    // the same byte. Example: with F2 latched on and non-latching F1 pressed, 0x81
                    // ^ 0x02 = 0x83.
                    cmd = (byte)((cmd ^ (latchedMask0_4 & LatchedValue0_4)) & 0xFF);

                    // The whole command byte is stored, and the property keeps only this group's
                    // bits.
                    LatchedValue0_4 = cmd;
                    locked = ((LatchedValue0_4 & displayLatched0_4 & mask) > 0);
                    latched = ((latchedMask0_4 & mask) > 0);
                    values = cmd.ToString("X2");
                }
                else if ((5 <= dccFunc) && (dccFunc <= 8))
                {
                    mask = (byte)(1 << (dccFunc - 5));
                    cmd |= 0b10110000;
                    cmd |= (byte)((dccFuncVal ? 0b1 : 0b0) << (dccFunc - 5));
                    cmd = (byte)((cmd ^ (latchedMask5_8 & LatchedValue5_8)) & 0xFF);

                    LatchedValue5_8 = cmd;
                    locked = ((LatchedValue5_8 & displayLatched5_8 & mask) > 0);
                    latched = ((latchedMask5_8 & mask) > 0);
                    values = cmd.ToString("X2");
                }
                else if ((9 <= dccFunc) && (dccFunc <= 12))
                {
                    mask = (byte)(1 << (dccFunc - 9));
                    cmd |= 0b10100000;
                    cmd |= (byte)((dccFuncVal ? 0b1 : 0b0) << (dccFunc - 9));
                    cmd = (byte)((cmd ^ (latchedMask9_12 & LatchedValue9_12)) & 0xFF);

                    LatchedValue9_12 = cmd;
                    locked = ((LatchedValue9_12 & displayLatched9_12 & mask) > 0);
                    latched = ((latchedMask9_12 & mask) > 0);
                    values = cmd.ToString("X2");
                }
                else if ((13 <= dccFunc) && (dccFunc <= 20))
                {
                    // These groups have no prefix inside the byte; instead the text starts with DE
                    // or DF followed by the byte as two hex digits, e.g. F14 alone on gives DE02.
                    mask = (byte)(1 << (dccFunc - 13));
                    cmd |= (byte)((dccFuncVal ? 0b1 : 0b0) << (dccFunc - 13));
                    cmd = (byte)((cmd ^ (latchedMask13_20 & LatchedValue13_20)) & 0xFF);

                    LatchedValue13_20 = cmd;
                    locked = ((LatchedValue13_20 & displayLatched13_20 & mask) > 0);
                    latched = ((latchedMask13_20 & mask) > 0);
                    values = $"DE{cmd,2:X2}";
                }
                else if ((21 <= dccFunc) && (dccFunc <= 28))
                {
                    mask = (byte)(1 << (dccFunc - 21));
                    cmd |= (byte)((dccFuncVal ? 0b1 : 0b0) << (dccFunc - 21));
                    cmd = (byte)((cmd ^ (latchedMask21_28 & LatchedValue21_28)) & 0xFF);

                    LatchedValue21_28 = cmd;
                    locked = ((LatchedValue21_28 & displayLatched21_28 & mask) > 0);
                    latched = ((latchedMask21_28 & mask) > 0);
                    values = $"DF{cmd,2:X2}";
                }

                if ((0 <= dccFunc) && (dccFunc <= 28))
                {
                    // Non-latching functions send both press and release; latching functions send
                    // only presses, since a press is what toggles them.
                    if ((latched == false) || (dccFuncVal == true))
                    {
                        var data = new
                        {
                            data = new
                            {
                                channel = capability.Channel,
                                values = values
                            }
                        };
                        // The post goes to the current function capability's address (the lead
                        // loco for a consist) with capability's channel, under the task name
                        // dccTrue or dccFalse.
                        PostDataToCapability(CurrentFunctionCapability, 0, "dcc" + dccFuncVal.ToString(), data, "/config?command=lococab");
                    }
                }
            }

            return locked;
        }

        /// <summary>
        /// Reports the display-latched state of F0-F12 for a single capability from stored bits,
        /// sending nothing; F13 and above, and any consist, report false.
        /// </summary>
        internal bool GetDccFuncVal(int dccFunc)
        {
            bool locked = false;

            if (_drivable is CapabilityVM)
            {
                byte mask = 0;
                if ((0 <= dccFunc) && (dccFunc <= 4))
                {
                    if (dccFunc == 0)
                    {
                        mask = 0b10000;
                    }
                    else
                    {
                        mask = (byte)(1 << (dccFunc - 1));
                    }

                    locked = ((LatchedValue0_4 & displayLatched0_4 & mask) > 0);
                }
                else if ((5 <= dccFunc) && (dccFunc <= 8))
                {
                    mask = (byte)(1 << (dccFunc - 5));
                    locked = ((LatchedValue5_8 & displayLatched5_8 & mask) > 0);
                }
                else if ((9 <= dccFunc) && (dccFunc <= 12))
                {
                    mask = (byte)(1 << (dccFunc - 9));
                    locked = ((LatchedValue9_12 & displayLatched9_12 & mask) > 0);
                }
            }

            return locked;
        }

        /// <summary>
        /// Builds a three-byte DCC basic accessory packet, as hex text, for a 1-based output
        /// address and the low bit of swVal. Example, address 1 with swVal 1: the first byte is
        /// 0x81; the second is 0x80 | 0x70 (high bits 0 inverted) | 0x08 | pair 0 | 1 = 0xF9; the
        /// check byte is 0x81 ^ 0xF9 = 0x78, so values is 81F978.
        /// </summary>
        internal void SendDccSwValue(int dccAcAddrs, int swVal)
        {
            if (_drivable is CapabilityVM)
            {
                // Four outputs share one decoder: address a maps to decoder (a - 1) / 4 + 1, whose
                // low six bits go here. Addresses 1 to 4 give decoder 1, and 5 gives decoder 2.
                byte cmd1 = (byte)(0b10000000 | ((((dccAcAddrs - 1) / 4) + 1) & 0b111111));
                // Bits 4-6 carry decoder bits 6-8 inverted, bit 3 is set, bits 1-2 select the pair
                // (a - 1) % 4, and bit 0 is swVal.
                byte cmd2 = (byte)(0b10000000 | (((((((dccAcAddrs - 1) / 4) + 1) >> 6) & 0b111) ^ 0b111) << 4) & 0b1110000 | 0b1000 | (((dccAcAddrs - 1) % 4) << 1) & 0b110 | (swVal & 0b1));
                // Error-detection byte: the XOR of the first two bytes.
                byte cmd3 = (byte)(cmd1 ^ cmd2);
                string values = $"{cmd1:X2}{cmd2:X2}{cmd3:X2}";

                var data = new
                {
                    data = new
                    {
                        channel = 0,
                        values = values
                    }
                };

                PostDataToPath(0, "dccsw" + dccAcAddrs.ToString(), data, "/config?command=lococab");
            }
        }
        /// <summary>
        /// Packs CV number and data into one integer, e.g. CV 29 with data 6 gives 29 x 256 + 6 =
        /// 7430, posted on channel chan.
        /// </summary>
        public void SendDccOperCvVal(int cvNmbr, int cvData, int chan)       // Format: 7/8=CV#, 8/0=data
        {
            var data = new
            {
                data = new
                {
                    channel = chan,
                    values = (cvNmbr << 8) + cvData
                }
            };

            PostDataToPath(0, "cvVal", data, "/config?command=lococab");
        }

        /// <summary>
        /// The same packing with a command code added above bit 16; e.g. CV 1 with data 3 gives
        /// 786432 + 256 + 3 = 786691.
        /// </summary>
        public void SendDccDirCvVal(int cvNmbr, int cvData) // Format: 7/8=CV#, 8/0=data
        {

            var data = new
            {
                data = new
                {
                    channel = 0,
                    cmd = (12 << 16) + (cvNmbr << 8) + cvData
                }
            };

            PostDataToPath(0, "svmMsg", data, "/config?command=lococab");
        }

        /// <summary>
        /// Blocks for up to ten seconds, polling every 200 ms, and returns the value or -1 on
        /// timeout. Only HeartbeatComplete sets the flag, so the result can arrive only in a
        /// heartbeat reply.
        /// </summary>
        public int ReadDccDirCvVal(int cvNmbr) // Format: 7/8=CV#, 8/0=data
        {
            var data = new
            {
                data = new
                {
                    channel = 0,
                    cmd = cvNmbr
                }
            };
            // Cleared before posting so that a result from an earlier read is not taken as this
            // one.
            cvRdDone = false;
            PostDataToPath(0, "cvRdMsg", data, "/config?command=lococab");

            for (int i = 0; i < 50; ++i)
            {
                Thread.Sleep(200);
                if (cvRdDone)
                    return cvRdVal;
            }
            return -1;
        }

        /// <summary>
        /// Chains two heartbeat posts: stopDcc first, then pgdccStart only after stopDcc replies. A
        /// failure at either step calls failure, and success runs only after the second reply.
        /// </summary>
        public void EnterDirectProgrammingMode(Action success, Action failure)
        {
            var data = new
            {
                data = new
                {
                    channel = 0,
                    cmd = 1
                }
            };
            PostDataToPathReturnHeartbeat(0, "stopDcc", data, "/config?command=lococab",
                (heartbeatData1) =>
                {
                    var data2 = new
                    {
                        data = new
                        {
                            channel = 0,
                            cmd = 1
                        }
                    };

                    // Queued from inside the first step's success callback, so with several
                    // addresses the second step is queued once per first-step reply.
                    PostDataToPathReturnHeartbeat(0, "pgdccStart", data2, "/config?command=lococab",
                        (heartbeatData2) =>
                        {
                            success?.Invoke();
                        },
                        (failData) =>
                        {
                            failure?.Invoke();
                        });
                },
                (failData) =>
                {
                    failure?.Invoke();
                });

        }

        /// <summary>
        /// Same two-step chain as EnterDirectProgrammingMode, with tkdccStart as the second
        /// command; both steps send cmd 1 on channel 0.
        /// </summary>
        public void EnterTrackMode(Action success, Action failure)
        {
            var data = new
            {
                data = new
                {
                    channel = 0,
                    cmd = 1
                }
            };

            PostDataToPathReturnHeartbeat(0, "stopDcc", data, "/config?command=lococab",
                (heartbeatData1) =>
                {
                    var data2 = new
                    {
                        data = new
                        {
                            channel = 0,
                            cmd = 1
                        }
                    };

                    PostDataToPathReturnHeartbeat(0, "tkdccStart", data2, "/config?command=lococab",
                        (heartbeatData2) =>
                        {
                            success?.Invoke();
                        },
                        (failData) =>
                        {
                            failure?.Invoke();
                        });
                },
                (failData) =>
                {
                    failure?.Invoke();
                });
        }

        /// <summary>
        /// Finds a CV value by asking the controller to verify each candidate in turn, stopping at
        /// the first one acknowledged through rsSvm. Values 0 to 254 are tried, each waiting up to
        /// five seconds, so a full miss takes up to 255 x 5 s, over 21 minutes, and returns -1.
        /// </summary>
        public int ReadDccDirCvValByVerify(int cvNmbr) // Format: 7/8=CV#, 8/0=data
        {
            int result = -1;
            // The command carries cvNmbr - 1 in bits 8-15, so CV numbers are 1-based here.
            for (int cvData = 0; cvData < 0xFF; ++cvData)
            {
                var data = new
                {
                    data = new
                    {
                        channel = 0,
                        cmd = (4 << 16) + ((cvNmbr - 1) << 8) + cvData
                    }
                };

                // The flag is cleared before the post is queued, so a quick acknowledge is kept.
                serviceModeResponse = false;
                PostDataToPath(0, "svmMsg", data, "/config?command=lococab");
                // Polls once a second and breaks as soon as a heartbeat reply has set
                // serviceModeResponse.
                for (int i = 0; i < 5; i++)
                {
                    Thread.Sleep(1000);
                    if (serviceModeResponse)
                    {
                        result = cvData;
                        break;
                    }
                }

                if (result >= 0) break;
            }

            return result;
        }

        /// <summary>
        /// Scans for controller networks, keeps those not already installed, joins each to read its
        /// home-network settings, and returns those not yet set to homeNetSsid with
        /// homeNetPassword. The scan repeats one second apart, up to ten times, until at least one
        /// controller SSID appears.
        /// </summary>
        public IEnumerable<CapabilityVM> GetUninstalledCapabilities(string homeNetSsid, string homeNetPassword, IEnumerable<CapabilityVM> installedControllers, Action<string> progress)
        {
            IEnumerable<CapabilityVM> uninstalledCapabilities = null;
            var networkCount = 0;
            int waitCount = 10;
            do
            {
                var wait = new AutoResetEvent(false);
                WifiService2?.GetNetworkSSIDs((networks) =>
                {
                    networkCount = networks.Where(ni => ni.Ssid.Contains("ESP_") || ni.Ssid.Contains("wftrx_")).Count();
                    // Installed controllers are matched on SSid against the scanned SSID, and a
                    // null installed list keeps every network.
                    var uninstalledNetworks = networks.Where(ni => ni.Ssid.Contains("ESP_") || ni.Ssid.Contains("wftrx_")).Where(nw => installedControllers == null || !installedControllers.Any(ic => ic.SSid == nw.Ssid));
                    // GetCapabilitiesDetails is a lazy iterator; the ToList below is what runs the
                    // joins, inside the Wi-Fi callback, before the wait handle is set.
                    IEnumerable<CapabilityDetailsVM> capabilityDetails = GetCapabilitiesDetails(uninstalledNetworks, progress);
                    // A controller is dropped only when its home SSID equals homeNetSsid and its
                    // password equals homeNetPassword, with two nulls counting as equal; a null
                    // home SSID always keeps it.
                    uninstalledCapabilities = capabilityDetails.Where(cd => ((cd.InfrastructureSsid != null) && (cd.InfrastructureSsid == homeNetSsid) && (((cd.Password == null) && (homeNetPassword == null)) || (cd.Password == homeNetPassword))) == false).ToList();
                    wait.Set();
                });
                wait.WaitOne();
                Thread.Sleep(1000);
                --waitCount;
            } while ((networkCount == 0) && (waitCount > 0));

            return uninstalledCapabilities;
        }

        /// <summary>
        /// Yields one detail for each network that could be joined and whose settings could be
        /// read; networks that fail are reported through progress and skipped. Each network is
        /// finished, disconnect included, before its detail is yielded.
        /// </summary>
        private IEnumerable<CapabilityDetailsVM> GetCapabilitiesDetails(IEnumerable<NetworkInfo> networks, Action<string> progress)
        {
            CapabilityDetailsVM capabilityDetail = null;
            foreach (NetworkInfo network in networks)
            {
                progress?.Invoke("Connecting to " + network.Ssid);
                // Reset for each network, so a failure does not yield the previous network's
                // detail again.
                capabilityDetail = null;
                ConnectAndCheck(network.Ssid,
                (capability) =>
                {
                    string ipAddress = WifiService2.ConnectedIpSubnet(1);
                    AutoResetEvent waitResponse = new AutoResetEvent(false);
                    TuningsVM settings = null;
                    int retries = 0;

                    // Up to eleven settings reads, 2 s apart; the fail callback also sets the
                    // handle, so a failed read retries instead of blocking.
                    do
                    {
                        CommTask tuningsTask =
                                new CommTask()
                                {
                                    Action = CommAction.GetTunings,
                                    Channel = capability.Channel,
                                    Path = "/settings?channel=0",
                                    IPAddress = ipAddress,
                                    CompleteDelegate = new CommCompleteDelegate((data, iPAddress) =>
                                    {
                                        settings = data as TuningsVM;
                                        waitResponse.Set();
                                    }),
                                    FailDelegate = new CommFailDelegate((data) =>
                                    {
                                        waitResponse.Set();
                                    })
                                };
                        _controllerService.QueueTask(tuningsTask);
                        waitResponse.WaitOne();
                        Thread.Sleep(2000);
                        if (settings == null)
                            progress?.Invoke("Checking home net ...");
                    } while (retries++ < 10 && settings == null);


                    // Disconnects before reporting, so the next network starts with no connection.
                    WifiService2.Disconnect();
                    if (settings != null)
                    {
                        if (settings.settings.sSID != null && settings.settings.sSID.Length > 0)
                            progress?.Invoke("Home net: " + settings.settings.sSID);
                        else
                            progress?.Invoke("Home net: NONE");
                        capabilityDetail = new CapabilityDetailsVM()
                        {
                            Capability = capability.Capability,
                            Product = capability.Product,
                            IPAddress = capability.IPAddress,
                            MacAddress = capability.MacAddress,
                            SSid = capability.SSid,
                            APSSID = capability.APSSID,
                            Channel = capability.Channel,
                            DccAddr = capability.DccAddr,
                            InfrastructureSsid = settings.settings.sSID,
                            Password = settings.settings.password,
                            DisplayName = capability.DisplayName
                        };
                    }
                    else
                    {
                        progress?.Invoke("Could not get home net.");
                    }
                }, () => progress?.Invoke($"Failed to connect to {network.Ssid}"), (prgress) => progress?.Invoke(prgress)).Wait();

                if (capabilityDetail != null) yield return capabilityDetail;
            }
        }

        /// <summary>
        /// Joins the controller's network and posts homeNet's SSID and password to the wifi command
        /// up to eleven times, 2 s apart, until one succeeds, then disconnects. Blocks the caller
        /// through Wait; the empty fail handler adds no message of its own when joining fails.
        /// </summary>
        public void InstallControllerOnHomeNet(ControllerNetVM homeNet, CapabilityVM capability, Action<string> progress)
        {
            ConnectAndCheck(capability.SSid, (cpblty) =>
            {
                progress?.Invoke("Connected to Network " + capability.APSSID);
                AutoResetEvent waitResponse = new AutoResetEvent(false);
                bool done = false;

                int retries = 0;
                do
                {
                    // Read again on each attempt from the current connection.
                    string ipAddress = WifiService2.ConnectedIpSubnet(1);
                    CommTask registerTask =
                            new CommTask()
                            {
                                Action = CommAction.RegisterController,
                                Channel = 0,
                                Path = "/config?command=wifi",
                                CompleteDelegate = new CommCompleteDelegate((data, iPAddress) =>
                                {
                                    done = true;
                                    progress?.Invoke("Home net configured.");
                                    waitResponse.Set();
                                }),
                                FailDelegate = new CommFailDelegate((data) =>
                                {
                                    progress?.Invoke("Home net configuration failed!");
                                    waitResponse.Set();
                                }),
                                Data = new { data = new { data = new { ssid = homeNet.SSID, password = homeNet.Password } } },
                                IPAddress = ipAddress

                            };
                    _controllerService.QueueTask(registerTask);
                    progress?.Invoke("Confguring home net ...");
                    waitResponse.WaitOne();
                    Thread.Sleep(2000);
                } while (retries++ < 10 && !done);

                WifiService2.Disconnect();
            }, () =>
            {
            }, (prgress) => progress?.Invoke(prgress)).Wait();
        }
    }
}
