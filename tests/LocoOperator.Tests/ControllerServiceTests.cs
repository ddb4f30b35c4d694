using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Contract;
using Controller;
using controllerService;
using Xunit;

namespace LocoOperator.Tests
{
    public class ControllerServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test has its own host, which Dispose
        /// releases afterwards.
        /// </summary>
        private readonly ControllerHost _host = new ControllerHost();

        public void Dispose() => _host.Dispose();

        [Fact]
        public void RangeScanSortsLocoLayoutAndSoundControllers()
        {
            _host.AddLoco("127.0.0.2", "Loco1");
            _host.AddLayout("127.0.0.3", "Yard", new DeviceCapability(10, 1, "Switch1"), new DeviceCapability(20, 2, "Light1"));
            _host.AddSound("127.0.0.4", "Sounds");
            _host.Start();
            var done = new ManualResetEventSlim();
            List<CapabilityVM> locos = null, layouts = null, sounds = null;

            new ControllerService(null).FindControllers("127.0.0.0", 2, 4, (l, ly, s) => { locos = l; layouts = ly; sounds = s; done.Set(); });

            Assert.True(done.Wait(10000));
            Assert.Equal("127.0.0.2", Assert.Single(locos).IPAddress);
            // The layout controller gives one capability row per device, so both rows carry its
            // address.
            Assert.Equal(new[] { "10", "20" }, layouts.Select(c => c.Capability).OrderBy(c => c));
            Assert.All(layouts, c => Assert.Equal("127.0.0.3", c.IPAddress));
            // The sound controller reports one capability, 50, though none is passed to AddSound.
            Assert.Equal("50", Assert.Single(sounds).Capability);
        }

        [Fact]
        public void HeartbeatPostReturnsTheDemandSent()
        {
            _host.AddLoco("127.0.0.2", "Loco1");
            _host.Start();
            var done = new ManualResetEventSlim();
            HeartbeatVM heartbeat = null;
            string replyAddress = null;

            // PostHeartbeat posts the lococab body and hands the parsed HeartbeatVM and the
            // replying address to CompleteDelegate; the reply carries back demand 500.
            new ControllerService(null).QueueTask(new ControllerService.CommTask
            {
                Action = ControllerService.CommAction.PostHeartbeat,
                Path = "/config?command=lococab",
                IPAddress = "127.0.0.2",
                Data = new { data = new { channel = 0, demand = 500, dir = 1, fLghts = 0, rLghts = 0 } },
                CompleteDelegate = (data, ipAddress) => { heartbeat = data as HeartbeatVM; replyAddress = ipAddress; done.Set(); }
            });

            Assert.True(done.Wait(10000));
            Assert.Equal(500, heartbeat.demandSpeed);
            Assert.Equal("127.0.0.2", heartbeat.ipAddress);
            Assert.Equal("127.0.0.2", replyAddress);
        }

        [Fact]
        public void UnansweredAddressReachesTheFailDelegate()
        {
            var done = new ManualResetEventSlim();
            object failed = null;
            var task = new ControllerService.CommTask
            {
                Action = ControllerService.CommAction.GetTunings,
                Path = "/settings?channel=0",
                IPAddress = "127.0.0.9",
                CompleteDelegate = (data, ipAddress) => done.Set(),
                FailDelegate = data => { failed = data; done.Set(); }
            };

            new ControllerService(null).QueueTask(task);

            Assert.True(done.Wait(10000));
            Assert.Same(task, failed);
        }

        [Fact]
        public void TasksForOtherAddressesQueuedTogetherAreAllSent()
        {
            _host.AddLoco("127.0.0.2", "Loco1");
            _host.AddLoco("127.0.0.3", "Loco2");
            _host.Start();
            var service = new ControllerService(null);
            // The count of 2 matches the two tasks queued from the first reply; the first task's
            // own completion does not signal.
            var done = new CountdownEvent(2);
            ControllerService.CommTask Read(ControllerService.CommAction action, string address, string path) =>
                new ControllerService.CommTask { Action = action, Path = path, IPAddress = address, CompleteDelegate = (data, ipAddress) => done.Signal() };

            // Queued from a reply, while the worker is busy, so both are waiting when it looks again.
            var first = Read(ControllerService.CommAction.GetTunings, "127.0.0.2", "/settings?channel=0");
            // This replaces the completion that Read gave the first task, so only the two
            // follow-up tasks count down.
            first.CompleteDelegate = (data, ipAddress) =>
            {
                service.QueueTask(Read(ControllerService.CommAction.GetTunings, "127.0.0.3", "/settings?channel=0"));
                service.QueueTask(Read(ControllerService.CommAction.GetSpeedCalib, "127.0.0.2", "/speedcal?channel=0"));
            };
            service.QueueTask(first);

            Assert.True(done.Wait(10000));
        }

        [Fact]
        public void ATaskWithNoAddressLeavesTheWorkerRunning()
        {
            _host.AddLoco("127.0.0.2", "Loco1");
            _host.Start();
            var service = new ControllerService(null);
            var done = new ManualResetEventSlim();

            // This task has no IPAddress; the task queued behind it completing shows the worker
            // went on past it.
            service.QueueTask(new ControllerService.CommTask { Action = ControllerService.CommAction.PostData, Path = "/config?command=lococab", Data = new { data = new { channel = 0, forward = 1 } } });
            service.QueueTask(new ControllerService.CommTask { Action = ControllerService.CommAction.GetTunings, Path = "/settings?channel=0", IPAddress = "127.0.0.2", CompleteDelegate = (data, ipAddress) => done.Set() });

            Assert.True(done.Wait(10000));
        }
    }
}
