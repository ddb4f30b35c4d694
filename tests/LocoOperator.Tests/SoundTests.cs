/*
 * Checks sound through an AppHarness with simulated controllers and a Speaker that records play
 * and stop lines. The tests cover the local pack's range, cyclic and manual sounds, a chosen pack
 * surviving a restart, dual mode, the layout of a DCC loco's buttons, and speed and manual sounds
 * sent to a sound controller found by a scan. The helpers chain the usual steps: store the
 * operating network and Loco1 and write the pack before app.Start, choose the pack on the Locos
 * tab, then pick Loco1 on the Loco tab to drive.
 */
using System;
using System.IO;
using System.Linq;
using Common;
using Controller;
using DataAccess;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.StandIn;
using Xunit;

namespace LocoOperator.Tests
{
    public class SoundTests
    {
        // Loco1 at .2 with the test pack in Downloads.
        private static ControllerDevice StoreLocoWithPack(AppHarness app)
        {
            // Loco1 answers at host 2 of the harness's network.
            ControllerDevice loco = app.Controllers.AddLoco(app.Address(2), "Loco1");
            loco.APSSID = "HomeNet";
            // The operating network is stored before the loco that belongs to it.
            app.StoreOperatingNetwork();
            app.StoreLoco(loco);
            SoundPack.Write(Path.Combine(Phone.Downloads, "steam.ssp"));
            return loco;
        }

        // On the Locos tab, gives Loco1 (selected first) the pack's schedule.
        private static void ChoosePack(AppHarness app)
        {
            app.Screen.Tap("Locos");
            // Index 1 is "Steam schedule", the first entry after "None".
            app.Screen.Pick("LocoSoundPack", 1);
        }

        private static ControllerDevice AddSoundController(AppHarness app)
        {
            // The sound controller is only added to the simulated network; the app learns of it
            // only through Scan.
            ControllerDevice sound = app.Controllers.AddSound(app.Address(3), "Sounds");
            sound.APSSID = "HomeNet";
            return sound;
        }

        private static void PickLoco1(AppHarness app)
        {
            app.Screen.Tap("Loco");
            app.PickLoco1();
        }

        // Scans HomeNet from the Locos tab and stores what it found.
        private static void Scan(AppHarness app)
        {
            app.Screen.Tap("Locos");
            app.Screen.Tap("LocoScan");
            // The scan starts with a question, and its results show once ScanContinue becomes
            // visible.
            app.WaitFor(() => Host.PendingAlert != null);
            app.Screen.Answer(true);
            app.WaitFor(() => app.IsVisible("ScanContinue"));
            app.Screen.Tap("ScanContinue");
            app.Screen.Tap("ScanDone");
        }

        /// <summary>
        /// This builds the full path in the form the speaker reports it.
        /// </summary>
        private static string Downloaded(string file) => Path.Combine(Phone.Downloads, file);

        [Fact]
        public void TheRangeSoundPlaysWhileTheScaleSpeedIsInItsRange()
        {
            using (var app = new AppHarness())
            using (var speaker = new Speaker())
            {
                StoreLocoWithPack(app);
                app.Start();
                ChoosePack(app);
                PickLoco1(app);

                // The slide brings the scale speed into horn.wav's range of 20 to 200, as the wait
                // for its play line shows.
                app.Screen.Slide("Speed1", 600);
                app.WaitFor(() => speaker.Heard.Contains("play " + Downloaded("horn.wav")));
                // The cyclic sound on the same channel gives way to the range sound playing.
                app.Screen.Wait(2500);
                // Over 2.5 s, chuff.wav is never played, even though its range of 20 to 1000 also
                // takes in that speed.
                Assert.DoesNotContain("chuff.wav", speaker.Heard);
                // Stopping takes the speed out of the range, so horn.wav stops.
                app.Screen.Tap("StopBt1");
                app.WaitFor(() => speaker.Heard.Contains("stop " + Downloaded("horn.wav")));
            }
        }

        [Fact]
        public void ThePackChosenForALocoIsKeptAfterARestartAndItsManualButtonPlaysItsSound()
        {
            using (var app = new AppHarness())
            using (var speaker = new Speaker())
            {
                StoreLocoWithPack(app);
                app.Start();
                ChoosePack(app);

                // This restarts the app on the same HOME, so the choice shown below must come from
                // storage.
                Host.Reset();
                Host.Invoke(() => Forms.Init(global::Android.App.Application.Context, null));
                app.Screen.Start();
                app.Screen.Tap("Locos");
                Assert.Equal(new[] { "None", "Steam schedule", "Électrique" }, app.Find<Picker>("LocoSoundPack").Items);
                // Index 1, the steam schedule, is still selected.
                Assert.Equal(1, app.Find<Picker>("LocoSoundPack").SelectedIndex);
                PickLoco1(app);

                app.Screen.Tap("Bell");
                Assert.Contains("play " + Downloaded("bell.wav"), speaker.Heard);
            }
        }

