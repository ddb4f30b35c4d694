/*
 * Two start-up tests that run the app through AppHarness on a fresh phone and check which page it
 * opens on: Install page one with no stored network, and the Drive view once an operating network
 * is stored.
 */
using Xamarin.Forms;
using Xunit;

namespace LocoOperator.Tests
{
    public class AppTests
    {
        [Fact]
        public void WithNoStoredNetworkTheAppShowsInstallPageOne()
        {
            using (var app = new AppHarness())
            {
                app.Start();

                Assert.True(app.IsVisible("InstallerP1"));
                Assert.False(app.IsVisible("DrivingView"));
                Assert.Contains("InstallP1SetupHmNetButton", app.Screen.Show());
            }
        }

        [Fact]
        public void WithAnOperatingNetworkAndNoControllerTheAppShowsDriveWithAnEmptyPicker()
        {
            using (var app = new AppHarness())
            {
                app.StoreOperatingNetwork();
                app.Start();

                Assert.True(app.IsVisible("DrivingView"));
                Assert.False(app.IsVisible("InstallView"));
                // LocoPicker1 is filled after start-up, so the test waits for a first entry; with
                // no loco stored, that one entry reports zero available.
                app.WaitFor(() => app.Find<Picker>("LocoPicker1").Items.Count > 0);
                Assert.Contains("(0 available)", Assert.Single(app.Find<Picker>("LocoPicker1").Items));
            }
        }
    }
}
