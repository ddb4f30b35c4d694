using System.Linq;
using Controller;
using DataAccess;
using LocoOperator.Controls;
using Xamarin.Forms;
using Xunit;

namespace LocoOperator.Tests
{
    public class ConsistTests
    {
        // Two stored locos; on the Consists tab a new consist gets both, the second reversed, and
        // is renamed "Freight". The second member stays selected.
        private static ControllerDevice[] BuildFreight(AppHarness app)
        {
            // StartWithLocos waits until LocoPicker1 lists both locos, so the Consists tab has
            // them before the taps begin.
            var locos = app.StartWithLocos("Loco1", "Loco2");
            app.Screen.Tap("Consists");
            app.Screen.Tap("NewConsist");
            app.Screen.Tap("AddLoco");
            app.Screen.Tap("AddLoco");
            // Selecting index 1 makes Loco2 the member whose panel the direction tap changes.
            app.Screen.Select("ConsistLocos", 1);
            app.Screen.Tap("ConsistLocoDirection");
            app.Screen.Type("ConsistName", "Freight");
            app.Screen.Tap("UpdateName");
            // UpdateName raises an alert, which is declined here; the tests still find the consist
            // named Freight.
            app.Screen.Answer(false);
            return locos;
        }

        /// <summary>
        /// Cast&lt;dynamic&gt; binds DisplayName at run time, so an item type without that property
        /// throws here instead of failing to compile.
        /// </summary>
        private static string[] Names(AppHarness app, string list) =>
            app.Find<ListView>(list).ItemsSource.Cast<dynamic>().Select(d => (string)d.DisplayName).ToArray();

        [Fact]
        public void BuildingAConsistAddsTheLocosAndRenamesIt()
        {
            using (var app = new AppHarness())
            {
                BuildFreight(app);

                Assert.Equal(new[] { "Freight" }, Names(app, "ConsistsList"));
                Assert.Equal(new[] { "Loco1", "Loco2" }, Names(app, "ConsistLocos"));
                // Both stored locos are now members, so the list of locos that can still be added
                // is empty.
                Assert.Empty(Names(app, "LocosList"));
                Assert.Equal("Freight", new Repository().GetConsists().Single().DisplayName);
                // With no loco left to add, AddLoco stays off when the tab is shown again.
                app.Screen.Tap("Loco");
                app.Screen.Tap("Consists");
                Assert.False(app.Find<VisualElement>("AddLoco").IsEnabled);
            }
        }

        [Fact]
        public void AMemberChangeIsStoredAndShownWhenTheMemberIsSelected()
        {
            using (var app = new AppHarness())
            {
                BuildFreight(app);

                // Two taps up and one down leave Loco2's range-3 delta one step up, which the
                // later checks show as 5.
                app.Screen.Tap("ConsistLocoRange3DeltaUp");
                app.Screen.Tap("ConsistLocoRange3DeltaUp");
                app.Screen.Tap("ConsistLocoRange3DeltaDn");
                app.Screen.Tap("ConsistLocoCoupled");
                // ConsistLocoForward moves the selected member up the order, so Loco2 now comes
                // before Loco1.
                app.Screen.Tap("ConsistLocoForward");
                Assert.Equal(new[] { "Loco2", "Loco1" }, Names(app, "ConsistLocos"));
                app.Screen.Select("ConsistLocos", 1);
                // Loco1, now second, keeps direction state 0 and a range-3 delta of 0.
                Assert.Equal(("Loco1", 0, "0"), (app.Find<Label>("ConsistLocoName").Text, app.Find<ImageSequenceButton>("ConsistLocoDirection").StateId, app.Find<Label>("ConsistLocoRange3Delta").Text));
                app.Screen.Select("ConsistLocos", 0);
                // Loco2 shows direction state 1 from its reversal in BuildFreight, and the delta 5
                // set above.
                Assert.Equal(("Loco2", 1, "5"), (app.Find<Label>("ConsistLocoName").Text, app.Find<ImageSequenceButton>("ConsistLocoDirection").StateId, app.Find<Label>("ConsistLocoRange3Delta").Text));

                // Backward moves Loco2 back to second place, so its stored row has SequenceNumber
                // 2, Forward false from the reversal, Coupled true from the coupled tap and delta
                // 5.
                app.Screen.Tap("ConsistLocoBackward");
                var members = new Repository().GetConsistMembersByConsistId(new Repository().GetConsists().Single().DrivableId);
                var loco2 = members.Single(m => m.DisplayName == "Loco2");
                Assert.Equal((2, false, true, 5), (loco2.SequenceNumber, loco2.Forward, loco2.Coupled, loco2.Range3DeltaSpeed));
            }
        }

