/*
 * Runs HTTP JSON requests to network controllers from a single background loop, and scans a subnet
 * for them. Callers queue CommTask objects. The loop, started by the constructor, takes a run of
 * same-kind tasks under _locker and keeps one per IP. It sends them one after another through
 * GetController, PostController or PostControllerWithReturnData, then hands each result to the
 * task's complete or fail delegate on the loop thread. QueueTask signals _wait so an idle loop
 * wakes, and the loop pauses 300 ms before contacting an IP it just used. FindControllers queues
 * one capability request per host number and sorts the replies into loco, layout and sound lists;
 * CancelFindControllers empties the queue so the next reply that arrives ends the scan with
 * partial lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Contract;

namespace controllerService
{
    public partial class ControllerService
    {
        /// <summary>
        /// Prepended to the IP address to build every request URI, so all requests go out over
        /// plain HTTP.
        /// </summary>
        private const string SchemeStr = "http://";
        private const long IntertaskDelay = 1000000;
        /// <summary>
        /// Milliseconds, because CreateClient puts HttpTimeout in the milliseconds slot of the
        /// TimeSpan; the default gives each request one second.
        /// </summary>
        private const int DefaultHttpTimeout = 1000;
        private string _ipAddress;
        private int _httpTimeout = DefaultHttpTimeout;
        private bool abortIPTasks = false;
        public string IpAddress
        {
            get { return _ipAddress; }
            set { _ipAddress = value; }
        }
        public int HttpTimeout
        {
            get { return _httpTimeout; }
            set { _httpTimeout = value; }
        }
        /// <summary>
        /// A queued request: Action picks the call, Path is appended to the host, Data is the POST
        /// body, and the delegates receive the outcome on the loop thread. Action, Channel, Path
        /// and Name together decide which consecutive tasks are batched.
        /// </summary>
        public class CommTask
        {
            public CommAction Action { get; set; }
            public object Data { get; set; }
            public String Path { get; set; }
            public int Channel { get; set; }
            public String Name { get; set; }
            /// <summary>
            /// IP Address of the controller
            /// </summary>
            public string IPAddress  { get; set; }
            /// <summary>
            /// Action to perform when comm task complete - data is controller data retrieved
            /// </summary>
            public CommCompleteDelegate CompleteDelegate { get; set; }
            /// <summary>
            /// Action to perform when comm task fails - data is the failed object being operated on
            /// </summary>
            public CommFailDelegate FailDelegate { get; set; }
            /// <summary>
            /// Task won't run until after DueTime ticks. To be used for serial requests. Don't use with concurrent requests
            /// </summary>
            public long DueTime { get; set; }
            /// <summary>
            /// Time request was made
            /// </summary>
            public long CreateTime { get; set; }
            /// <summary>
            /// Task is complete. To be used for scheduling work that may be released incrementally (when a task completes the next will run). Don't use with concurrent requests
            /// </summary>
            public bool Done { get; set; }
            /// <summary>
            /// Read only for GetLayoutHeartbeat and PostSettings, where it is copied into the
            /// result dictionary.
            /// </summary>
            public int CapabilityTypeId { get; set; }

            public CommTask()
            {
                // Starts empty, so tasks that never set Name compare equal when the loop batches
                // them.
                Name = "";
            }
        }
        public enum CommAction
        {
            PostData = 0,
            GetHeartbeat = 1,
            GetCapability = 2,
            RegisterController = 3,
            GetTunings = 4,
            GetSpeedCalib = 5,
            PostHeartbeat = 6,
            PostSettings = 7,
            GetLayoutHeartbeat = 8,
            GetSoundSchedules = 9,
            GetScheduledSound = 10,
        }
        /// <summary>
        /// data is the action-specific result (null for RegisterController, and possibly null when
        /// a GET fails); iPAddress is the address the task was sent to.
        /// </summary>
        public delegate void CommCompleteDelegate(Object data, string iPAddress = null);
        public delegate void CommFailDelegate(Object data);
        public delegate void FindControllersCompleteDelegate(List<CapabilityVM> locoList, List<CapabilityVM> layoutList, List<CapabilityVM> soundList);
        /// <summary>
        /// progress is the fraction of addresses answered before this one, from 0 up to below 1.
        /// </summary>
        public delegate void FindControllersProgressDelegate(double progress, string message = null);

        /// <summary>
        /// Guarded by _locker; QueueTask and CancelFindControllers change it from caller threads,
        /// while ControllerComm drains it.
        /// </summary>
        private Queue<CommTask> _queue = new Queue<CommTask>();
        /// <summary>
        /// Holds one pass's batch and is touched only by the ControllerComm thread, so it needs no
        /// lock while the requests run.
        /// </summary>
        private Dictionary<string, CommTask> _resultantTasks = new Dictionary<string, CommTask>();

        /// <summary>
        /// Auto-reset, so one Set made while the loop is busy is kept and releases exactly one
        /// later WaitOne.
        /// </summary>
        private System.Threading.AutoResetEvent _wait;
        private Locker _locker = new Locker();

        /// <summary>
        /// ipAddress may be null; tasks and direct calls that give no address fall back to it. The
        /// loop starts on a pool thread at once, so tasks queued right after construction are
        /// picked up.
        /// </summary>
        public ControllerService(string ipAddress /* can be null */)
        {
            _ipAddress = ipAddress;
            _wait = new System.Threading.AutoResetEvent(false);

            Task.Factory.StartNew(ControllerComm);
        }

        /// <summary>
        /// The default address is filled in at enqueue time, so a later change to IpAddress does
        /// not affect tasks already queued.
        /// </summary>
        public void QueueTask(CommTask commTask)
        {
            commTask.CreateTime = DateTime.Now.Ticks;

            if (commTask.IPAddress == null)
            {
                commTask.IPAddress = _ipAddress;
            }

            lock (_locker)
            {
                _queue.Enqueue(commTask);
                // Set inside the lock after Enqueue, so the loop can never see the signal before
                // the task is in the queue.
                _wait.Set();
            }
        }

        private void Log(Exception ex)
        {
        }

        private void ControllerComm()
        {
            while (true)
            {
                lock (_locker)
                {
                    CommTask queuedTask = null;
                    CommTask nextTask = null;

                    if (_queue.Count > 0)
                    {
                        queuedTask = _queue.Dequeue();
                        // Keyed by IP address, so the first task taken in a pass becomes the entry
                        // for its controller; Add throws if a key is left over from an earlier
                        // pass, which is why the finally block clears this dictionary. A task with
                        // no address at all is kept under the empty key.
                        _resultantTasks.Add(queuedTask.IPAddress ?? string.Empty, queuedTask);

                        // Keeps taking tasks only while they match the first in Action, Channel,
                        // Path and Name. A run of the same request is therefore sent once per IP;
                        // for example, heartbeat GETs queued for A, B, A become two requests.
                        while (_queue.Count > 0)
                        {
                            nextTask = _queue.Peek();

                            if ((nextTask.Action != queuedTask.Action) || (nextTask.Channel != queuedTask.Channel) ||
                                    (nextTask.Path != queuedTask.Path) || (nextTask.Name != queuedTask.Name))
                            {
                                break;
                            }

                            queuedTask = _queue.Dequeue();

                            // A later task for the same IP replaces the earlier one, so in the A,
                            // B, A example only the third task's delegates are called for A.
                            if (_resultantTasks.ContainsKey(queuedTask.IPAddress ?? string.Empty))
                            {
                                _resultantTasks[queuedTask.IPAddress ?? string.Empty] = queuedTask;
                            }
                            else
                            {
                                _resultantTasks.Add(queuedTask.IPAddress ?? string.Empty, queuedTask);
                            }
                        }
                    }
                }

                try
                {
                    // Runs outside the lock, so QueueTask is never blocked while a request waits
                    // out its timeout.
                    foreach (CommTask ct in _resultantTasks.Values)
                    {
                        // A per-task try, so one failing controller does not stop the rest of the
                        // batch.
                        try
                        {
                            switch (ct.Action)
                            {
                                case CommAction.GetHeartbeat:
                                    {
                                        HeartbeatVM controllerData = GetController<HeartbeatVM>(ct.Path, ct.IPAddress);
                                        if (ct.CompleteDelegate != null)
                                        {
                                            controllerData.ipAddress = ct.IPAddress;
                                            ct.CompleteDelegate(controllerData, ct.IPAddress);
                                        }
                                    }
                                    break;
                                case CommAction.GetCapability:
                                    {
                                        CapabilityVM controllerData = null;
                                        try
                                        {
                                            controllerData = GetController<CapabilityVM>(ct.Path, ct.IPAddress);
                                        }
                                        catch (Exception)
                                        {
                                            if(ct.FailDelegate != null) 
                                            {
                                                ct.FailDelegate(controllerData);
                                            }
                                        }

                                        // After a failed fetch, FailDelegate has received null and
                                        // the complete delegate below still gets null;
                                        // FindControllers depends on this so unreachable addresses
                                        // still advance its countdown.
                                        if (controllerData != null)
                                        {
                                            if (ct.CompleteDelegate != null)
                                            {
                                                controllerData.IPAddress = ct.IPAddress;
                                            }
                                        }
                                        ct.CompleteDelegate(controllerData, ct.IPAddress);
                                    }
                                    break;
                                case CommAction.GetTunings:
                                    {
                                        TuningsVM controllerData = GetController<TuningsVM>(ct.Path, ct.IPAddress);
                                        ct.CompleteDelegate(controllerData, ct.IPAddress);
                                    }
                                    break;
                                case CommAction.PostHeartbeat:
                                    {
                                        HeartbeatVM controllerData = PostControllerWithReturnData<HeartbeatVM>(ct.Path, ct.Data, ct.IPAddress);
                                        controllerData.ipAddress = ct.IPAddress;
                                        ct.CompleteDelegate?.Invoke(controllerData, ct.IPAddress);
                                    }
                                    break;
                                case CommAction.GetSpeedCalib:
                                    // For these three actions a non-success HTTP status passes
                                    // null to the delegate instead of reaching FailDelegate.
                                    ct.CompleteDelegate?.Invoke(GetController<SpeedCalibVM>(ct.Path, ct.IPAddress), ct.IPAddress);
                                    break;
                                case CommAction.GetSoundSchedules:
                                    ct.CompleteDelegate?.Invoke(GetController<Contract.Model.DeviceSoundScheduleM>(ct.Path, ct.IPAddress), ct.IPAddress);
                                    break;
                                case CommAction.GetScheduledSound:
                                    ct.CompleteDelegate?.Invoke(GetController<Contract.Model.DeviceScheduledSoundVM>(ct.Path, ct.IPAddress), ct.IPAddress);
                                    break;
                                case CommAction.GetLayoutHeartbeat:
                                case CommAction.PostSettings:
                                    {
                                        // The reply's fields stay JValues; the task adds where it was sent.
                                        JObject reply = ct.Action == CommAction.PostSettings ? PostControllerWithReturnData<JObject>(ct.Path, ct.Data, ct.IPAddress) : GetController<JObject>(ct.Path, ct.IPAddress);
                                        IDictionary<string, object> controllerData = reply.Properties().ToDictionary(p => p.Name, p => (object)p.Value);
                                        // Indexer assignment replaces any reply field with the
                                        // same name, so the task's address, channel and type id
                                        // win. A null reply makes Properties throw, which the
                                        // catch below reports.
                                        controllerData["IpAddress"] = ct.IPAddress;
                                        controllerData["Channel"] = ct.Channel;
                                        controllerData["CapabilityTypeId"] = ct.CapabilityTypeId;
                                        ct.CompleteDelegate?.Invoke(controllerData, ct.IPAddress);
                                    }
                                    break;
                                case CommAction.PostData:
                                    {
                                        // No callback on success; a transport failure or timeout
                                        // reaches FailDelegate through the catch below.
                                        PostController(ct.Path, ct.Data, ct.IPAddress);
                                    }
                                    break;
                                case CommAction.RegisterController:
                                    {
                                        PostController(ct.Path, ct.Data, ct.IPAddress);
                                        if (ct.CompleteDelegate != null)
                                        {
                                            // Called once the POST returns, whatever HTTP status
                                            // came back.
                                            ct.CompleteDelegate(null, ct.IPAddress);
                                        }
                                    }
                                    break;
                            }
                        }
                        catch (Exception e)
                        {
                            // The fail delegate receives the CommTask itself here, while the
                            // GetCapability path above passes the null result.
                            if (ct.FailDelegate != null)
                            {
                                ct.FailDelegate(ct);
                            }
                        }
                    }

                    CommTask t;
                    
                    lock (_locker)
                    {
                        // Only peeks; the task stays queued and is taken at the start of the next
                        // pass.
                        if (_queue.Count() > 0)
                        {
                            t = _queue.Peek();
                        }
                        else
                        {
                            t = null;
                        }
                    }

                    // Only a next task for an IP just contacted is delayed; a next task for another
                    // IP starts at once, and with nothing queued the loop blocks until QueueTask
                    // signals. _wait is auto-reset, so a Set made while this pass ran lets the
                    // next pass start at once.
                    if (t != null && _resultantTasks.ContainsKey(t.IPAddress ?? string.Empty))
                    {
                        // Wait if next task uses the same IP address - give the controller time to process the
                        // packet
                        Task.Delay(300).Wait();
                    }
                    else if (t == null)
                    {
                        _wait.WaitOne();
                    }
                }
                catch (Exception e)
                {
                    Log(e);
                }
                finally
                {
                    _resultantTasks.Clear();
                }
            }
        }

        private HttpClient CreateClient()
        {
            // A new client is built for each request, so a change to HttpTimeout applies from the
            // next call on.
            HttpClient ret = new HttpClient(new HttpClientHandler { UseProxy = true, PreAuthenticate = true, UseDefaultCredentials = true });

            // The five-argument TimeSpan takes days, hours, minutes, seconds and milliseconds, so
            // HttpTimeout 1000 gives a one-second limit.
            ret.Timeout = new TimeSpan(0/*days*/, 0/*hours*/, 0/*minutes*/, 0/*seconds*/, HttpTimeout);

            return ret;
        }

        public void PostController(string path, object data, string ipAddress = null)
        {
            HttpClient httpClient = CreateClient();

            // With neither an explicit nor a default address, nothing is sent and no error is
            // raised.
            string usedIpAddress = ipAddress ?? _ipAddress;

            if (usedIpAddress != null)
            {
                // No separator is inserted between host and path, so path must begin with "/", as
                // "/discover?capability" does.
                string uri = $"{SchemeStr}{usedIpAddress}{path}";
                // Constructing the Uri throws UriFormatException for a malformed host or path
                // before any request is sent.
                Uri uriTest = new Uri(uri);
                string jsonString = JsonConvert.SerializeObject(data);
                HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
                
                requestMessage.Content = new StringContent(jsonString, Encoding.UTF8, "application/json");

                try
                {
                    // Blocks the calling thread until the send ends; failures and timeouts come
                    // out of Wait as an AggregateException, which the catch passes on to the
                    // caller. The response status is not checked.
                    Task.Run(
                        async () =>
                        {
                            HttpResponseMessage responseMessage = await httpClient.SendAsync(requestMessage);

                            return responseMessage;
                        }
                    ).Wait();
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }
        public T PostControllerWithReturnData<T>(string path, object data, string ipAddress = null) where T : class
        {
            T ret = null;
            HttpClient httpClient = CreateClient();

            string usedIpAddress = ipAddress ?? _ipAddress;

            if (usedIpAddress != null)
            {
                string uri = $"{SchemeStr}{usedIpAddress}{path}";
                Uri uriTest = new Uri(uri);
                string jsonString = JsonConvert.SerializeObject(data);
                HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Post, uri);

                requestMessage.Content = new StringContent(jsonString, Encoding.UTF8, "application/json");

                try
                {
                    Task.Run(
                        async () =>
                        {
                            HttpResponseMessage response = await httpClient.SendAsync(requestMessage);

                            // A non-success status leaves ret null, so the caller gets null rather
                            // than an exception.
                            if (response.IsSuccessStatusCode)
                            {
                                string responseData = await response.Content.ReadAsStringAsync();

                                // ret is captured by the lambda and read after Wait returns;
                                // malformed JSON makes the deserializer throw.
                                ret = JsonConvert.DeserializeObject<T>(responseData);
                            }
                            return response;
                        }
                    ).Wait();
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
            return ret;
        }
        public T GetController<T>(string path, string ipAddress = null) where T : class
        {
            T ret = null;
            HttpClient httpClient = CreateClient();

            string usedIpAddress = ipAddress ?? _ipAddress;

            if (usedIpAddress != null)
            {
                string uri = $"{SchemeStr}{usedIpAddress}{path}";
                Uri uriTest = new Uri(uri);
                HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
                try
                {
                    Task.Run(
                        async () =>
                        {
                            HttpResponseMessage response = await httpClient.SendAsync(requestMessage);

                            // As with POST, a non-success status returns null; only transport
                            // errors, timeouts and bad JSON throw.
                            if (response.IsSuccessStatusCode)
                            {
                                string responseData = await response.Content.ReadAsStringAsync();

                                ret = JsonConvert.DeserializeObject<T>(responseData);
                            }
                            return ret;
                        }
                    ).Wait();
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
            return ret;
        }
        private bool cancelFindControllers = false;
        private bool cancelledFindControllers = false;
        /// <summary>
        /// Clears every queued task, discovery or not. Tasks already taken into the current pass
        /// still run, and the flag makes the next discovery callback report the partial lists.
        /// </summary>
        public void CancelFindControllers()
        {
            cancelFindControllers = true;

            lock (_locker)
            {
                _queue.Clear();
            }
        }
        public void FindControllers(string subnet, int startIp, int endIp, FindControllersCompleteDelegate findControllersComplete, FindControllersProgressDelegate findControllersProgress = null)
        {
            // Exactly four dot-separated parts are required, but only the first three are parsed;
            // the fourth may be any text.
            string [] subnetSplit = subnet.Split('.');
            if(subnetSplit.Length != 4)
            {
                throw new Exception("Invalid Subnet Data");
            }

            int [] subnetData;
            try
            {
                // int.Parse failures are rethrown as a generic Exception. Values are not
                // range-checked, so a part such as "300" passes.
                subnetData = new int [] { int.Parse(subnetSplit[0]),int.Parse(subnetSplit[1]),int.Parse(subnetSplit[2]) };
            }
            catch (Exception)
            {
                throw new Exception("Invalid Subnet Data");
            }

            // Normalises the parsed parts and adds a trailing dot; for example "01", "2", "3" give
            // "1.2.3.", to which each host number is appended.
            string subnetStr = String.Join(".", subnetData.Select(f => f.ToString())) + ".";

            List<CapabilityVM> locoCapabilities = new List<CapabilityVM>();
            List<CapabilityVM> layoutCapabilities = new List<CapabilityVM>();
            List<CapabilityVM> soundCapabilities = new List<CapabilityVM>();
            // For startIp 10 and endIp 19, total is 10. If endIp is below startIp, no task is
            // queued and findControllersComplete is never called.
            int total = endIp - startIp + 1;

            int count = total;

            // Both flags are reset for each scan, so a cancel from an earlier scan does not end
            // this one.
            cancelFindControllers = false;
            cancelledFindControllers = false;

            for (int i = startIp; i <= endIp; i++)
            {
                // Every discovery task shares Action, Channel, Path and Name, so ControllerComm
                // batches the queued ones and sends them one after another. At a one-second
                // timeout, 254 unreachable hosts can take about 254 seconds.
                CommTask ct = new CommTask()
                {
                    Action = CommAction.GetCapability,
                    Channel = 0,
                    Path = "/discover?capability",
                    CompleteDelegate = new CommCompleteDelegate(( data, iPAddress ) =>
                    {
                        // Once a cancelled scan has reported, any callbacks still in the batch are
                        // ignored.
                        if(cancelledFindControllers)
                        {
                            return;
                        }

                        int controllersThisIp = 0;
                        CapabilityVM capabilityData = data as CapabilityVM;

                        // A capability starting with "21" marks the whole device as a single loco
                        // controller.
                        if (capabilityData != null && capabilityData.Capability.StartsWith("21"))
                        {
                            locoCapabilities.Add(capabilityData);
                            controllersThisIp = 1;
                        }
                        else if(capabilityData != null)
                        {
                            // Otherwise Capability is parsed as a JSON array of sub-controllers.
                            // If it is not such an array, the exception is swallowed and this
                            // address counts zero controllers.
                            try
                            {
                                // Each sub-controller keeps its own capability, channel and DCC
                                // address and takes product, addresses and SSIDs from the device
                                // that answered.
                                CapabilityVM [] controllerList = JsonConvert.DeserializeObject<CapabilityVM[]>(capabilityData.Capability).Select(cjm => new CapabilityVM
                                {
                                    DisplayName = cjm?.DisplayName ?? capabilityData.DisplayName,
                                    Capability = cjm.Capability,
                                    Product = capabilityData.Product,
                                    IPAddress = capabilityData.IPAddress,
                                    MacAddress = capabilityData.MacAddress,
                                    SSid = capabilityData.SSid,
                                    APSSID = capabilityData.APSSID,
                                    Channel = cjm.Channel,
                                    DccAddr = cjm.DccAddr
                                }).ToArray();

                                // Each parsed entry lands in exactly one list: "21" is loco, "50"
                                // is sound, and anything else is layout. controllersThisIp counts
                                // them all for the progress message.
                                foreach (CapabilityVM capability in controllerList.Where(cb => cb.Capability == "21"))
                                {
                                    locoCapabilities.Add(capability);
                                    controllersThisIp++;
                                }
                                foreach (CapabilityVM capability in controllerList.Where(cb => cb.Capability == "50"))
                                {
                                    soundCapabilities.Add(capability);
                                    controllersThisIp++;
                                }
                                foreach (CapabilityVM capability in controllerList.Where(cb => cb.Capability != "21" && cb.Capability != "50"))
                                {
                                    layoutCapabilities.Add(capability);
                                    controllersThisIp++;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }

                        if (findControllersProgress != null)
                        {
                            string message = $"{controllersThisIp} controllers found at IP address {iPAddress ?? String.Empty}";

                            // Computed before the decrement below, so with total 10 the callbacks
                            // report 0.0, 0.1 and on up to 0.9.
                            findControllersProgress((double)(total - count) / total, message);
                        }

                        // Completion fires when the last address has answered, or from the first
                        // callback after a cancel, which hands over the lists gathered so far.
                        if (--count == 0 || cancelFindControllers == true)
                        {
                            findControllersComplete(locoCapabilities, layoutCapabilities, soundCapabilities);

                            if(cancelFindControllers == true)
                            {
                                // Set only after reporting, so a cancelled scan reports its
                                // partial result exactly once.
                                cancelledFindControllers = true;
                                abortIPTasks = true;
                            }
                        }
                    }),
                    IPAddress = subnetStr + i
                };

                QueueTask(ct);
            }
        }

        private void FindControllerComplete(object data)
        {

        }

        /// <summary>
        /// Instances serve only as the monitor object for lock; _locker guards _queue.
        /// </summary>
        private class Locker
        {
            private bool Locked = true;
        }
    }
}
