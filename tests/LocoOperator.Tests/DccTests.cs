using System;
using System.IO;
using System.Linq;
using Contract;
using Controller;
using DataAccess;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.StandIn;
using Xunit;

namespace LocoOperator.Tests
{
    /// <summary>A DCC loco: function buttons from its DCC map, and the DCC keypad.</summary>
    public class DccTests
    {
        // The built-in map (Configs/Standard.dcg): F1 Bell latching, F2 Horn momentary.
        internal static readonly Guid StandardMap = new Guid("119D801611F3447EB870FD235D134471");

        /// <summary>
        /// Taps each named control in the order given, with no wait between taps; a sequence that
        /// must let the app settle part-way is split into two calls, as in EnterDirectMode.
        /// </summary>
        private static void Keys(AppHarness app, params string[] names)
        {
            foreach (string name in names)
                app.Screen.Tap(name);
        }

        /// <summary>
        /// Opens the first loco's keypad (Dcc1), switches it to direct CV mode, then keys address 2
        /// and 9, which the tests below read back as CV 29.
        /// </summary>
        private static void EnterDirectMode(AppHarness app)
        {
            Keys(app, "Dcc1", "DccDRCVButton");
            // The address keys are tapped only after the CV write button has been enabled, so that
            // they are entered once direct mode is ready.
            app.WaitFor(() => app.Find<Button>("DccCVWButton").IsEnabled);
            Keys(app, "DccAddrs", "Dcc2Button", "Dcc9Button");
        }

        [Fact]
        public void AFunctionButtonSendsItsFunctionLatchingWhereTheMapSays()
        {
            using (var app = new AppHarness())
            {
                ControllerDevice device = app.StartWithLoco("WFD-1", StandardMap);
                app.Screen.Tap("Bell");
                // Bell latches: one tap sends 81 and turns its text red.
                app.WaitFor(() => device.LastDccValues == "81");
                Assert.Equal(Color.Red, app.Find<Button>("Bell").TextColor);
                // The keypad's F1 key shows the same latched state as the named Bell button; the
                // second Dcc1 tap leaves the keypad before the named Horn button is used.
                Keys(app, "Dcc1");
                Assert.Equal(Color.Red, app.Find<Button>("Dcc1Button").TextColor);
                Keys(app, "Dcc1");

                app.Screen.Tap("Horn");
                // Horn is momentary: a tap sends 83 and then returns to 81. The wait therefore
                // checks the history for 83 and the last value for 81, and the text stays black
                // because nothing stays latched.
                app.WaitFor(() => device.DccValues.Contains("83") && device.LastDccValues == "81");
                Assert.Equal(Color.Black, app.Find<Button>("Horn").TextColor);
                app.Screen.Tap("Bell");
                // A second tap on the latched Bell releases it: 80 is sent and the text goes back
                // to black.
                app.WaitFor(() => device.LastDccValues == "80");
                Assert.Equal(Color.Black, app.Find<Button>("Bell").TextColor);
            }
        }

        [Fact]
        public void AMapInDownloadsIsOfferedOnTheLocosTabAndGivesItsButtons()
        {
            using (var app = new AppHarness())
            {
                // The map is written into the phone's Downloads before Start. The picker lists it
                // as VendorName-ProductName, "Müller-Steam", after None and the built-in map.
                File.WriteAllText(Path.Combine(Phone.Downloads, "mine.dcg"), "<DccConfigM><DccConfigUuid>0123456789ABCDEF0123456789ABCDEF</DccConfigUuid><ProductName>Steam</ProductName><VendorName>Müller</VendorName>" +
                    "<Functions><DccFunctionM><DisplayName>Whistle</DisplayName><DccFunction>2</DccFunction><IsSpecial>true</IsSpecial></DccFunctionM></Functions></DccConfigM>");
                app.StoreOperatingNetwork();
                app.StoreLoco(app.Controllers.AddLoco(app.Address(2), "Loco1", "WFD-1"));
                app.Start();
                app.Screen.Tap("Locos");
                Picker maps = app.Find<Picker>("LocoDccConfig");
                Assert.Equal(new[] { "None", "Standard-Sound Decoder", "Müller-Steam" }, maps.Items);

                // Picking index 2 gives Loco1 the downloaded map, so the drive tab shows its only
                // function, Whistle, and not the standard map's Bell.
                app.Screen.Pick("LocoDccConfig", 2);
                app.Screen.Tap("Loco");
                app.PickLoco1();
                Assert.NotNull(app.Find<Button>("Whistle"));
                Assert.Null(app.Find<Button>("Bell"));
            }
        }