        [Fact]
        public void RemovingAMemberAndDeletingTheConsistAskFirst()
        {
            using (var app = new AppHarness())
            {
                BuildFreight(app);

                // The declined remove keeps both members; the accepted one drops the selected
                // Loco2, which goes back to LocosList.
                app.Screen.Tap("ConsistLocoRemove");
                app.Screen.Answer(false);
                Assert.Equal(2, Names(app, "ConsistLocos").Length);
                app.Screen.Tap("ConsistLocoRemove");
                app.Screen.Answer(true);
                Assert.Equal(new[] { "Loco1" }, Names(app, "ConsistLocos"));
                Assert.Equal(new[] { "Loco2" }, Names(app, "LocosList"));

                app.Screen.Tap("DeleteConsist");
                app.Screen.Answer(true);
                // The wait lets the deletion finish before the repository is read.
                app.WaitFor(() => app.IsVisible("ConsistNoneMessage"));
                Assert.Empty(new Repository().GetConsists());
            }
        }

        [Fact]
        public void TheMemberPanelShowsOnlyForAMemberOfTheSelectedConsist()
        {
            using (var app = new AppHarness())
            {
                // With one loco, the member panel shows only once that loco is added, and it hides
                // again when the consist is deleted.
                app.StartWithLocos("Loco1");
                app.Screen.Tap("Consists");
                Assert.False(app.IsVisible("ConsistLocoDetails"));
                app.Screen.Tap("NewConsist");
                app.Screen.Tap("AddLoco");
                Assert.True(app.IsVisible("ConsistLocoDetails"));

                app.Screen.Tap("DeleteConsist");
                app.Screen.Answer(true);
                app.WaitFor(() => app.IsVisible("ConsistNoneMessage"));
                Assert.False(app.IsVisible("ConsistLocoDetails"));
            }
        }

        [Fact]
        public void DrivingAConsistSendsEachMemberItsDemandWithItsDirectionAndRangeDelta()
        {
            using (var app = new AppHarness())
            {
                var locos = BuildFreight(app);
                // Throttle 500 in the consist's main-line mode is demand 878, in range 4 (801-900).
                app.Screen.Tap("ConsistLocoRange4DeltaUp");

                app.Screen.Tap("Loco");
                var picker = app.Find<Picker>("LocoPicker1");
                // The picker lists the consist by name next to the locos, so its index is looked
                // up.
                app.Screen.Pick("LocoPicker1", picker.Items.IndexOf("Freight"));
                app.Screen.Slide("Speed1", 500);
                // Loco1 gets the plain demand 878; Loco2 gets 883, which is 878 plus the one
                // range-4 step up.
                app.WaitFor(() => locos[0].Demand == 878 && locos[1].Demand == 883);
                // Forward is 1 for Loco1 and 0 for Loco2, which was reversed in BuildFreight.
                Assert.Equal((1, 0), (locos[0].Forward, locos[1].Forward));

                // While it is driven, the consists can't be edited.
                app.Screen.Tap("Consists");
                // DoesNotContain with a predicate fails if any of the named controls is enabled.
                Assert.DoesNotContain(new[] { "NewConsist", "DeleteConsist", "ConsistLocoDirection", "ConsistLocoRemove" }, n => app.Find<VisualElement>(n).IsEnabled);
            }
        }

        [Fact]
        public void WhenAMemberStopsAnsweringTheShutterShowsAndTheConsistIsStopped()
        {
            using (var app = new AppHarness())
            {
                var locos = BuildFreight(app);
                app.Screen.Tap("Loco");
                app.Screen.Pick("LocoPicker1", app.Find<Picker>("LocoPicker1").Items.IndexOf("Freight"));
                app.Screen.Slide("Speed1", 500);
                // Waiting for the shutter to be hidden as well proves the consist was answering
                // before a member is stopped.
                app.WaitFor(() => locos[0].Demand == 878 && !app.IsVisible("DrivingShutter1"));

                locos[1].Stop();
                app.WaitFor(() => app.IsVisible("DrivingShutter1"));
                Assert.Equal("No response from the controller", app.Find<Label>("DrivingShutterMessage1").Text);
                app.WaitFor(() => locos[0].Demand == 0 && app.Find<Lever>("Speed1").Value == 0);
            }
        }
    }
}
