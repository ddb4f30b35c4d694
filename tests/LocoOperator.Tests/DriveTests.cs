using System.Linq;
using Contract;
using Controller;
using DataAccess;
using LocoOperator.Controls;
using Xamarin.Forms;
using Xunit;

namespace LocoOperator.Tests
{
    public class DriveTests
    {
        // Two stored locos on HomeNet, loco 1 picked. New locos drive in switching mode, where
        // throttle 500 is demand 250 (LocoService's translation table).
        private static ControllerDevice[] PickLoco1(AppHarness app)
        {
            // Index 0 of LocoPicker1 is the "Select a loco" placeholder, so index 1 is Loco1.
            var locos = app.StartWithLocos("Loco1", "Loco2");
            app.Screen.Pick("LocoPicker1", 1);
            return locos;
        }

        [Fact]
        public void ADragSetsTheSpeedTheSpeedometerShowsItAndATapStepsIt()
        {
            using (var app = new AppHarness())
            {
                var locos = PickLoco1(app);

                // In switching mode, throttle 500 becomes demand 250.
                app.Screen.Slide("Speed1", 500);
                app.WaitFor(() => locos[0].Demand == 250);
                // The stand-in's heartbeat reports scaleSpeed = demand / 10.
                app.WaitFor(() => app.Find<Speedometer>("Speedometer1").Value == 25);
                // While heartbeats keep arriving, the driving shutter stays hidden.
                Assert.False(app.IsVisible("DrivingShutter1"));

                // The tap lands on the handle's centre, which counts as below it.
                app.Screen.Tap("Speed1");
                // The tap lowers the lever by one step of 10, so 500 becomes 490, and the demand
                // follows to 245, still half the lever value.
                Assert.Equal(490, app.Find<Lever>("Speed1").Value);
                app.WaitFor(() => locos[0].Demand == 245);
            }
        }

        [Fact]
        public void TheSpeedometerShowsKilometresWhenChosenAndTelemetryShowsTheHeartbeatValues()
        {
            using (var app = new AppHarness())
            {
                app.StoreOperatingNetwork();
                var repository = new Repository();
                // Every setting is written back unchanged except LengthUnits, which is set to "1".
                // This happens before Start, so the app reads the new value at launch.
                repository.UpdateSettings(repository.GetSettings().Select(s => s.DisplayName == "LengthUnits" ? new SettingVM { DisplayName = s.DisplayName, Value = "1" } : s).ToList());
                var locos = app.StoreLocos("Loco1");
                app.Start();
                // The picker holds the placeholder plus Loco1 once the stored loco has been
                // loaded.
                app.WaitFor(() => app.Find<Picker>("LocoPicker1").Items.Count == 2);
                app.Screen.Pick("LocoPicker1", 1);
                app.Screen.Slide("Speed1", 500);

                var speedometer = app.Find<Speedometer>("Speedometer1");
                app.WaitFor(() => speedometer.Value > 0);
                // The heartbeat's 25 is converted for display: 25 × 1.609344 ≈ 40.2, with units
                // "KPH" and a dial maximum of 161.
                Assert.Equal((25 * 1.609344, "KPH", 161), (speedometer.Value, speedometer.UnitsText, speedometer.Maximum));
                app.Screen.Tap("Telemetry");
                Assert.True(app.IsVisible("TelemetryView") && !app.IsVisible("SpeedoView"));
                // Telemetry shows the raw heartbeat values, speed 25 and demand 250, without unit
                // conversion.
                Assert.Equal(("25", "250"), (app.Find<Label>("CurSpeed").Text, app.Find<Label>("Demand").Text));
            }
        }

        [Fact]
        public void DirectionLightsAndDriveModeAreStoredAndRestoredWhenTheLocoIsPickedAgain()
        {
            using (var app = new AppHarness())
            {
                var locos = PickLoco1(app);
                // A newly picked loco starts with Forward 0.
                app.WaitFor(() => locos[0].Forward == 0);

                app.Screen.Tap("DirectionBt1");
                app.Screen.Tap("HeadLightBt1");
                app.Screen.Tap("DriveModeBt1");
                // DrivingMode cannot be seen on the device, so the stored controller row is used
                // to check all three settings.
                app.WaitFor(() => locos[0].Forward == 1 && locos[0].HeadLights == 1);
                var stored = new Repository().GetControllerByDisplayName("Loco1");
                Assert.Equal((1, 1, 1), (stored.Forward, stored.FLights, stored.DrivingMode));

                // Releasing the loco returns the picker to the placeholder, and picking it again
                // rebuilds the buttons from the stored row.
                app.Screen.Tap("BreakLink1");
                Assert.Equal(0, app.Find<Picker>("LocoPicker1").SelectedIndex);
                app.Screen.Pick("LocoPicker1", 1);
                Assert.Equal((0, 1, 1), (app.Find<ImageSequenceButton>("DirectionBt1").StateId, app.Find<ImageSequenceButton>("HeadLightBt1").StateId, app.Find<ImageSequenceButton>("DriveModeBt1").StateId));
                // Main-line mode translates throttle 500 to demand 878.
                app.Screen.Slide("Speed1", 500);
                app.WaitFor(() => locos[0].Demand == 878);
            }
        }

