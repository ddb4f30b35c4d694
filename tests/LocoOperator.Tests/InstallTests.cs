using System.Linq;
using Contract;
using Controller;
using DataAccess;
using Xamarin.Forms;
using Xunit;

namespace LocoOperator.Tests
{
    public class InstallTests
    {
        /// <summary>
        /// A new phone that sees HomeNet and ESP_01, and a loco whose own access point is ESP_01:
        /// the phone reaches it at 127.0.0.1 on ESP_01, and at address 2 of the harness's subnet
        /// on the home network. Walks P1 -> P2 -> P3, giving HomeNet that subnet and range 2-4,
        /// and waits until P4 lists the loco.
        /// </summary>
        private static ControllerDevice WalkToP4(AppHarness app)
        {
            // The "+" joins the two addresses the loco answers on, one for each network.
            var loco = app.Controllers.AddLoco(app.Address(2) + "+127.0.0.1", "Loco1");
            loco.SSid = "ESP_01";
            app.Start();
            app.Screen.Tap("InstallP1SetupHmNetButton");
            // P2 offers HomeNet alone, even though the radio also sees ESP_01.
            Assert.Equal(new[] { "HomeNet" }, app.Find<ListView>("InstallerP2NetworksList").ItemsSource.Cast<ControllerNetVM>().Select(n => n.SSID));
            app.Screen.Select("InstallerP2NetworksList", 0);
            app.Screen.Tap("InstallP2NextButton");
            Assert.Equal("HomeNet", app.Find<Label>("InstallP3HomeNetSsid").Text);
            // The subnet is typed from the highest octet down, giving 127.0.<Subnet>, and the last
            // address of the range is 4.
            app.Screen.Type("InstallP3HomeNetSubnet3", "127");
            app.Screen.Type("InstallP3HomeNetSubnet2", "0");
            app.Screen.Type("InstallP3HomeNetSubnet1", app.Subnet.ToString());
            app.Screen.Type("InstallP3IPLast", "4");
            app.Screen.Type("InstallP3HomeNetPassword", "secret");
            app.Screen.Tap("InstallP3NextButton");
            app.WaitFor(() => app.Find<Button>("InstallP4InstallButton").IsEnabled, 30000);
            return loco;
        }

        [Fact]
        public void TheHomeNetworkPathStoresHomeNetAndP4ListsTheControllerNotOnIt()
        {
            using (var app = new AppHarness("HomeNet=secret,ESP_01"))
            {
                WalkToP4(app);

                Assert.Equal(new[] { "Loco1" }, app.Find<ListView>("InstallerP4CapabilityList").ItemsSource.Cast<CapabilityVM>().Select(c => c.DisplayName));
                // The report says the loco has no home net yet, which is why P4 lists it.
                Assert.Contains("Home net: NONE", app.Find<Editor>("ProgressReport").Text);
                var repository = new Repository();
                // Both the HomeNetwork and OperatingNetwork settings now name HomeNet.
                Assert.Equal(new[] { "HomeNet", "HomeNet" }, repository.GetSettings().Where(s => s.DisplayName == "HomeNetwork" || s.DisplayName == "OperatingNetwork").Select(s => s.Value));
                var home = repository.GetLocoControllerNets().Single(n => n.SSID == "HomeNet");
                Assert.Equal((127, 0, app.Subnet, 4, "secret"), (home.Subnet3, home.Subnet2, home.Subnet1, home.EndIP, home.Password));
            }
        }

        [Fact]
        public void InstallSendsHomeNetToTheControllerWhichP5ThenScansAndDrives()
        {
            using (var app = new AppHarness("HomeNet=secret,ESP_01"))
            {
                var loco = WalkToP4(app);
                app.Screen.Tap("InstallP4InstallButton");
                app.WaitFor(() => app.IsVisible("InstallP4RecheckButton"), 30000);

                Assert.Equal(("HomeNet", "secret"), (loco.WifiSsid, loco.WifiPassword));
                Assert.Empty(app.Find<ListView>("InstallerP4CapabilityList").ItemsSource.Cast<object>());
                Assert.Contains("Home net configured.", app.Find<Editor>("ProgressReport").Text);

                app.Screen.Tap("InstallP4NextButton");
                app.Screen.Tap("InstallP5ScanButton");
                // Confirms the prompt that the scan raises.
                app.Answer(true);
                app.WaitFor(() => app.Find<Button>("ScanDone").IsEnabled, 30000);
                app.Screen.Tap("ScanContinue");
                app.Screen.Tap("ScanDone");
                Assert.True(app.IsVisible("InstallP5FinishButton"));
                // The scan found the one loco.
                Assert.Equal("1", app.Find<Label>("InstallP5NumberFound").Text);

                // The drive picker offers the loco once its ping has answered.
                app.WaitFor(() => app.Find<Picker>("LocoPicker1").Items.Count == 2);
                app.Screen.Tap("InstallP5DriveButton");
                Assert.True(app.IsVisible("DrivingView"));
                var picker = app.Find<Picker>("LocoPicker1");
                // Drive opens with Loco1 already picked, at index 1 after the placeholder.
                Assert.Equal((1, "Loco1"), (picker.SelectedIndex, picker.Items[1]));
            }
        }

        [Fact]
        public void SettingUpAHomeNetworkWhenTheRadioSeesNoneOffersNothingToChoose()
        {
            using (var app = new AppHarness("ESP_01"))
            {
                app.Start();
                app.Screen.Tap("InstallP1SetupHmNetButton");

                Assert.True(app.IsVisible("InstallerP2"));
                // The list is empty, so Next stays disabled and P3 cannot be reached.
                Assert.Empty(app.Find<ListView>("InstallerP2NetworksList").ItemsSource.Cast<object>());
                Assert.False(app.Find<Button>("InstallP2NextButton").IsEnabled);
            }
        }

        [Fact]
        public void SkippingTheHomeNetworkWithNoWifiLeadsToP5WithTheNoneNetworkStored()
        {
            using (var app = new AppHarness(""))
            {
                app.Start();
                app.Screen.Tap("InstallP1SkipHmNetButton");

                Assert.True(app.IsVisible("InstallerP5"));
                // With no Wi-Fi, P5 finds nothing and does not offer Drive.
                Assert.Equal(("0", false), (app.Find<Label>("InstallP5NumberFound").Text, app.Find<Button>("InstallP5DriveButton").IsEnabled));
                Assert.Equal("None", new Repository().GetSettings().Single(s => s.DisplayName == "OperatingNetwork").Value);
                app.Screen.Tap("InstallP5CancelButton");
                // Cancel on P5 goes to the settings view.
                Assert.True(app.IsVisible("SettingsView"));
            }
        }
    }
}
