// Stands in for the Wi-Fi controller devices on the network: one process serving several devices,
// each on its own loopback address, port 80.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Controller
{
    public class ControllerHost : IDisposable
    {
        private readonly List<ControllerDevice> _devices = new List<ControllerDevice>();
        private bool _started;

        /// <summary>Called with one line per request received ("ADDRESS METHOD PATH BODY").</summary>
        public Action<string> Log { get; set; }

        public IList<ControllerDevice> Devices
        {
            get { lock (_devices) { return _devices.ToList(); } }
        }

        /// <summary>
        /// A loco (discover Capability "21"). Product: "WDMI"/"WFD" in it = DCC, "WUFP" = Wi-Fi DC
        /// (settings on /locoSet); default "LOCO-1".
        /// </summary>
        public ControllerDevice AddLoco(string address, string name, string product = null, int channel = 0)
        {
            return AddDevice(address, name, product ?? "LOCO-1", new[] { new DeviceCapability(21, channel, name) });
        }

        /// <summary>A layout controller with capabilities of types 10, 11, 12, 20, 30, 31, 34.</summary>
        public ControllerDevice AddLayout(string address, string name, params DeviceCapability[] capabilities)
        {
            return AddDevice(address, name, "LAYOUT-1", capabilities);
        }

        /// <summary>A sound controller (capability "50").</summary>
        public ControllerDevice AddSound(string address, string name, int channel = 0)
        {
            return AddDevice(address, name, "SOUND-1", new[] { new DeviceCapability(50, channel, name) });
        }

        /// <summary>
        /// Any mix of capabilities in one device (21 loco, 50 sound, others layout); unless it is a
        /// single loco, discover reports them as a JSON-array Capability string. The address may
        /// list several addresses joined with '+' (e.g. "127.0.0.2+127.0.0.1").
        /// </summary>
        public ControllerDevice AddDevice(string address, string name, string product, IEnumerable<DeviceCapability> capabilities)
        {
            ControllerDevice device = new ControllerDevice(address, name, product, capabilities, line => Log?.Invoke(line));
            lock (_devices)
            {
                _devices.Add(device);
                if (_started)
                    device.Start();
            }
            return device;
        }

        /// <summary>The device serving this address, or null.</summary>
        public ControllerDevice Find(string address)
        {
            lock (_devices) { return _devices.FirstOrDefault(d => d.Addresses.Contains(address)); }
        }

        /// <summary>Starts every device; devices added later start at once.</summary>
        public void Start()
        {
            lock (_devices)
            {
                _started = true;
                foreach (ControllerDevice device in _devices)
                    device.Start();
            }
        }

        public void Dispose()
        {
            lock (_devices)
            {
                _started = false;
                foreach (ControllerDevice device in _devices)
                    device.Stop();
            }
        }
    }
}
