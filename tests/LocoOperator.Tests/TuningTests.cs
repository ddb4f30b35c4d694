/*
 * These xUnit tests drive the app's Tuning tab through AppHarness against a simulated
 * ControllerDevice. They tap and type on the screen, then check both the labels and what the
 * device recorded in Settings, SpeedCalib, its counters and its Wi-Fi fields. Each test starts the
 * app with a loco and opens the tab through OpenTuning before acting. Rejected input is proven by
 * waiting a fixed time and then counting settings posts, because a request that never comes can't
 * be awaited. Alerts are read from Host.PendingAlert and answered with Screen.Answer.
 */
using System.Linq;
using Contract;
using Contract.Enums;
using Controller;
using DataAccess;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.StandIn;
using Xunit;

namespace LocoOperator.Tests
{
    /// <summary>The Tuning tab for the loco picked in single mode.</summary>
    public class TuningTests
    {
        /// <summary>
        /// Taps the tab and blocks until LowProp shows the expected text, so later assertions see
        /// values read from the loco. The default "40" is the value LowProp shows when a test does
        /// not change loPropTerm; a test that changes it passes its own value, as the
        /// factory-restore test does with "77".
        /// </summary>
        private static void OpenTuning(AppHarness app, string lowProp = "40")
        {
            app.Screen.Tap("Tuning");
            app.WaitFor(() => app.Find<Label>("LowProp").Text == lowProp);
        }

        /// <summary>
        /// Counts every request whose path contains "command=settings", whether it came from a
        /// single apply or from apply-all.
        /// </summary>
        private static int SettingsPosts(ControllerDevice device) => device.Requests.Count(r => r.Path.Contains("command=settings"));

        /// <summary>
        /// The null-conditional means that while no alert is pending, the wait simply keeps
        /// polling.
        /// </summary>
        private static void WaitForAlert(AppHarness app, string title) => app.WaitFor(() => Host.PendingAlert?.Title == title);

        [Fact]
        public void OpeningTheTabShowsTheSettingsAndSpeedCalibrationTheLocoReports()
        {
            using (var app = new AppHarness())
            {
                // Mass is changed on the device before the tab opens, so "44" on page 2 can only
                // come from reading the loco.
                ControllerDevice device = app.StartWithLoco();
                device.SetSetting("mass", 44);
                OpenTuning(app);

                Assert.Equal("20", app.Find<Label>("HighProp").Text);
                Assert.Equal("2000", app.Find<Label>("CurrentLim").Text);
                app.Screen.Tap("TuningPage2Button");
                Assert.Equal("44", app.Find<Label>("Momentum").Text);
                Assert.Equal("1002", app.Find<Label>("SerialNumber").Text);
                Assert.Equal("1.0.0", app.Find<Label>("FirmwareVersion").Text);
                Assert.Equal("No", app.Find<Label>("Reversed").Text);
                app.Screen.Tap("TuningPage3Button");
                // Awaited rather than asserted at once, so the test passes even if the speed
                // calibration arrives after page 3 is shown.
                app.WaitFor(() => app.Find<Label>("SpeedCal3").Text == "210");
            }
        }

        [Fact]
        public void ApplyingOneValueSendsItAndShowsTheValueReadBack()
        {
            using (var app = new AppHarness())
            {
                ControllerDevice device = app.StartWithLoco();
                OpenTuning(app);
                app.Screen.Tap("TuningPage2Button");
                app.Screen.Type("MomentumNew", "30");
                app.Screen.Tap("MomentumApply");

                // The label changes only once the value has been read back from the device, not
                // when the entry is typed.
                app.WaitFor(() => app.Find<Label>("Momentum").Text == "30");
                Assert.Equal(30, (int)device.Settings["mass"]);
                // A successful apply clears the entry, so an apply-all that follows will not send
                // 30 again.
                Assert.Equal("", app.Find<Entry>("MomentumNew").Text);
            }
        }

