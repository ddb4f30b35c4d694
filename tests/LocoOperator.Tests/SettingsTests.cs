/*
 * Drives the Settings screen through an AppHarness. Each test gives the radio its networks, stores
 * networks with StartOnSettings so the app opens on Settings, then taps, types and picks controls
 * by name, and checks both the controls and what the Repository stored. Questions are answered
 * with app.Answer, and Host.PendingAlert shows the one waiting. The tests cover scanning, editing
 * and forgetting a network, choosing the operating and home networks, the operating settings and
 * their effect on the driving controls, refusing a bad subnet, and the question asked when leaving
 * with unsaved changes.
 */
using System.Linq;
using Contract;
using Contract.Enums;
using DataAccess;
using LocoOperator.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.StandIn;
using Xunit;

namespace LocoOperator.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Stores the networks as the first run's discovery does (HomeNet a home network, ESP_01 a
        /// controller's own) and starts the app, which opens Settings as no operating network is
        /// stored yet. Nothing is sent on these 192.168 networks: no controller is stored on them.
        /// </summary>
        private static Repository StartOnSettings(AppHarness app, params string[] ssids)
        {
            // The test keeps this instance to read back what the app stores.
            var repository = new Repository();
            // For example, "ESP_01" becomes 192.168.4 with ControllerAP, and "HomeNet" becomes
            // 192.168.0 with InfrastructureAP. Both get hosts 2 to 20.
            repository.InsertNewLocoControllerNets(ssids.Select(s => new ControllerNetVM
            {
                DisplayName = s, SSID = s, Subnet3 = 192, Subnet2 = 168, Subnet1 = s.StartsWith("ESP") ? 4 : 0,
                StartIP = 2, EndIP = 20, NetType = s.StartsWith("ESP") ? NetworkType.ControllerAP : NetworkType.InfrastructureAP
            }).ToArray());
            app.Start();
            Assert.True(app.IsVisible("SettingsView"));
            return repository;
        }

        /// <summary>
        /// Single fails if no setting, or more than one, has the name.
        /// </summary>
        private static string Setting(Repository repository, string name) => repository.GetSettings().Single(s => s.DisplayName == name).Value;

        [Fact]
        public void NetScanStoresTheNetworksTheRadioSeesWithTheirTypes()
        {
            // The radio sees three networks, but only HomeNet is stored before the scan.
            using (var app = new AppHarness("HomeNet=secret,ESP_01,wftrx_NetStatus_Controller_05"))
            {
                var repository = StartOnSettings(app, "HomeNet");
                // The network controls are on the second Settings page.
                app.Screen.Tap("SettingsPage2Button");
                app.Screen.Tap("NetScan");
                // Accepting the scan's question lets it run.
                app.Answer(true);

                // "None" heads the picker. The test waits because the scanned networks appear some
                // time after the answer.
                app.WaitFor(() => app.Find<Picker>("NetworkPicker").Items.SequenceEqual(new[] { "None", "HomeNet", "ESP_01", "wftrx_NetStatus_Controller_05" }));
                var esp = repository.GetLocoControllerNets().Single(n => n.SSID == "ESP_01");
                // The scanned ESP_01 is stored with Subnet1 4 and the single host 1 to 1, not with
                // the range of 2 to 20 that StartOnSettings gives.
                Assert.Equal((NetworkType.ControllerAP, 4, 1, 1), (esp.NetType, esp.Subnet1, esp.StartIP, esp.EndIP));
                // A software controller's SSID ends in its subnet.
                Assert.Equal(5, repository.GetLocoControllerNets().Single(n => n.SSID.StartsWith("wftrx")).Subnet1);
                Assert.Equal(NetworkType.InfrastructureAP, repository.GetLocoControllerNets().Single(n => n.SSID == "HomeNet").NetType);
            }
        }

        [Fact]
        public void AnEditedNetworkIsShownAgainAfterARestartOnceThePrivacyQuestionIsAccepted()
        {
            using (var app = new AppHarness("HomeNet=secret,ESP_01"))
            {
                StartOnSettings(app, "HomeNet", "ESP_01");
                app.Screen.Tap("SettingsPage2Button");
                // Index 1 is HomeNet, because index 0 of this picker is "None".
                app.Screen.Pick("NetworkPicker", 1);
                // The SA fields hold the subnet parts; the final check reads SA3, SA2 and SA1 back
                // as 192, 168 and the 5 typed here.
                app.Screen.Type("SA1", "5");
                app.Screen.Type("StartIP", "3");
                app.Screen.Type("EndIP", "12");
                app.Screen.Type("WifiPassword", "secret");
                app.Screen.Tap("SaveSettingsButton");
                // Saving asks the Privacy question first, and "Settings Saved" follows only after
                // it is accepted.
                Assert.Equal("Privacy", Host.PendingAlert.Title);
                app.Answer(true);
                Assert.Equal("Settings Saved", Host.PendingAlert.Title);
                app.Answer(false);

                // Resetting the host and running Forms.Init and Screen.Start again restarts the
                // app on the same HOME, so the values checked below must come from storage.
                Host.Reset();
                Host.Invoke(() => Forms.Init(global::Android.App.Application.Context, null));
                app.Screen.Start();
                app.Screen.Tap("Settings");
                app.Screen.Tap("SettingsPage2Button");

                Assert.Equal("HomeNet", ((ControllerNetVM)app.Find<Picker>("NetworkPicker").SelectedItem).SSID);
                Assert.Equal(new[] { "192", "168", "5", "3", "12", "secret" }, new[] { "SA3", "SA2", "SA1", "StartIP", "EndIP", "WifiPassword" }.Select(n => app.Find<Entry>(n).Text));
                // The type picker's index is cast to NetworkType, so its entries follow the enum's
                // order.
                Assert.Equal(NetworkType.InfrastructureAP, (NetworkType)app.Find<Picker>("NetworkTypePicker").SelectedIndex);
            }
        }

        [Fact]
        public void AForgottenNetworkIsDroppedOnSaveAndThePickersAreFilledAgain()
        {
            using (var app = new AppHarness("HomeNet=secret,ESP_01"))
            {
                var repository = StartOnSettings(app, "HomeNet", "ESP_01");
                app.Screen.Tap("SettingsPage2Button");
                // Index 2 is ESP_01, after "None" and HomeNet.
                app.Screen.Pick("NetworkPicker", 2);
                app.Screen.Tap("ForgetNetwork");
                app.Answer(true);
                // The short wait gives the picker time to drop the forgotten network.
                app.Screen.Wait(100);
                Assert.DoesNotContain("ESP_01", app.Find<Picker>("NetworkPicker").Items);

                // Forgetting removes the network only from the picker; the check below shows that
                // saving is what removes it from storage.
                app.Screen.Tap("SaveSettingsButton");

                Assert.Equal(new[] { "HomeNet" }, repository.GetLocoControllerNets().Select(n => n.SSID));
                Assert.Empty(Host.Errors);
                // After the refill, the type picker holds 5 entries and the network picker holds
                // "None" plus the one network left.
                Assert.Equal(5, app.Find<Picker>("NetworkTypePicker").Items.Count);
                Assert.Equal(new[] { "None", "HomeNet" }, app.Find<Picker>("NetworkPicker").Items);
            }
        }

        [Fact]
        public void ChoosingTheOperatingNetworkReloadsItsControllersAndTheHomeNetworkIsSaved()
        {
            using (var app = new AppHarness("HomeNet=secret,ESP_01"))
            {
                // Cafe is stored but is not among the networks the radio sees.
                var repository = StartOnSettings(app, "HomeNet", "ESP_01", "Cafe");
                // Loco1 is stored on ESP_01 after the app has started, so it can only reach
                // LocoPicker1 when choosing that network reloads its controllers.
                repository.UpdateLocoControllers(new[] { new CapabilityVM { DisplayName = "Loco1", Capability = "21", MacAddress = "02:00:00:00:00:09", IPAddress = app.Address(9), SSid = "ESP_01", APSSID = "ESP_01", APNetType = NetworkType.ControllerAP } });
                // Unlike NetworkPicker, this picker lists the stored networks with no "None"
                // entry.
                Assert.Equal(new[] { "HomeNet", "ESP_01", "Cafe" }, app.Find<Picker>("OperatingNetworkPicker").Items);

                app.Screen.Pick("OperatingNetworkPicker", 1);
                app.WaitFor(() => app.Find<Picker>("LocoPicker1").Items.Contains("Loco1"));
                // The stored HomeNetwork of Cafe shows that index 1 in this picker is Cafe, while
                // the same index picked ESP_01 above.
                app.Screen.Pick("HomeNetworkPicker", 1);
                app.Screen.Tap("SaveSettingsButton");

                Assert.Equal(("ESP_01", "Cafe"), (Setting(repository, "OperatingNetwork"), Setting(repository, "HomeNetwork")));
            }
        }

        [Fact]
        public void OperatingSettingsAreSavedAndKilometresShowOnTheSpeedometers()
        {
            using (var app = new AppHarness("HomeNet=secret,ESP_01"))
            {
                var repository = StartOnSettings(app, "HomeNet", "ESP_01");
                app.Screen.Tap("SettingsPage2Button");
                // Page 2 is open, so page 1 is hidden; the next tap swaps them.
                Assert.False(app.IsVisible("SettingsPage1"));
                app.Screen.Tap("SettingsPage1Button");
                Assert.True(app.IsVisible("SettingsPage1") && !app.IsVisible("SettingsPage2"));
                app.Screen.Type("TapAmount", "25");
                // Index 1 is stored as LengthUnits "1" and switches the speedometers to KPH.
                app.Screen.Pick("MilesKmPicker", 1);
                app.Screen.Type("LocoTimeout", "2000");
                app.Screen.Tap("SaveSettingsButton");

                var speedometer = app.Find<Speedometer>("Speedometer1");
                Assert.Equal(("KPH", 161.0), (speedometer.UnitsText, speedometer.Maximum));
                // The saved tap amount of 25 becomes the speed lever's TapDelta.
                Assert.Equal(25, app.Find<Lever>("Speed1").TapDelta);
                Assert.Equal(("25", "1", "2000"), (Setting(repository, "Tap Amount"), Setting(repository, "LengthUnits"), Setting(repository, "LocoTimeout")));
            }
        }

        [Fact]
        public void ASubnetNotBeginningWith192Or10IsRefusedAndNothingIsStored()
        {
            using (var app = new AppHarness("HomeNet=secret,ESP_01"))
            {
                var repository = StartOnSettings(app, "HomeNet", "ESP_01");
                app.Screen.Tap("SettingsPage2Button");
                app.Screen.Pick("NetworkPicker", 1);
                // SA3 is set to 300, which breaks the rule reported below, while SA1 gets an
                // ordinary 7.
                app.Screen.Type("SA3", "300");
                app.Screen.Type("SA1", "7");
                app.Screen.Tap("SaveSettingsButton");

                Assert.Equal("Subnet address must begin with 192 or 10", app.Find<Label>("SettingsError").Text);
                Assert.Equal(Color.Red, app.Find<Entry>("SA3").BackgroundColor);
                // No alert is pending, so the save stopped before the Privacy question.
                Assert.Null(Host.PendingAlert);
                // HomeNet keeps the 192 and 0 that StartOnSettings gave it, so even the valid SA1
                // of 7 was not stored.
                Assert.Equal((192, 0), repository.GetLocoControllerNets().Where(n => n.SSID == "HomeNet").Select(n => (n.Subnet3, n.Subnet1)).Single());
            }
        }

        [Fact]
        public void LeavingWithUnsavedChangesAsksFirst()
        {
            using (var app = new AppHarness("HomeNet=secret,ESP_01"))
            {
                StartOnSettings(app, "HomeNet", "ESP_01");
                // The change is typed but not saved, and the Loco tab is tapped at once.
                app.Screen.Type("TapAmount", "20");
                app.Screen.Tap("Loco");
                app.WaitFor(() => Host.PendingAlert != null);
                Assert.Equal("Unsaved Changes", Host.PendingAlert.Title);
                // Declining keeps the app on Settings; accepting it the second time moves on to
                // the driving view.
                app.Answer(false);
                app.Screen.Wait(100);
                Assert.True(app.IsVisible("SettingsView"));

                app.Screen.Tap("Loco");
                app.Answer(true);
                app.WaitFor(() => app.IsVisible("DrivingView"));
            }
        }
    }
}