        [Fact]
        public void StopBringsTheDemandToZero()
        {
            using (var app = new AppHarness())
            {
                var locos = PickLoco1(app);
                app.Screen.Slide("Speed1", 500);
                app.WaitFor(() => locos[0].Demand == 250);

                // Stop sets the lever to 0 at once; the demand on the device follows
                // asynchronously.
                app.Screen.Tap("StopBt1");

                Assert.Equal(0, app.Find<Lever>("Speed1").Value);
                app.WaitFor(() => locos[0].Demand == 0);
            }
        }

        [Fact]
        public void WhenTheHeartbeatStopsTheShutterShowsAndAfterTheCountdownTheLocoIsStopped()
        {
            using (var app = new AppHarness())
            {
                var locos = PickLoco1(app);
                app.Screen.Slide("Speed1", 500);
                app.WaitFor(() => locos[0].Demand == 250 && !app.IsVisible("DrivingShutter1"));

                locos[0].Stop();
                app.WaitFor(() => app.IsVisible("DrivingShutter1"));
                Assert.Equal("No response from the controller", app.Find<Label>("DrivingShutterMessage1").Text);
                app.WaitFor(() => app.Find<Lever>("Speed1").Value == 0);

                locos[0].Start();
                app.WaitFor(() => locos[0].Demand == 0);
            }
        }

        [Fact]
        public void InDualModeTheSecondLocoIsDrivenIndependently()
        {
            using (var app = new AppHarness())
            {
                var locos = PickLoco1(app);
                // In single mode the second panel's picker is hidden.
                Assert.False(app.IsVisible("LocoPicker2"));

                app.Screen.Tap("SingleDualButton");
                Assert.True(app.IsVisible("LocoPicker2"));
                // Loco 1, driven on the first panel, is not offered on the second.
                Assert.Equal(new[] { "Select a loco (2 available)", "Loco2" }, app.Find<Picker>("LocoPicker2").Items);
                app.Screen.Pick("LocoPicker2", 1);
                app.Screen.Slide("Speed1", 500);
                app.Screen.Slide("Speed2", 300);
                // Panel 2's throttle 300 gives demand 150, so the panels' values reach their own
                // locos.
                app.WaitFor(() => locos[0].Demand == 250 && locos[1].Demand == 150);

                app.Screen.Tap("StopBt2");
                app.WaitFor(() => locos[1].Demand == 0);
                // The 1.5 s pause gives any stray stop time to reach loco 1 before its demand is
                // checked to be still 250.
                app.Screen.Wait(1500);
                Assert.Equal(250, locos[0].Demand);
            }
        }

        [Fact]
        public void WhileTheLocoMovesThePickerDirectionAndReleaseAreLocked()
        {
            using (var app = new AppHarness())
            {
                var locos = PickLoco1(app);
                app.Screen.Slide("Speed1", 500);
                // Waiting for CurSpeed 25 means a heartbeat has reported the loco moving.
                app.WaitFor(() => app.Find<Label>("CurSpeed").Text == "25");
                // True only when the picker, the direction button and the release link are all
                // enabled.
                bool Unlocked() => app.Find<Picker>("LocoPicker1").IsEnabled && app.Find<VisualElement>("DirectionBt1").IsEnabled && app.Find<VisualElement>("BreakLink1").IsEnabled;
                Assert.False(Unlocked());

                app.Screen.Tap("StopBt1");
                app.WaitFor(() => app.Find<Label>("CurSpeed").Text == "0");
                // Once the heartbeat reports speed 0, all three are unlocked again.
                Assert.True(Unlocked());
            }
        }

        [Fact]
        public void InAutoModeATapSetsATargetThatTheDemandRampsTowards()
        {
            using (var app = new AppHarness())
            {
                var locos = PickLoco1(app);
                // AutoDriveButton switches panel 1 to auto mode before the tap.
                app.Screen.Tap("AutoDriveButton");

                // With no tap step the tap sets the target where it lands, the lever's middle.
                app.Screen.Tap("Speed1");
                Assert.Equal(500, app.Find<Lever>("Speed1").Target);
                // The demand climbs by the tap amount's share each heartbeat instead of jumping to 250.
                app.WaitFor(() => locos[0].Demand >= 10);
                // The check takes a range, not an exact value, because the demand is sampled while
                // the ramp is still climbing.
                Assert.InRange(locos[0].Demand, 10, 50);
            }
        }
    }
}
