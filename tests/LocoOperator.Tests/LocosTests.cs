/*
 * Tests the Locos tab: scanning for controllers and storing what is found, the loco details and
 * their pickers, removing one loco or clearing all of them, a scan across controller networks, and
 * refreshing availability by ping. StartWithControllers and ScanAndDone are also used by
 * LayoutTests. Listed reads the controllers list on the UI thread. Stored results are checked
 * through a new Repository for HomeNet.
 */
using System.Collections.Generic;
using System.Linq;
using Contract;
using Contract.Enums;
using Contract.Model;
using Controller;
using DataAccess;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.StandIn;
using Xunit;

namespace LocoOperator.Tests
{
    public class LocosTests
    {
        /// <summary>
        /// Locos at .2 and .3 (the second a DCC one), a layout controller with a switch (channel 1)
        /// and a light (channel 2) at .4 and a sound controller at .5, all installed on HomeNet; the
        /// app started on the Locos tab.
        /// </summary>
        internal static AppHarness StartWithControllers(string selectedNetwork = null)
        {
            var app = new AppHarness();
            // selectedNetwork is passed through; the Remove and Clear tests pass "None", matching
            // their names about settings editing no network.
            app.StoreOperatingNetwork(selectedNetwork: selectedNetwork);
            app.Controllers.AddLoco(app.Address(2), "Loco1").APSSID = "HomeNet";
            app.Controllers.AddLoco(app.Address(3), "Loco2", "WDMI-24").APSSID = "HomeNet";
            app.Controllers.AddLayout(app.Address(4), "Yard", new DeviceCapability(10, 1, "Switch1"), new DeviceCapability(20, 2, "Light1")).APSSID = "HomeNet";
            app.Controllers.AddSound(app.Address(5), "Sounds").APSSID = "HomeNet";
            app.Start();
            app.Screen.Tap("Locos");
            return app;
        }

        /// <summary>Scan, Continue, Done, as the user does; returns once both locos are listed and pinged.</summary>
        internal static void ScanAndDone(AppHarness app)
        {
            // The scan asks for confirmation, and Done only becomes enabled once the scan can be
            // finished.
            app.Screen.Tap("LocoScan");
            app.Answer(true);
            app.WaitFor(() => app.Find<Button>("ScanDone").IsEnabled);
            app.Screen.Tap("ScanContinue");
            app.Screen.Tap("ScanDone");
            WaitForPings(app);
            // Only the two locos are listed; the layout and sound controllers are stored as
            // capabilities instead.
            Assert.Equal(2, Listed(app).Count);
        }

        // Each listed loco's ping answered (or not), and the list shown again after the last.
        private static void WaitForPings(AppHarness app)
        {
            // Requiring Count > 0 stops All from being true on an empty list before the scan's
            // results arrive.
            app.WaitFor(() => Listed(app).Count > 0 && Listed(app).All(c => c.Availability != ControllerAvailability.Unknown));
            // This pause is what gives the last ping's update time to show.
            app.Screen.Wait(300);
        }

        private static List<OnlineCapabilityVM> Listed(AppHarness app)
        {
            // Read on the UI thread; if ItemsSource is null or holds other items, an empty list is
            // returned.
            return Host.Invoke(() => (app.Find<ListView>("ControllersList").ItemsSource as IEnumerable<OnlineCapabilityVM> ?? new OnlineCapabilityVM[0]).ToList());
        }

        [Fact]
        public void ScanWithDoneStoresTheLocosAndTheLayoutAndSoundCapabilities()
        {
            using (var app = StartWithControllers())
            {
                ScanAndDone(app);

                Assert.Equal(new[] { "Loco1", "Loco2" }, Listed(app).Select(c => c.DisplayName));
                Assert.Equal("2", app.Find<Label>("NetLocosCount").Text);
                // NetLayoutCount is 2 because it counts the switch and the light, not the one
                // layout controller.
                Assert.Equal("2", app.Find<Label>("NetLayoutCount").Text);
                Assert.Contains("Sounds", app.Find<Picker>("LocoSoundCapability").Items);
                var repository = new Repository();
                Assert.Equal(2, repository.GetLocoControllers("HomeNet").Count());
                // Stored names carry a suffix after a space, so only the first word is compared.
                Assert.Equal(new[] { "Switch1", "Light1" }, repository.GetLayoutCapabilities("HomeNet").Select(c => c.CapabilityName.Split(' ')[0]));
                Assert.Single(repository.GetSoundCapabilities("HomeNet"));
            }
        }

