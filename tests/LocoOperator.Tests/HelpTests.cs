using Controller;
using LocoOperator.Android;
using Xamarin.Forms.Platform.Android.StandIn;
using Xunit;

namespace LocoOperator.Tests
{
    public class HelpTests
    {
        [Fact]
        public void BackAsksFirstThenStopsTheDrivenLocoAndClosesTheApp()
        {
            using (var app = new AppHarness())
            {
                ControllerDevice loco = app.StartWithLoco();
                app.Screen.Slide("Speed1", 400);
                app.WaitFor(() => loco.Demand > 0);

                app.Screen.Back();
                app.WaitFor(() => Host.PendingAlert != null);
                // Answering no keeps the app running, and after 1.5 s the loco's demand is still
                // above zero.
                app.Screen.Answer(false);
                app.Screen.Wait(1500);
                Assert.False(Host.IsFinished);
                Assert.True(loco.Demand > 0);

                app.Screen.Back();
                app.WaitFor(() => Host.PendingAlert != null);
                // Answering yes both sets the loco's demand to 0 and finishes the app.
                app.Screen.Answer(true);
                app.WaitFor(() => Host.IsFinished && loco.Demand == 0);
            }
        }

        [Fact]
        public void HoldingAButtonShowsItsTooltipOrSaysThereIsNone()
        {
            using (var app = new AppHarness())
            {
                app.StoreOperatingNetwork();
                app.Start();

                app.Screen.Hold("StopBt1");
                Assert.Equal("Stop", Host.PendingAlert.Title);
                Assert.Equal("Stops the locomotive at once.", Host.PendingAlert.Message);
                // The tooltip alert is dismissed so that the next hold raises a fresh one.
                app.Screen.Answer(false);

                // Help has a tooltip title but no text.
                app.Screen.Hold("Help");
                Assert.Equal("Help for Help Not available!", Host.PendingAlert.Message);
            }
        }

        [Fact]
        public void AStartLinkGivesDriverOneItsAddress()
        {
            using (var app = new AppHarness())
            {
                app.StoreOperatingNetwork();
                try
                {
                    app.Start("wfitrxloco://" + app.Address(2));

                    Assert.True(app.IsVisible("DrivingView"));
                    // Reads MainPage's private _locoService1 field by reflection from Host.Page,
                    // to see which address the first driver was given.
                    object locoService1 = typeof(MainPage).GetField("_locoService1", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Host.Page);
                    Assert.Equal(app.Address(2), ((Service.LocoService)locoService1).IpAddress);
                }
                finally
                {
                    // The address is the app process's; the next test's phone starts without one.
                    InfoServiceImplementation.IPAddress = null;
                }
            }
        }
    }
}
