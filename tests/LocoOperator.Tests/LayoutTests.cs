/*
 * Tests the layout flyout on the drive tab, which shows the layout controller's capabilities as
 * grid rows of name and state. OpenFlyout reuses LocosTests' setup and scan, and Rows reads the
 * grid on the UI thread through Host.Invoke. The tests cover filtering by category, sending a
 * state from an attribute button and seeing the poll reflect the device, renaming a capability in
 * edit mode, and clearing the stored layout controllers.
 */
using System.Linq;
using DataAccess;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.StandIn;
using Xunit;

namespace LocoOperator.Tests
{
    public class LayoutTests
    {
        /// <summary>
        /// The controllers of LocosTests found by a scan, then the layout flyout opened on the Drive
        /// tab; returns once the first poll has shown the switch's and the light's states.
        /// </summary>
        private static AppHarness OpenFlyout()
        {
            // The yard controller at address 4 holds Switch1 on channel 1 and Light1 on channel 2.
            var app = LocosTests.StartWithControllers();
            LocosTests.ScanAndDone(app);
            app.Screen.Tap("Loco");
            app.Screen.Tap("LayoutFlyoutButton");
            // The states come from a poll, so the rows are awaited rather than read straight after
            // the tap.
            app.WaitFor(() => Rows(app).SequenceEqual(new[] { "Switch1 (Ch1)|Closed", "Light1 (Ch2)|Off" }));
            return app;
        }

        // The texts of LayoutControlGrid's visible children, row by row ("Switch1 (Ch1)|Closed").
        private static string[] Rows(AppHarness app)
        {
            // Hidden children are skipped, and each row's cells are joined with "|". A cell's text
            // is taken from a Label, an Entry or a Button, tried in that order.
            return Host.Invoke(() => app.Find<Grid>("LayoutControlGrid").Children.Where(v => v.IsVisible)
                .GroupBy(Grid.GetRow).Select(r => string.Join("|", r.Select(v => (v as Label)?.Text ?? (v as Entry)?.Text ?? ((Button)v).Text))).ToArray());
        }

        [Fact]
        public void TheCategoryButtonsListTheirCapabilitiesAndAllListsEvery()
        {
            using (var app = OpenFlyout())
            {
                app.Screen.Tap("Light");
                Assert.Equal(new[] { "Light1 (Ch2)|Off" }, Rows(app));
                // The grid keeps one row definition, so filtering rebuilds the rows rather than
                // hiding them.
                Assert.Single(app.Find<Grid>("LayoutControlGrid").RowDefinitions);

                app.Screen.Tap("All");
                Assert.Equal(new[] { "Switch1 (Ch1)|Closed", "Light1 (Ch2)|Off" }, Rows(app));
                Assert.Equal(2, app.Find<Grid>("LayoutControlGrid").RowDefinitions.Count);
            }
        }

        [Fact]
        public void AnAttributeButtonSendsTheNextStateAndThePollShowsTheDevicesState()
        {
            using (var app = OpenFlyout())
            {
                var yard = app.Controllers.Find(app.Address(4));
                app.Screen.Tap("Closed");
                // Tapping "Closed" sends the next state: the yard's channel 1 "thrown" value
                // becomes 2, and the row reads Thrwn.
                app.WaitFor(() => yard.LayoutValue(1, "thrown") == 2);
                Assert.Equal("Switch1 (Ch1)|Thrwn", Rows(app)[0]);

                // Changing the value on the device alone brings back "Closed" through the next
                // poll.
                yard.SetLayoutValue(1, "thrown", 1);
                app.WaitFor(() => Rows(app)[0] == "Switch1 (Ch1)|Closed");
            }
        }

        [Fact]
        public void EditRenamesACapabilityOnTheDeviceAndInTheStore()
        {
            using (var app = OpenFlyout())
            {
                app.Screen.Tap("Edit");
                // In edit mode, each name is shown as an Entry, found here by its current text.
                var entry = Host.Invoke(() => app.Find<Grid>("LayoutControlGrid").Children.OfType<Entry>().Single(e => e.Text == "Light1 (Ch2)"));
                // Typed as the Launcher types into an Entry: focus, text, focus lost.
                Host.Invoke(() =>
                {
                    entry.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                    entry.SetValueFromRenderer(InputView.TextProperty, "Porch");
                    entry.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                });

                // The new name reaches both the yard's channel 2 and the stored layout
                // capabilities.
                app.WaitFor(() => (string)app.Controllers.Find(app.Address(4)).LayoutChannel(2)["name"] == "Porch");
                Assert.Contains("Porch", new Repository().GetLayoutCapabilities("HomeNet").Select(c => c.CapabilityName));
                app.Screen.Tap("Done");
                // After Done, row 1 shows the new name with its state.
                Assert.Equal("Porch|Off", Rows(app)[1]);
            }
        }

        [Fact]
        public void ClearRemovesTheLayoutControllersAfterAsking()
        {
            using (var app = OpenFlyout())
            {
                app.Screen.Tap("Clear");
                // Confirms the Clear prompt; the grid then empties and nothing stays stored for
                // HomeNet.
                app.Answer(true);

                app.WaitFor(() => Rows(app).Length == 0);
                Assert.Empty(new Repository().GetLayoutCapabilities("HomeNet"));
            }
        }
    }
}