        [Fact]
        public void DirectModeStartsProgrammingOnTheLocoAndLeavingItRestartsTheTrack()
        {
            using (var app = new AppHarness())
            {
                ControllerDevice device = app.StartWithLoco("WFD-1", StandardMap);
                EnterDirectMode(app);
                // Entering direct mode records two commands of type 1 on the device, and the
                // operations-mode CV button is disabled while direct mode is active.
                Assert.Equal(new[] { 1, 1 }, device.DccCommands);
                Assert.False(app.Find<Button>("DccOPCVButton").IsEnabled);
                Assert.Equal("29", app.Find<Label>("DccNumber1").Text);

                // A second tap on the direct-mode button leaves that mode; a total of four
                // commands means two more were sent on the way out, after which operations mode is
                // offered again.
                app.Screen.Tap("DccDRCVButton");
                app.WaitFor(() => device.DccCommands.Count == 4);
                Assert.True(app.Find<Button>("DccOPCVButton").IsEnabled);

                // F10 offsets the digit keys by ten: key 2 sends F12 (group F9-F12, "A8").
                Keys(app, "DccFn10Button", "Dcc2Button");
                app.WaitFor(() => device.LastDccValues == "A8");
                app.Screen.Tap("DccExitButton");
                Assert.False(app.IsVisible("DccView"));
            }
        }

        [Fact]
        public void CvWriteInDirectModeReachesTheLoco()
        {
            using (var app = new AppHarness())
            {
                ControllerDevice device = app.StartWithLoco("WFD-1", StandardMap);
                EnterDirectMode(app);
                // DccData moves entry to the value field, keys 3 and 4 make 34, and CVW asks for
                // confirmation naming both the value and the CV keyed earlier.
                Keys(app, "DccData", "Dcc3Button", "Dcc4Button", "DccCVWButton");
                app.WaitFor(() => Host.PendingAlert != null);
                Assert.Equal("Write the value 34 to CV 29?", Host.PendingAlert.Message);
                app.Screen.Answer(true);

                app.WaitFor(() => device.Cv(29) == 34);
                app.WaitFor(() => app.Find<Button>("DccOPCVButton").IsEnabled);
            }
        }

        [Fact]
        public void AnAccessoryAddressIsSentAsItsBoardAndPair()
        {
            using (var app = new AppHarness())
            {
                ControllerDevice device = app.StartWithLoco("WFD-1", StandardMap);
                // Accessory 4 is the last pair of board 1.
                Keys(app, "Dcc1", "DccSWButton", "DccAddrs", "Dcc4Button", "DccCVWButton");
                // DccSWButton puts the keypad into accessory addressing and DccCVWButton sends;
                // the wait compares the whole value that the device received last.
                app.WaitFor(() => device.LastDccValues == "81FE7F");
            }
        }

        [Fact]
        public void TheSecondLocosKeysSendItsFunctionsToIt()
        {
            using (var app = new AppHarness())
            {
                var locos = app.StartWithLocos("Loco1", "Loco2");
                app.Screen.Pick("LocoPicker1", 1);
                app.Screen.Tap("SingleDualButton");
                // In dual mode the second picker leaves out the loco already driven on panel 1, so
                // its index 1 is Loco2.
                app.Screen.Pick("LocoPicker2", 1);
                // Dcc2 opens the second panel's keypad, and its key 1 sends F1 to Loco2 alone.
                Keys(app, "Dcc2", "Dcc1Button");

                app.WaitFor(() => locos[1].DccValues.Contains("81"));
                Assert.DoesNotContain("81", locos[0].DccValues);
            }
        }

        [Fact]
        public void CvReadShowsTheValueTheLocoReturns()
        {
            using (var app = new AppHarness())
            {
                ControllerDevice device = app.StartWithLoco("WFD-1", StandardMap);
                device.SetCv(29, 38);
                EnterDirectMode(app);
                // The stand-in takes the mode commands ({"cmd":1}) as reads of CV 1 too; let a
                // heartbeat carry that answer away first, as the time a user takes would.
                app.Screen.Wait(1500);
                app.Screen.Tap("DccCVRButton");

                // The value read appears in DccNumber2, and the device's command list includes the
                // CV number 29.
                app.WaitFor(() => app.Find<Label>("DccNumber2").Text == "38");
                Assert.Contains(29, device.DccCommands);
            }
        }
    }
}
