using System.Collections.Generic;
using LocoOperator.Controls;
using Xamarin.Forms;
using Xunit;

namespace LocoOperator.Tests
{
    /// <summary>
    /// The project's own controls, touched through their renderers' native views as the Launcher
    /// touches them.
    /// </summary>
    public class ControlTests
    {
        [Fact]
        public void ImageButtonTapAndLongPressReachTheirHandlers()
        {
            using (var app = new AppHarness())
            {
                app.StoreOperatingNetwork();
                app.Start();

                app.Screen.Tap("Help");
                // A tap on Help shows HelpView; a long press on Loco raises the alert titled
                // TT_DRIVE_TITLE, which Show prints as alert "…".
                app.Screen.Hold("Loco");

                Assert.True(app.IsVisible("HelpView"));
                Assert.Contains("alert \"" + LocoOperator.Properties.Resources.TT_DRIVE_TITLE + "\"", app.Screen.Show());
            }
        }

        [Fact]
        public void ImageSequenceButtonTapAdvancesItsState()
        {
            using (var app = new AppHarness())
            {
                app.StoreOperatingNetwork();
                app.Start();

                // One tap leaves StateId at 1, and in that state LocoPicker2 is shown.
                app.Screen.Tap("SingleDualButton");

                Assert.Equal(1, app.Find<ImageSequenceButton>("SingleDualButton").StateId);
                Assert.True(app.IsVisible("LocoPicker2"));
            }
        }

        [Fact]
        public void LeverDragSetsItsValueAndTapMovesTheTargetByTapDelta()
        {
            using (var app = new AppHarness())
            {
                app.StartWithLoco();
                var lever = app.Find<Lever>("Speed1");
                var taps = new List<double>();
                lever.Tap += (sender, e) => taps.Add(e.NewValue);

                // StartWithLoco stored Tap Amount as 10, so the slide to 200 and one tap give 200
                // + 10 = 210.
                app.Screen.Slide("Speed1", 200);
                app.Screen.Tap("Speed1");

                // The tap lands above the handle, so the lever and its target step up by the tap amount.
                Assert.Equal(210, lever.Value);
                Assert.Equal(new double[] { 210 }, taps);
            }
        }
    }
}