        [Fact]
        public void InDualModeEachLocosManualButtonPlaysFromItsOwnSchedule()
        {
            using (var app = new AppHarness())
            using (var speaker = new Speaker())
            {
                StoreLocoWithPack(app);
                app.StoreLoco(app.Controllers.AddLoco(app.Address(3), "Loco2"));
                app.Start();
                ChoosePack(app);
                app.Screen.Select("ControllersList", 1);
                // The second controller, Loco2, gets "Électrique", whose only manual sound is
                // Horn.
                app.Screen.Pick("LocoSoundPack", 2);
                PickLoco1(app);
                app.Screen.Tap("SingleDualButton");
                // Horn exists only in Loco2's schedule and Bell only in Loco1's, so hearing both
                // shows each loco's buttons playing from its own schedule.
                app.Screen.Pick("LocoPicker2", 1);

                app.Screen.Tap("Horn");
                Assert.Contains("play " + Downloaded("horn.wav"), speaker.Heard);
                app.Screen.Tap("Bell");
                Assert.Contains("play " + Downloaded("bell.wav"), speaker.Heard);
            }
        }

        [Fact]
        public void ADccLocosSoundButtonsTakeTheirOwnCellsBeforeItsFunctionButtons()
        {
            using (var app = new AppHarness())
            {
                app.StoreOperatingNetwork();
                // The built-in DCC map has five function buttons.
                app.StoreLoco(app.Controllers.AddLoco(app.Address(2), "Loco1", "WFD-1"), DccTests.StandardMap);
                SoundPack.Write(Downloaded("steam.ssp"));
                app.Start();
                ChoosePack(app);
                PickLoco1(app);

                // The grid is read through Host.Invoke, the same route Forms.Init takes.
                var cells = Host.Invoke(() => app.Find<Grid>("SpecialButtons1").Children.Select(b => (Grid.GetRow(b), Grid.GetColumn(b))).ToArray());
                // Five function buttons plus the schedule's one manual sound, Bell, make six
                // buttons, so six distinct cells mean none of them share a cell.
                Assert.Equal(6, cells.Distinct().Count());
            }
        }

        [Fact]
        public void TheLocosSoundControllerGetsTheSpeedAndTheManualSound()
        {
            using (var app = new AppHarness())
            {
                StoreLocoWithPack(app);
                ControllerDevice sound = AddSoundController(app);
                app.Start();
                // The pack chosen first stays through the scan and the sound controller's choice.
                ChoosePack(app);
                Scan(app);
                // Index 1 is the sound controller that the scan found.
                app.Screen.Pick("LocoSoundCapability", 1);
                PickLoco1(app);

                app.Screen.Slide("Speed1", 600);
                // The speed reaches the sound controller as a positive ScaleSpeedKH_1.
                app.WaitFor(() => sound.SoundValue(StateVariables.ScaleSpeedKH_1) > 0);
                app.Screen.Tap("Bell");
                // The pack's manual initiator has an empty signal GUID.
                app.WaitFor(() => sound.SoundValue(Guid.Empty.ToString("N").ToUpper()) == 1);
            }
        }

        [Fact]
        public void TheSoundFlyoutListsTheScannedControllersManualSoundsAndSendsThem()
        {
            using (var app = new AppHarness())
            {
                app.StoreOperatingNetwork();
                ControllerDevice sound = AddSoundController(app);
                app.Start();
                Scan(app);
                // The scanned controller's three manual sounds must be stored under HomeNet before
                // the flyout can list them.
                app.WaitFor(() => new Repository().GetManualScheduledSounds("HomeNet").Count() == 3);
                app.Screen.Tap("Loco");
                app.Screen.Tap("SoundFlyoutButton");
                app.WaitFor(() => app.IsVisible("SoundView"));

                Assert.Equal(new[] { "Horn", "Bell", "Whistle" }, app.Find<Grid>("SoundButtonsGrid").Children.OfType<Button>().Select(b => b.Text));
                // Each is sent off when listed. Horn plays once (ItrFlags 1): each tap sends 1.
                // Bell (ItrFlags 0) toggles.
                app.WaitFor(() => sound.SoundSelections.Count == 3);
                string horn = sound.ScheduledSounds[0].SignalUuid, bell = sound.ScheduledSounds[1].SignalUuid;
                // Each tap waits for the selection count to grow, so every send is recorded before
                // the next tap.
                foreach (string name in new[] { "Horn", "Horn", "Bell", "Bell" })
                {
                    int sent = sound.SoundSelections.Count;
                    app.Screen.Tap(name);
                    app.WaitFor(() => sound.SoundSelections.Count > sent);
                }
                // The first value for each sound is the 0 sent when it was listed, and the later
                // values come from the two taps.
                Assert.Equal(new[] { 0, 1, 1 }, sound.SoundSelections.Where(s => s.Name == horn).Select(s => s.Value));
                Assert.Equal(new[] { 0, 1, 0 }, sound.SoundSelections.Where(s => s.Name == bell).Select(s => s.Value));
            }
        }
    }
}