        [Fact]
        public void DetailsShowTheSelectedLocoAndItsPickersStoreTheChoice()
        {
            using (var app = StartWithControllers())
            {
                ScanAndDone(app);
                // Index 1 is Loco2, the DCC loco at address 3.
                app.Screen.Select("ControllersList", 1);
                app.Screen.Pick("LocoSoundCapability", 1);
                app.Screen.Pick("LocoDccConfig", 1);

                Assert.Equal(app.Address(3), app.Find<Label>("LocoIPAddrs").Text);
                Assert.Equal("WDMI-24", app.Find<Label>("LocoProduct").Text);
                var stored = new Repository().GetLocoControllers("HomeNet").Single(c => c.DisplayName == "Loco2");
                // The stored loco holds the ids of the sound capability and the DCC map that were
                // picked.
                Assert.Equal(((SoundCapabilityVM)app.Find<Picker>("LocoSoundCapability").SelectedItem).CapabilityId, stored.SoundCapabilityId);
                Assert.Equal(((DccConfigM)app.Find<Picker>("LocoDccConfig").SelectedItem).DccConfigGuid, stored.DccConfigGuid);
            }
        }

        [Fact]
        public void RemoveDeletesTheSelectedLocoAfterAskingWhenSettingsEditNoNetwork()
        {
            using (var app = StartWithControllers("None"))
            {
                ScanAndDone(app);
                app.Screen.Select("ControllersList", 1);
                app.Screen.Tap("Remove");
                app.Answer(true);

                app.WaitFor(() => Listed(app).Count == 1);
                Assert.Equal("Loco1", Listed(app).Single().DisplayName);
                // Only the selected Loco2 is deleted, both from the list and from the store.
                Assert.Equal("Loco1", new Repository().GetLocoControllers("HomeNet").Single().DisplayName);
            }
        }

        [Fact]
        public void ClearLocosDeletesThemAllAfterAskingWhenSettingsEditNoNetwork()
        {
            using (var app = StartWithControllers("None"))
            {
                // A consist made before any loco was stored.
                app.Screen.Tap("Consists");
                app.Screen.Tap("NewConsist");
                app.Screen.Tap("Locos");
                ScanAndDone(app);
                app.Screen.Tap("ClearLocos");
                app.Answer(true);

                app.WaitFor(() => app.IsVisible("ControllerNoneMessage"));
                Assert.Empty(Listed(app));
                Assert.Empty(new Repository().GetLocoControllers("HomeNet"));
                // Scanned again, no loco takes the place of the cleared consist.
                ScanAndDone(app);
                // After clearing and scanning again, no consist is stored.
                Assert.Empty(new Repository().GetConsists());
            }
        }

        [Fact]
        public void AScanOfControllerNetworksEndsWhenOneCannotBeJoined()
        {
            using (var app = new AppHarness("HomeNet=secret,ESP_7F=secret"))
            {
                // The scan joins each controller's own network the radio sees without a password;
                // the app itself only ever joins the operating network, out of range here.
                app.StoreOperatingNetwork("ESP_01", netType: NetworkType.ControllerAP);
                app.Start();
                app.Screen.Tap("Locos");
                app.Screen.Tap("LocoScan");
                app.Answer(true);

                // The test passes once ScanContinue shows within 30 s, meaning the scan ended.
                app.WaitFor(() => app.IsVisible("ScanContinue"), 30000);
            }
        }

        [Fact]
        public void RefreshShowsALocoThatDoesNotAnswerItsPingAsUnavailable()
        {
            using (var app = StartWithControllers())
            {
                ScanAndDone(app);
                app.Controllers.Find(app.Address(3)).Stop();
                app.Screen.Tap("Refresh");

                WaitForPings(app);
                // The listed order stays Loco1, then Loco2.
                Assert.Equal(new[] { ControllerAvailability.Available, ControllerAvailability.Unavailable }, Listed(app).Select(c => c.Availability));
            }
        }
    }
}