        [Fact]
        public void AValueFailingTheCheckShowsTheErrorAndSendsNothing()
        {
            using (var app = new AppHarness())
            {
                ControllerDevice device = app.StartWithLoco();
                OpenTuning(app);
                app.Screen.Tap("TuningPage2Button");
                app.Screen.Type("MomentumNew", "abc");
                app.Screen.Tap("MomentumApply");

                Assert.Equal("Invalid Value - must be integer.", app.Find<Label>("TuningError").Text);
                Assert.Equal(Color.Red, app.Find<Entry>("MomentumNew").BackgroundColor);
                // Waiting a second gives any stray post time to arrive before the count of zero is
                // checked.
                app.Screen.Wait(1000);
                Assert.Equal(0, SettingsPosts(device));
                // 50 is the mass the device starts with, since this test never sets it.
                Assert.Equal(50, (int)device.Settings["mass"]);
            }
        }

        [Fact]
        public void ADccLocosEnabledChannelsAreBoundedByTheChannelsItReports()
        {
            using (var app = new AppHarness())
            {
                // "WFD-1" makes the loco a DCC one, so page 1 is hidden and the DCC channel fields
                // are shown instead.
                ControllerDevice device = app.StartWithLoco("WFD-1");
                app.Screen.Tap("Tuning");
                app.WaitFor(() => app.Find<Label>("DccAvailChan").Text == "4");
                Assert.False(app.IsVisible("TuningPage1"));
                app.Screen.Type("DccEnChanNew", "5");
                app.Screen.Tap("DccEnChanApply");
                // The device reports 4 available channels, so 5 is out of the range 1 to 4 and is
                // rejected before anything is sent.
                Assert.Equal("Invalid Value - must be integer, 1 to Max Channels", app.Find<Label>("TuningError").Text);

                app.Screen.Type("DccEnChanNew", "2");
                app.Screen.Tap("DccEnChanApply");
                app.WaitFor(() => app.Find<Label>("DccEnChan").Text == "2");
                Assert.Equal(2, (int)device.Settings["dcEnabChan"]);
                // A single post in total shows that the rejected 5 sent nothing and only the 2
                // went out.
                Assert.Equal(1, SettingsPosts(device));
            }
        }

        [Fact]
        public void ASpeedCalibrationPointIsSentAndShown()
        {
            using (var app = new AppHarness())
            {
                ControllerDevice device = app.StartWithLoco();
                OpenTuning(app);
                app.Screen.Tap("TuningPage3Button");
                app.Screen.Type("SpeedCal3New", "250");
                app.Screen.Tap("SpeedCal3Apply");

                app.WaitFor(() => app.Find<Label>("SpeedCal3").Text == "250");
                Assert.Equal(250, device.SpeedCalib[3]);
                // Point 4 still holds 280, so only the point that was applied changes.
                Assert.Equal(280, device.SpeedCalib[4]);
            }
        }

        [Fact]
        public void ApplyAllSendsEveryFilledValueOnlyWhenAllPassTheCheck()
        {
            using (var app = new AppHarness())
            {
                ControllerDevice device = app.StartWithLoco();
                OpenTuning(app);
                app.Screen.Type("LowPropNew", "41");
                app.Screen.Tap("TuningPage2Button");
                app.Screen.Type("MomentumNew", "x");
                app.Screen.Tap("TuningPage3Button");
                app.Screen.Type("SpeedCal5New", "360");
                app.Screen.Tap("ApplyAllButton");
                // Momentum "x" fails the check, so apply-all stops the whole batch. LowProp 41 and
                // SpeedCal5 360 are held back as well, and point 5 stays at 350.
                Assert.Equal("There are errors!", app.Find<Label>("TuningError").Text);
                app.Screen.Wait(1000);
                Assert.Equal(0, SettingsPosts(device));
                Assert.Equal(350, device.SpeedCalib[5]);

                app.Screen.Tap("TuningPage2Button");
                app.Screen.Type("MomentumNew", "31");
                // The entries for LowProp and SpeedCal5 still hold 41 and 360 after the failed
                // attempt, so only Momentum needs retyping.
                app.Screen.Tap("ApplyAllButton");
                app.WaitFor(() => app.Find<Label>("Momentum").Text == "31" && app.Find<Label>("SpeedCal5").Text == "360");
                Assert.Equal(41, (int)device.Settings["loPropTerm"]);
                // HighProp was left empty, so propTerm keeps 20 and point 6 keeps 420. This shows
                // that only filled fields are sent.
                Assert.Equal(20, (int)device.Settings["propTerm"]);
                Assert.Equal((360, 420), (device.SpeedCalib[5], device.SpeedCalib[6]));
            }
        }

