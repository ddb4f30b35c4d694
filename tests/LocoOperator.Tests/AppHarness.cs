using System;
using System.Linq;
using System.Threading;
using Contract;
using Contract.Enums;
using Controller;
using DataAccess;
using LocoOperator.Launcher;
using Xunit;

namespace LocoOperator.Tests
{
    /// <summary>
    /// The app as the Launcher starts it, on a new phone, with stand-in controllers. Each harness
    /// has its own loopback subnet 127.0.N, so heartbeats left running by an earlier test's app
    /// reach no device of this one.
    /// </summary>
    internal sealed class AppHarness : IDisposable
    {
        // LOCO_TEST_SUBNET moves the first subnet, so that test runs side by side don't share addresses.
        private static int s_subnet = int.TryParse(Environment.GetEnvironmentVariable("LOCO_TEST_SUBNET"), out int first) ? first : 10;

        public readonly Screen Screen = new Screen();
        public readonly ControllerHost Controllers = new ControllerHost();
        public readonly int Subnet = Interlocked.Increment(ref s_subnet);

        public AppHarness(string wifiNetworks = "HomeNet=secret")
        {
            Phone.Reset(wifiNetworks);
        }

        /// <summary>Address N on this harness's subnet, e.g. Address(2) = "127.0.11.2".</summary>
        public string Address(int host) => $"127.0.{Subnet}.{host}";

        /// <summary>
        /// Stores HomeNet (this harness's subnet, range 2-6) as the home and operating network, as
        /// the Install and Settings tabs would; the Install wizard leaves SelectedNetwork "None".
        /// </summary>
        public ControllerNetVM StoreOperatingNetwork(string ssid = "HomeNet", string selectedNetwork = null, NetworkType netType = NetworkType.InfrastructureAP, string homeNetwork = null)
        {
            var network = new ControllerNetVM { DisplayName = ssid, SSID = ssid, NetType = netType, Subnet3 = 127, Subnet2 = 0, Subnet1 = Subnet, StartIP = 2, EndIP = 6, Password = "secret" };
            var repository = new Repository();
            repository.InsertNewLocoControllerNets(new[] { network });
            repository.UpdateSettings(new[]
            {
                new SettingVM { DisplayName = "Tap Amount", Value = "10" },
                new SettingVM { DisplayName = "LocoTimeout", Value = "3000" },
                new SettingVM { DisplayName = "LengthUnits", Value = "0" },
                new SettingVM { DisplayName = "SelectedNetwork", Value = selectedNetwork ?? ssid },
                new SettingVM { DisplayName = "HomeNetwork", Value = homeNetwork ?? ssid },
                new SettingVM { DisplayName = "OperatingNetwork", Value = ssid },
            });
            return repository.GetLocoControllerNets().Single(n => n.SSID == ssid);
        }

        public void Start(string link = null)
        {
            Controllers.Start();
            Screen.Start(link);
        }

        /// <summary>The page's element of that x:Name (or button text), as the Launcher finds it.</summary>
        public T Find<T>(string name) where T : Xamarin.Forms.Element => (T)Screen.Find(name);

        public bool IsVisible(string name) => Find<Xamarin.Forms.VisualElement>(name).IsVisible;

        /// <summary>Waits until the condition holds, letting the app's main thread run meanwhile.</summary>
        public void WaitFor(Func<bool> condition, int ms = 15000)
        {
            var until = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "timed out; the screen shows:\n" + Screen.Show());
                Screen.Wait(100);
            }
        }

        /// <summary>Waits for the alert (a background task may raise it a little later) and answers it.</summary>
        public void Answer(bool accept)
        {
            WaitFor(() => Xamarin.Forms.Platform.Android.StandIn.Host.PendingAlert != null);
            Screen.Answer(accept);
        }

        /// <summary>Stand-in locos at Address(2), Address(3), ... stored on HomeNet, as a Locos scan would.</summary>
        public ControllerDevice[] StoreLocos(params string[] names)
        {
            var devices = names.Select((name, i) => Controllers.AddLoco(Address(2 + i), name)).ToArray();
            foreach (var device in devices)
            {
                StoreLoco(device);
            }
            return devices;
        }

        /// <summary>Stores HomeNet and these locos, starts the app and waits until LocoPicker1 lists them all.</summary>
        public ControllerDevice[] StartWithLocos(params string[] names)
        {
            StoreOperatingNetwork();
            var devices = StoreLocos(names);
            Start();
            WaitFor(() => Find<Xamarin.Forms.Picker>("LocoPicker1").Items.Count == names.Length + 1);
            return devices;
        }

        public void Dispose() => Controllers.Dispose();

        /// <summary>Stores the device's loco (channel 0) on HomeNet, or that network, as a scan would.</summary>
        public void StoreLoco(ControllerDevice device, Guid dccConfig = default, string apssid = "HomeNet")
        {
            new Repository().UpdateLocoControllers(new[] { new CapabilityVM { Capability = "21", DisplayName = device.Name, IPAddress = device.Address, MacAddress = device.MacAddress, SSid = device.SSid, APSSID = apssid, Product = device.Product, DccConfigGuid = dccConfig, Channel = 0 } });
        }

        /// <summary>Picks the first stored loco in LocoPicker1, once the app has pinged it.</summary>
        public void PickLoco1()
        {
            WaitFor(() => IsVisible("LocoPicker1") && Find<Xamarin.Forms.Picker>("LocoPicker1").Items.Count > 1);
            Screen.Pick("LocoPicker1", 1);
        }

        /// <summary>
        /// A stand-in loco at Address(2), stored on HomeNet with that product and DCC map; starts
        /// the app and picks the loco in LocoPicker1.
        /// </summary>
        public ControllerDevice StartWithLoco(string product = "LOCO-1", Guid dccConfig = default)
        {
            StoreOperatingNetwork();
            ControllerDevice device = Controllers.AddLoco(Address(2), "Loco1", product);
            StoreLoco(device, dccConfig);
            Start();
            PickLoco1();
            return device;
        }
    }
}
