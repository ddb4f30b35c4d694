/*
 * Drives the app's services against simulated controllers held by a ControllerHost: a loco, a
 * layout switch and a sound controller, each answering at a 127.0.0.x address. xUnit builds a new
 * instance for each test, so the constructor's Phone.Reset gives each one a phone that sees
 * HomeNet, and Dispose shuts down that test's host. Tests add devices, call Start, work the
 * service and then poll with WaitFor, because results do not arrive at once. The local sound test
 * needs no device; it uses a written pack and a Speaker.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Contract;
using Contract.Enums;
using Contract.Model;
using Controller;
using DataAccess;
using LocoOperator.Service;
using Xunit;

namespace LocoOperator.Tests
{
    public class ServiceTests : IDisposable
    {
        private readonly ControllerHost _host = new ControllerHost();
        /// <summary>
        /// This network covers 127.0.0 hosts 2 to 6, which takes in the device addresses .2, .4 and
        /// .5 used below.
        /// </summary>
        private static readonly ControllerNetVM HomeNet = new ControllerNetVM { DisplayName = "HomeNet", SSID = "HomeNet", NetType = NetworkType.InfrastructureAP, Subnet3 = 127, Subnet2 = 0, Subnet1 = 0, StartIP = 2, EndIP = 6 };

        public ServiceTests() => Phone.Reset("HomeNet");

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// WaitFor evaluates the condition before each deadline check, so a condition that is
        /// already true passes at once. Otherwise it sleeps 50 ms between tries and fails with
        /// "timed out" once ms has passed; with the default 10000 that is about 200 tries.
        /// </summary>
        private static void WaitFor(Func<bool> condition, int ms = 10000)
        {
            var until = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "timed out");
                Thread.Sleep(50);
            }
        }

        [Fact]
        public void LocoServiceDrivesALocoUntilItStopsAnswering()
        {
            var device = _host.AddLoco("127.0.0.2", "Loco1");
            _host.Start();
            var heartbeats = new ConcurrentQueue<HeartbeatVM>();
            // Heartbeats are collected in a ConcurrentQueue because they are read here while the
            // service adds them. A null heartbeat is what the test treats as the loco no longer
            // answering.
            var loco = new LocoService(null, heartbeats.Enqueue);
            loco.Drivable = new CapabilityVM { DisplayName = "Loco1", Capability = "21", IPAddress = "127.0.0.2", APSSID = "HomeNet" };

            // The target is set before the heartbeat starts, and the wait below passes once a
            // heartbeat reports filteredTarget 500.
            loco.SetTarget(500, true);
            loco.StartHeartbeat(HomeNet);
            WaitFor(() => heartbeats.Any(h => h?.filteredTarget == 500));
            loco.SetDirection(0);
            loco.SetFLghts(2);
            // The device's own fields show the direction and light commands it received.
            WaitFor(() => device.Forward == 0 && device.HeadLights == 2);
            // Stopping the device leads to the null heartbeat awaited next.
            device.Stop();
            WaitFor(() => heartbeats.Contains(null));
            loco.StopHeartbeat(HomeNet, true);

            // A positive Demand on the device shows that the driven target reached it.
            Assert.True(device.Demand > 0);
        }

        [Fact]
        public void LayoutServiceSendsASwitchAndItsPollReadsItBack()
        {
            var device = _host.AddLayout("127.0.0.4", "Yard", new DeviceCapability(10, 1, "Switch1"));
            _host.Start();
            var repository = new Repository();
            // The version and the standard category, type, attribute and state tables are stored
            // so that the lookups below can find the "thrown" attribute and its states.
            repository.UpdateInstallationVersion(DeviceTypesVM.CurrentDBVersion);
            repository.CreateCapabilityCategories(DeviceTypesVM.StandardCapabilityCategories);
            repository.CreateCapabilityTypes(DeviceTypesVM.StandardCapabilitiesTypes);
            repository.CreateCapabilityTypeAttributes(DeviceTypesVM.StandardCapabilityTypeAttributes);
            repository.CreateCapabilityTypeAttributeStates(DeviceTypesVM.StandardCapabilityTypeAttributeStates);
            // This capability copies what the device reports, including its own MacAddress and
            // SSid, so that the stored layout capability matches the simulated controller.
            var found = new OnlineLayoutCapabilityVM(new CapabilityVM { Capability = "10", Channel = 1, DisplayName = "Switch1", IPAddress = "127.0.0.4", MacAddress = device.MacAddress, SSid = device.SSid, APSSID = "HomeNet" });
            repository.UpdateLayoutControllers(new[] { new LayoutControllerM { DisplayName = "Yard", IPAddress = "127.0.0.4", MacAddress = device.MacAddress, SSid = device.SSid, APSSID = "HomeNet" } });
            repository.UpdateLayoutCapabilities(new[] { found });
            var capability = new ControllableLayoutCapabilityVM(repository.GetLayoutCapabilities("HomeNet").Single());
            capability.Attributes = repository.GetLayoutCapabilityAttributes(capability.CapabilityTypeId).Select(a => new LayoutCapabilityAttributeVM(a, capability)).ToList();
            var thrown = capability.Attributes.Single(a => a.AttributeName == "thrown");
            thrown.States = repository.GetLayoutCapabilityAttributeStates(thrown.CapabilityTypeAttributeId);
            // The data callback is left empty; the test reads its results from the attribute
            // itself.
            var layout = new LayoutService(null, (c, data) => { }) { LayoutCapabilities = new LayoutCapabilityListVM { capability } };
            layout.StartHeartbeat();
            // The first poll must show the device's starting state, Closed, before anything is
            // sent.
            WaitFor(() => thrown.ValueState == "Closed");

            // The value is sent as 2 and then set back to 1 locally. The wait below can therefore
            // only pass when the poll reads 2 back from the device.
            thrown.RawValue = "2";
            layout.SendAttribute(thrown);
            thrown.RawValue = "1";

            WaitFor(() => thrown.RawValue == "2");
            layout.StopHeartbeat();
            Assert.Equal(2, device.LayoutValue(1, "thrown"));
            // Value 2 shows as the state "Thrwn" once the poll has read it.
            Assert.Equal("Thrwn", thrown.ValueState);
        }

        [Fact]
        public void RemoteSoundManualInitiateReachesTheSoundController()
        {
            var device = _host.AddSound("127.0.0.5", "Sounds");
            _host.Start();
            var bell = Guid.NewGuid();
            // The service is pointed at the device's address and channel 0.
            var sound = new RemoteSoundService { SoundCapability = new SoundCapabilityVM { DisplayName = "Sounds", ControllerChannel = 0, IPAddress = "127.0.0.5" } };

            sound.ManualInitiate(bell, true);

            WaitFor(() => device.SoundSelections.Any());
            var selection = device.SoundSelections.Single();
            // The selection is named by the GUID in "N" form (32 hex digits, no hyphens) in upper
            // case, and true is sent as 1.
            Assert.Equal(bell.ToString("N").ToUpper(), selection.Name);
            Assert.Equal(1, selection.Value);
        }

        [Fact]
        public void LocalSoundServicePlaysAPacksManualSound()
        {
            // The pack must be in Downloads before LoadAllPacks runs.
            SoundPack.Write(Path.Combine(Phone.Downloads, "steam.ssp"));
            var sounds = new LocalSoundService();
            sounds.LoadAllPacks();

            using (var speaker = new Speaker())
            {
                // The schedule's UId and the initiator name "Bell" select the bell.wav sound.
                sounds.ManualInitiate(SoundPack.ScheduleUId, "Bell");

                Assert.Contains("[speaker] play " + Path.Combine(Phone.Downloads, "bell.wav"), speaker.Heard);
            }
        }
    }
}