        [Fact]
        public void UnsavedTuningsAskBeforeLeavingUntilMadePermanent()
        {
            using (var app = new AppHarness())
            {
                ControllerDevice device = app.StartWithLoco();
                OpenTuning(app);
                app.Screen.Type("LowPropNew", "41");
                app.Screen.Tap("LowPropApply");
                app.WaitFor(() => app.Find<Label>("LowProp").Text == "41");

                app.Screen.Tap("Loco");
                WaitForAlert(app, "Tuning Not Permanent");
                // Declining the leave prompt keeps the user on TuningView.
                app.Screen.Answer(false);
                Assert.True(app.IsVisible("TuningView"));

                app.Screen.Tap("MakePermanentButton");
                WaitForAlert(app, "Make Tuning Permanent");
                app.Screen.Answer(true);
                // Confirming the save increments SaveFlashCount. After that, leaving gives no
                // prompt and goes straight to DrivingView.
                app.WaitFor(() => device.SaveFlashCount == 1);
                app.Screen.Tap("Loco");
                Assert.True(app.IsVisible("DrivingView"));
                Assert.Null(Host.PendingAlert);
            }
        }

        [Fact]
        public void OnALocosOwnNetworkStationModeSendsTheHomeNetworkAlsoWhenItHasNoPassword()
        {
            using (var app = new AppHarness("ESP_01"))
            {
                // The home network as the first run's discovery stores it, open, with no password;
                // the loco's own access point, where the phone reaches it at .1, is operated on.
                new Repository().InsertNewLocoControllerNets(new[] { new ControllerNetVM { DisplayName = "HomeNet", SSID = "HomeNet", NetType = NetworkType.InfrastructureAP, Subnet3 = 127, Subnet2 = 0, Subnet1 = app.Subnet, StartIP = 2, EndIP = 6 } });
                // The loco is operated on its own access point, ESP_01, and HomeNet is the home
                // network, stored with no password.
                app.StoreOperatingNetwork("ESP_01", "None", NetworkType.ControllerAP, "HomeNet");
                // The loco is reached at .1 on its access point, here 127.0.0.1.
                ControllerDevice device = app.Controllers.AddLoco("127.0.0.1", "Loco1");
                app.StoreLoco(device, apssid: "ESP_01");
                app.Start();
                app.PickLoco1();
                OpenTuning(app);
                app.Screen.Tap("TuningPage2Button");
                // The SSID entry is prefilled with the home network's name.
                Assert.Equal("HomeNet", app.Find<Entry>("SSIDNew").Text);

                app.Screen.Tap("SSIDApply");
                WaitForAlert(app, "Set Controller Station Mode");
                app.Screen.Answer(true);
                app.WaitFor(() => device.WifiSsid == "HomeNet");
                // With no stored password, an empty string is sent rather than the request being
                // skipped.
                Assert.Equal("", device.WifiPassword);
            }
        }

        [Fact]
        public void RestoreFactoryAsksThenResetsTheLoco()
        {
            using (var app = new AppHarness())
            {
                ControllerDevice device = app.StartWithLoco();
                // loPropTerm is raised to 77 first, so the drop back to 40 proves that the reset
                // happened and that the tab re-read the loco's values.
                device.SetSetting("loPropTerm", 77);
                OpenTuning(app, "77");
                app.Screen.Tap("RestoreFactoryButton");
                WaitForAlert(app, "Restore Factory Settings");
                app.Screen.Answer(true);

                app.WaitFor(() => app.Find<Label>("LowProp").Text == "40");
                Assert.Equal(1, device.RestoreFactoryCount);
            }
        }
    }
}
