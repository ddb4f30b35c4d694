/*
 * Handles the main page's consist editing and controller list. Consist member buttons take a
 * ConsistMemberLocoVM from their CommandParameter, change it, save it through _repository and
 * refresh the consist view. Speed-offset and direction changes also refresh the current drivable.
 * LoadControllers rebuilds _capabilities from the repository for the operating network's SSID,
 * then checks each controller's availability on a background task and posts every UI change to the
 * main thread; capabilityCount is the shared countdown that tells those callbacks when the last
 * result has arrived. A scan runs DoScan, then a confirmation alert, then ScanTask: the list and
 * driving controls are disabled, FindLocoControllers reports progress, and its results replace
 * _capabilities and are kept in the _new fields for ScanComplete. Destructive actions ask first
 * through DisplayAlertOnMainThread, with one callback for yes and one for no.
 */
namespace LocoOperator
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Contract;
    using Contract.Enums;
    using Contract.Interface;
    using Contract.Model;
    using Contract.ServiceModel;
    using DataAccess;
    using LocoOperator.Service;
    using Newtonsoft.Json;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Convert = System.Convert;

    /// <summary>
    /// Locos view.
    /// </summary>
    public partial class MainPage
    {
        /// <summary>
        /// Invoked when the Consist Loco Coupled values changes.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument object.</param>
        public void OnConsistLocoCoupled(object sender, EventArgs e)
        {
            // Only an ImageSequenceButton can drive this handler; any other sender, or null, gives
            // null here and the generic exception below.
            var button = sender as LocoOperator.Controls.ImageSequenceButton;
            if (button == null)
            {
                throw new Exception("Internal Error");
            }

            // The button's CommandParameter carries the consist member of the row it sits in, so
            // the handler needs no lookup.
            var member = button.CommandParameter as ConsistMemberLocoVM;
            if (member == null)
            {
                throw new Exception("Internal Error");
            }

            // State 0 of the sequence button means coupled and any other state means uncoupled.
            // The member is saved before the consist view is refreshed, and unlike the direction
            // and speed handlers no drivable refresh follows.
            member.Coupled = button.StateId == 0;
            _repository.UpdateConsistMember(member);
            this.UpdateConsistDetails();
        }

        /// <summary>
        /// Delta Up button clicked for range 1.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument object.</param>
        public void OnConsistLocoRange1DeltaUp(object sender, EventArgs e)
        {
            // The type test uses the sender directly rather than the cast result; both reject the
            // same inputs, because the cast gives null exactly when the test fails.
            var button = sender as LocoOperator.Controls.ImageButton;
            if (!(sender is LocoOperator.Controls.ImageButton))
            {
                throw new Exception("Internal Error");
            }

            // The member whose offset changes comes from the button, and a missing parameter is
            // treated as an internal error.
            var cm = button.CommandParameter as ConsistMemberLocoVM;
            if (cm == null)
            {
                throw new Exception("Internal Error");
            }

            // Each press moves the range 1 offset by a fixed step of 5. For example, 10 becomes
            // 15, and this method applies no upper limit.
            cm.Range1DeltaSpeed += 5;
            // The order is: save the member, refresh the consist details, refresh the current
            // drivable, and then run the speed-1 handler with this button as sender so the speed
            // logic runs again with the new offset.
            _repository.UpdateConsistMember(cm);
            this.UpdateConsistDetails();
            this.UpdateCurrentDrivable();
            this.OnSpeed1ValueChanged(sender, e);
        }

        /// <summary>
        /// Delta Down button clicked for range 1.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument object.</param>
        public void OnConsistLocoRange1DeltaDn(object sender, EventArgs e)
        {
            // The same sender check as the up handler; only ImageButton senders are accepted.
            var button = sender as LocoOperator.Controls.ImageButton;
            if (!(sender is LocoOperator.Controls.ImageButton))
            {
                throw new Exception("Internal Error");
            }

            var cm = button.CommandParameter as ConsistMemberLocoVM;
            if (cm == null)
            {
                throw new Exception("Internal Error");
            }

            // Each press lowers the range 1 offset by 5. For example, 15 becomes 10 and 0 becomes
            // -5, since no lower limit is applied here.
            cm.Range1DeltaSpeed -= 5;
            _repository.UpdateConsistMember(cm);
            this.UpdateConsistDetails();
            this.UpdateCurrentDrivable();
            // Like every range handler in this file, this re-runs OnSpeed1ValueChanged, not a
            // handler specific to the range.
            this.OnSpeed1ValueChanged(sender, e);
        }

        /// <summary>
        /// Delta Up button clicked for range 2.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument object.</param>
        public void OnConsistLocoRange2DeltaUp(object sender, EventArgs e)
        {
            // The range 2 handlers repeat the range 1 pattern and differ only in the field they
            // change.
            var button = sender as LocoOperator.Controls.ImageButton;
            if (!(sender is LocoOperator.Controls.ImageButton))
            {
                throw new Exception("Internal Error");
            }

            var cm = button.CommandParameter as ConsistMemberLocoVM;
            if (cm == null)
            {
                throw new Exception("Internal Error");
            }

            // The range 2 offset rises by 5 per press; 20 becomes 25.
            cm.Range2DeltaSpeed += 5;
            _repository.UpdateConsistMember(cm);
            this.UpdateConsistDetails();
            this.UpdateCurrentDrivable();
            // The speed-1 handler runs last so that it sees the saved and refreshed member.
            this.OnSpeed1ValueChanged(sender, e);
        }

        /// <summary>
        /// Delta Down button clicked for range 2.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument object.</param>
        public void OnConsistLocoRange2DeltaDn(object sender, EventArgs e)
        {
            // Only ImageButton senders with a consist member parameter are accepted.
            var button = sender as LocoOperator.Controls.ImageButton;
            if (!(sender is LocoOperator.Controls.ImageButton))
            {
                throw new Exception("Internal Error");
            }

            var cm = button.CommandParameter as ConsistMemberLocoVM;
            if (cm == null)
            {
                throw new Exception("Internal Error");
            }

            // The range 2 offset falls by 5 per press; 25 becomes 20.
            cm.Range2DeltaSpeed -= 5;
            _repository.UpdateConsistMember(cm);
            this.UpdateConsistDetails();
            this.UpdateCurrentDrivable();
            this.OnSpeed1ValueChanged(sender, e);
        }

        /// <summary>
        /// Delta Up button clicked for range 3.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument object.</param>
        public void OnConsistLocoRange3DeltaUp(object sender, EventArgs e)
        {
            // The range 3 handler follows the same check, change, save and refresh sequence.
            var button = sender as LocoOperator.Controls.ImageButton;
            if (!(sender is LocoOperator.Controls.ImageButton))
            {
                throw new Exception("Internal Error");
            }

            var cm = button.CommandParameter as ConsistMemberLocoVM;
            if (cm == null)
            {
                throw new Exception("Internal Error");
            }

            // The range 3 offset rises by 5 per press; 0 becomes 5.
            cm.Range3DeltaSpeed += 5;
            _repository.UpdateConsistMember(cm);
            this.UpdateConsistDetails();
            this.UpdateCurrentDrivable();
            this.OnSpeed1ValueChanged(sender, e);
        }

        /// <summary>
        /// Delta Down button clicked for range 3.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument object.</param>
        public void OnConsistLocoRange3DeltaDn(object sender, EventArgs e)
        {
            // Only ImageButton senders with a consist member parameter are accepted.
            var button = sender as LocoOperator.Controls.ImageButton;
            if (!(sender is LocoOperator.Controls.ImageButton))
            {
                throw new Exception("Internal Error");
            }

            var cm = button.CommandParameter as ConsistMemberLocoVM;
            if (cm == null)
            {
                throw new Exception("Internal Error");
            }

            // The range 3 offset falls by 5 per press; 5 becomes 0.
            cm.Range3DeltaSpeed -= 5;
            _repository.UpdateConsistMember(cm);
            this.UpdateConsistDetails();
            this.UpdateCurrentDrivable();
            this.OnSpeed1ValueChanged(sender, e);
        }

        /// <summary>
        /// Delta Up button clicked for range 4.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument object.</param>
        public void OnConsistLocoRange4DeltaUp(object sender, EventArgs e)
        {
            // The range 4 handler follows the same check, change, save and refresh sequence.
            var button = sender as LocoOperator.Controls.ImageButton;
            if (!(sender is LocoOperator.Controls.ImageButton))
            {
                throw new Exception("Internal Error");
            }

            var cm = button.CommandParameter as ConsistMemberLocoVM;
            if (cm == null)
            {
                throw new Exception("Internal Error");
            }

            // The range 4 offset rises by 5 per press; 30 becomes 35.
            cm.Range4DeltaSpeed += 5;
            _repository.UpdateConsistMember(cm);
            this.UpdateConsistDetails();
            this.UpdateCurrentDrivable();
            this.OnSpeed1ValueChanged(sender, e);
        }

        /// <summary>
        /// Delta Down button clicked for range 4.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument object.</param>
        public void OnConsistLocoRange4DeltaDn(object sender, EventArgs e)
        {
            // Only ImageButton senders with a consist member parameter are accepted.
            var button = sender as LocoOperator.Controls.ImageButton;
            if (!(sender is LocoOperator.Controls.ImageButton))
            {
                throw new Exception("Internal Error");
            }

            var cm = button.CommandParameter as ConsistMemberLocoVM;
            if (cm == null)
            {
                throw new Exception("Internal Error");
            }

            // The range 4 offset falls by 5 per press; 35 becomes 30.
            cm.Range4DeltaSpeed -= 5;
            _repository.UpdateConsistMember(cm);
            this.UpdateConsistDetails();
            this.UpdateCurrentDrivable();
            this.OnSpeed1ValueChanged(sender, e);
        }

        /// <summary>
        /// Delta Up button clicked for range 5.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument object.</param>
        public void OnConsistLocoRange5DeltaUp(object sender, EventArgs e)
        {
            // The range 5 handler follows the same check, change, save and refresh sequence.
            var button = sender as LocoOperator.Controls.ImageButton;
            if (!(sender is LocoOperator.Controls.ImageButton))
            {
                throw new Exception("Internal Error");
            }

            var cm = button.CommandParameter as ConsistMemberLocoVM;
            if (cm == null)
            {
                throw new Exception("Internal Error");
            }

            // The range 5 offset rises by 5 per press; 40 becomes 45.
            cm.Range5DeltaSpeed += 5;
            _repository.UpdateConsistMember(cm);
            this.UpdateConsistDetails();
            this.UpdateCurrentDrivable();
            this.OnSpeed1ValueChanged(sender, e);
        }

        /// <summary>
        /// Delta Down button clicked for range 5.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument object.</param>
        public void OnConsistLocoRange5DeltaDn(object sender, EventArgs e)
        {
            // Only ImageButton senders with a consist member parameter are accepted.
            var button = sender as LocoOperator.Controls.ImageButton;
            if (!(sender is LocoOperator.Controls.ImageButton))
            {
                throw new Exception("Internal Error");
            }

            var cm = button.CommandParameter as ConsistMemberLocoVM;
            if (cm == null)
            {
                throw new Exception("Internal Error");
            }

            // The range 5 offset falls by 5 per press; 45 becomes 40.
            cm.Range5DeltaSpeed -= 5;
            _repository.UpdateConsistMember(cm);
            this.UpdateConsistDetails();
            this.UpdateCurrentDrivable();
            // The saved offset is applied through the same speed-1 handler as the other ranges.
            this.OnSpeed1ValueChanged(sender, e);
        }

        /// <summary>
        /// Invoked when the Remove locomotive from consist button
        /// for a consist member is clicked.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument object.</param>
        public void OnConsistLocoRemove(object sender, EventArgs e)
        {
            // With no consist selected the click does nothing, and the sender is not even checked;
            // the selected consist is needed for the confirmation text.
            var selectedConsist = ConsistsList.SelectedItem as global::Contract.ConsistVM;
            if (selectedConsist != null)
            {
                var button = sender as LocoOperator.Controls.ImageButton;
                if (button == null)
                {
                    throw new Exception("Internal Error");
                }

                var consistMember = button.CommandParameter as ConsistMemberLocoVM;
                if (consistMember == null)
                {
                    throw new Exception("Internal Error");
                }

                // The confirmation text is built from three resource fragments placed around the
                // member's name and the consist's name.
                this.DisplayAlertOnMainThread(
                    Properties.Resources.AT_CONSISTS_REMOVELOCO_TITLE,
                    Properties.Resources.AT_CONSISTS_REMOVELOCO_TEXT1 +
                    consistMember.DisplayName +
                    Properties.Resources.AT_CONSISTS_REMOVELOCO_TEXT2 +
                    selectedConsist.DisplayName +
                    Properties.Resources.AT_CONSISTS_REMOVELOCO_TEXT3,
                    Properties.Resources.AT_GENERAL_YES,
                    Properties.Resources.AT_GENERAL_NO,
                    () =>
                    {
                        // Only on a yes answer is the member deleted, after which the consist
                        // details and the available-locos list for that member's consist id are
                        // refreshed. The no callback is empty, so declining changes nothing.
                        this._repository.DeleteConsistMember(consistMember);
                        this.UpdateConsistDetails();
                        this.UpdateAvailableLocosDetails(consistMember.ConsistId);
                    }, 
                    () =>
                    {
                    });
            }
        }

        /// <summary>
        /// Invoked when the delete consist button is clicked.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument object.</param>
        public void OnConsistDelete(object sender, EventArgs e)
        {
            // Deletion needs a selected consist; with none, the click is ignored.
            var selectedConsist = ConsistsList.SelectedItem as global::Contract.ConsistVM;
            if (selectedConsist != null)
            {
                // The confirmation names the consist being deleted; the no callback does nothing.
                this.DisplayAlertOnMainThread(
                    Properties.Resources.AT_CONSISTS_DELETE_TITLE,
                    Properties.Resources.AT_CONSISTS_DELETE_TEXT1 +
                    selectedConsist.DisplayName +
                    Properties.Resources.AT_CONSISTS_DELETE_TEXT2,
                    Properties.Resources.AT_GENERAL_YES,
                    Properties.Resources.AT_GENERAL_NO,
                    () =>
                    {
                        // The details panel is cleared before the consist is deleted from the
                        // repository. The consist list is then rebuilt through a posted
                        // main-thread call, whichever thread this callback runs on.
                        this.ClearConsistDetails();
                        this._repository.DeleteConsist(selectedConsist);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.UpdateConsistsView();
                        });
                    },
                    () =>
                    {
                    });
            }
        }

        /// <summary>
        /// Invoked when the Consist name is changed.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument object.</param>
        public void ConsistNameTextChanged(object sender, EventArgs e)
        {
            // Typing only marks the data as unsaved and enables the update button. The new name
            // reaches the repository only in OnConsistUpdateName.
            this._unsavedData = true;
            this.UpdateName.IsEnabled = true;
        }

        /// <summary>
        /// Invoked when the update consist name button is clicked.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument object.</param>
        public void OnConsistUpdateName(object sender, EventArgs e)
        {
            // The selected consist takes the text box value as its display name and is saved. The
            // consist list is rebuilt before the saved confirmation is shown.
            var selectedConsist = ConsistsList.SelectedItem as ConsistVM;
            selectedConsist.DisplayName = ConsistName.Text;
            this._repository.UpdateConsist(selectedConsist);
            this.UpdateConsistsView();
            this.DisplayAlert(
                Properties.Resources.AT_SETTINGS_CONSISTSAVED_TITLE,
                Properties.Resources.AT_SETTINGS_CONSISTSAVED_TEXT,
                Properties.Resources.AT_GENERAL_OK);
        }

        /// <summary>
        /// Invoked when the Consist Loco direction changes.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument object.</param>
        public void OnConsistLocoDirection(object sender, EventArgs e)
        {
            // Direction changes use the same ImageSequenceButton and member checks as the coupling
            // handler.
            var button = sender as LocoOperator.Controls.ImageSequenceButton;
            if (button == null)
            {
                throw new Exception("Internal Error");
            }

            var member = button.CommandParameter as ConsistMemberLocoVM;
            if (member == null)
            {
                throw new Exception("Internal Error");
            }

            // State 0 means forward and any other state means reverse. The drivable is refreshed
            // as well as the consist details, so the change in direction reaches the driving view.
            member.Forward = button.StateId == 0;
            _repository.UpdateConsistMember(member);
            this.UpdateConsistDetails();
            this.UpdateCurrentDrivable();
        }

        /// <summary>
        /// Invoked when the Consist Loco forward button is clicked.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">
        /// Event argument object.
        /// </param>
        public void OnConsistLocoForward(object sender, EventArgs e)
        {
            // The member moves one place toward the front by swapping sequence numbers with its
            // neighbour.
            var button = sender as LocoOperator.Controls.ImageButton;
            if (!(sender is LocoOperator.Controls.ImageButton))
            {
                throw new Exception("Internal Error");
            }

            var cm = button.CommandParameter as ConsistMemberLocoVM;
            if (cm == null)
            {
                throw new Exception("Internal Error");
            }

            // The neighbour is the member of the same consist whose sequence number is one lower.
            // When the member is already first, nothing is found and the method changes nothing.
            var prevCm = this._repository.GetConsistMemberBySequence(cm.ConsistId, cm.SequenceNumber - 1);
            if (prevCm != null)
            {
                // Example: if the member is at 3 and the previous one is at 2, the previous
                // becomes 3 and the member becomes 2. Both are saved before the view refreshes, so
                // numbers stay unique after the swap.
                prevCm.SequenceNumber++;
                cm.SequenceNumber--;
                this._repository.UpdateConsistMember(prevCm);
                this._repository.UpdateConsistMember(cm);
                this.UpdateConsistDetails();
            }
        }

        /// <summary>
        /// Invoked when the Consist Loco backward button is clicked.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">
        /// Event argument object.
        /// </param>
        public void OnConsistLocoBackward(object sender, EventArgs e)
        {
            // The member moves one place toward the back, the mirror of OnConsistLocoForward.
            var button = sender as LocoOperator.Controls.ImageButton;
            if (!(sender is LocoOperator.Controls.ImageButton))
            {
                throw new Exception("Internal Error");
            }

            var cm = button.CommandParameter as ConsistMemberLocoVM;
            if (cm == null)
            {
                throw new Exception("Internal Error");
            }

            // The neighbour is the member with the next higher sequence number in the same
            // consist. The last member has none, so nothing changes.
            var nextCm = this._repository.GetConsistMemberBySequence(cm.ConsistId, cm.SequenceNumber + 1);
            if (nextCm != null)
            {
                // Example: if the member is at 3 and the next one is at 4, the next becomes 3 and
                // the member becomes 4. Both are saved, then the view refreshes once.
                nextCm.SequenceNumber--;
                cm.SequenceNumber++;
                this._repository.UpdateConsistMember(nextCm);
                this._repository.UpdateConsistMember(cm);
                this.UpdateConsistDetails();
            }
        }

        /// <summary>
        /// Mandatory button click response for saving updated information.
        /// No operation for this view.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument object.</param>
        public void SaveConsistsClicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Invoked when the clear locos button for performing a
        /// clear operation. The available locomotive list will
        /// be cleared.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument object.</param>
        public void OnClearLocosClicked(object sender, EventArgs e)
        {
            // The confirmation is requested from a pool thread through Task.Run. OK runs the
            // clearing callback; Cancel passes null as its callback.
            Task.Run(() =>
            {
                this.DisplayAlertOnMainThread(
                    Properties.Resources.AT_LOCOS_CLEAR_TITLE,
                    Properties.Resources.AT_LOCOS_CLEAR_TEXT,
                    Properties.Resources.AT_GENERAL_OK,
                    Properties.Resources.AT_GENERAL_CANCEL,
                    () =>
                    {
                        // The clicked controller is read from the button's CommandParameter inside
                        // the callback, so the sender is not checked until OK is chosen.
                        var button = sender as LocoOperator.Controls.ImageButton;
                        var controller = button.CommandParameter as CapabilityVM;

                        // The store is cleared first, and the list is then rebuilt from what the
                        // repository still returns for the operating network.
                        this._repository.ClearLocoControllers();
                        // Controllers still returned for the operating network's SSID are rebuilt
                        // into a new list, leaving out any whose MAC address equals the clicked
                        // controller's.
                        this._capabilities = new CababilityListVM();

                        foreach (var ctrl in this._repository.GetLocoControllers(
                            this._operatingNetwork.SSID).Select(lc => new OnlineCapabilityVM(lc))
                            .Where(c => c.MacAddress != controller.MacAddress))
                        {
                            this._capabilities.Add(ctrl);
                        }

                        // LoadControllers is posted to the main thread. It replaces _capabilities
                        // again with a fresh repository read and restarts the availability checks.
                        Device.BeginInvokeOnMainThread(this.LoadControllers);
                    },
                    null);
            });
        }

        /// <summary>
        /// Invoked when the refresh button for the page is clicked.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument object.</param>
        public void OnRefreshClicked(object sender, EventArgs e)
        {
            // A refresh reloads the controllers first, with their availability checks started in
            // the background, and then the layout capabilities.
            this.LoadControllers();
            this.LoadLayoutCapabilities();
        }

        /// <summary>
        /// Shows or hides the locomotive selectors while the controllers are updating.
        /// </summary>
        private void ShowLocoSelectorAvailable(bool available)
        {
            // Passing false disables the drive refresh button and replaces each picker with its
            // updating indicator; passing true reverses this. The second picker and its indicator
            // are touched only in dual mode.
            RefreshDrive.IsEnabled = available;
            LocoPicker1.IsVisible = available;
            LocoUpdating1.IsVisible = !available;
            if (_dualMode)
            {
                LocoPicker2.IsVisible = available;
                LocoUpdating2.IsVisible = !available;
            }
        }

        /// <summary>
        /// Helper Function to load in the controllers.
        /// </summary>
        private void LoadControllers()
        {
            // The pickers stay hidden until the availability checks below report the last
            // controller, or until the empty-list case shows them again.
            ShowLocoSelectorAvailable(false);
            // With no operating network the new list stays empty, and every availability loop
            // below has nothing to do.
            this._capabilities = new CababilityListVM();

            if (this._operatingNetwork != null)
            {
                foreach (var ctrl in this._repository.GetLocoControllers(this._operatingNetwork.SSID).Select(lc => new OnlineCapabilityVM(lc)))
                {
                    this._capabilities.Add(ctrl);
                }
            }

            // The controller networks are read and the view is bound at once on the calling
            // thread, before any availability is known.
            this._controllerNets = this._repository.GetLocoControllerNets();
            this.UpdateControllerView();

            // Availability checking runs on a pool thread. Every change to controls is posted back
            // with Device.BeginInvokeOnMainThread.
            Task.Run(
                () =>
                {
                    // capabilityCount starts at the number of controllers and counts down once per
                    // result. When a UI callback sees 0, it rebinds the list and shows the pickers
                    // again.
                    this.capabilityCount = this._capabilities.Count();

                    // On a ControllerAP network, availability is judged from the list of visible
                    // Wi-Fi networks, not by contacting each controller.
                    if (this._operatingNetwork != null && this._operatingNetwork.NetType == NetworkType.ControllerAP)
                    {
                        // See if we have connection to the Access Point.
                        var networks = this._locoService1.GetAvailableNetworks().ToList();

                        foreach (var locoController in this._capabilities)
                        {
                            // On a ControllerAP network the counter is decremented before the UI callback
                            // is posted, so the callback that sees 0 belongs to the last
                            // controller.
                            this.capabilityCount--;

                            // A controller counts as available when any visible network's SSID
                            // equals its access point SSID, and as unavailable otherwise.
                            locoController.Availability = networks.Any(nw => nw.Ssid == locoController.APSSID)
                                                              ? ControllerAvailability.Available
                                                              : ControllerAvailability.Unavailable;
                            // The loop does not wait for this callback, so callbacks run on the
                            // main thread after the counter has already moved.
                            // UpdateLocoControllersPicker runs once for each controller.
                            Device.BeginInvokeOnMainThread(
                                () =>
                                {
                                    locoController.FirePropertyChanged("AvailabilityString");
                                    if (this.capabilityCount == 0)
                                    {
                                        // For some unexpected reason I couldn't get the cells to auto-update with the
                                        // object binding I went with a kludge that just refreshes the entire thing.
                                        ControllersList.ItemsSource = null;
                                        ControllersList.ItemsSource = this._capabilities;
                                        this.ShowLocoSelectorAvailable(true);
                                    }

                                    this.UpdateLocoControllersPicker();
                                });
                        }
                    }
                    else
                    {
                        // Every other network type pings each controller in turn. The loop has
                        // work only when _operatingNetwork is set, because otherwise the list is
                        // empty.
                        foreach (var locoController in this._capabilities)
                        {
                            // Each controller gets its own event. The loop blocks on it until that
                            // controller's main-thread callback has run, so only one ping is
                            // outstanding at a time.
                            var pingDone = new AutoResetEvent(false);
                            this._locoService1.PingLocoController(
                                this._operatingNetwork,
                                locoController.IPAddress,
                                locoController.Channel,
                                capability =>
                                    {
                                    // The guard keeps the shared counter from going below zero if
                                    // more replies arrive than were counted.
                                    if (this.capabilityCount > 0)
                                    {
                                        this.capabilityCount--;
                                    }

                                    // A controller is available only if it answered and reported
                                    // the same SSID as the stored record. A null reply, or a
                                    // different SSID, is marked Unavailable.
                                    locoController.Availability =
                                    capability != null &&
                                    capability.SSid ==
                                    locoController.SSid
                                    ? ControllerAvailability.Available
                                    : ControllerAvailability.Unavailable;
                                    // The property change and picker update must run on the main
                                    // thread. The event is set only after they finish, which
                                    // releases the loop for the next controller.
                                    Device.BeginInvokeOnMainThread(
                                    () =>
                                        {
                                        locoController.FirePropertyChanged(
                                            "AvailabilityString");
                                        if (this.capabilityCount == 0)
                                        {
                                            // Caller waiting to display new connection situation.
                                            ControllersList.ItemsSource = null;
                                            ControllersList.ItemsSource = this._capabilities;
                                            this.ShowLocoSelectorAvailable(true);
                                        }

                                        this.UpdateLocoControllersPicker();
                                        pingDone.Set();
                                });
                            });

                            // Wait for the last ping to be processed.
                            pingDone.WaitOne();
                        }
                    }

                    // With no controllers the counter is already 0 and no per-controller callback
                    // ever runs, so this branch shows the pickers and updates the picker list
                    // directly.
                    if (this.capabilityCount == 0)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.ShowLocoSelectorAvailable(true);
                            this.UpdateLocoControllersPicker();
                        });
                    }

                    // DependencyService.Get returns null when no implementation is registered.
                    // Each service is therefore null-checked before use, and a null service leads
                    // to the hide-both branch.
                    var wifiService = DependencyService.Get<IWifiService2>();
                    var wiredLanService = DependencyService.Get<IWiredLanService>();
                    if (this._operatingNetwork != null)
                    {
                        if (this._operatingNetwork.NetType == NetworkType.ControllerAP ||
                            this._operatingNetwork.NetType == NetworkType.InfrastructureAP)
                        {
                            if (wifiService != null)
                            {
                                
                                try
                                {
                                    // The connected SSID is read on the pool thread and compared
                                    // on the main thread. _operatingNetwork is checked again there
                                    // because it may have changed in the meantime.
                                    var connectedNet = wifiService.ConnectedSsid();
                                    Device.BeginInvokeOnMainThread(
                                        () =>
                                        {
                                            if (this._operatingNetwork != null &&
                                                this._operatingNetwork.SSID == connectedNet)
                                            {
                                                // The accessible indicator is shown only when the
                                                // device is joined to the operating network's SSID;
                                                // any other SSID shows the inaccessible one. An
                                                // exception from the Wi-Fi service is swallowed and
                                                // leaves both indicators as they were.
                                                this.NetAccessible.IsVisible = true;
                                                this.NetInaccessible.IsVisible = false;
                                            }
                                            else
                                            {
                                                this.NetAccessible.IsVisible = false;
                                                this.NetInaccessible.IsVisible = true;
                                            }
                                        });
                                    
                                }
                                catch
                                {
                                }

                                // This return skips the wired-LAN and hide-both branches below, so
                                // ControllerAP and InfrastructureAP networks never fall through to them.
                                return;
                            }
                        }
                    }

                    // A WiredLAN network counts as accessible when its SSID matches the name of a
                    // local wired adapter.
                    if (this._operatingNetwork != null && this._operatingNetwork.NetType == NetworkType.WiredLAN &&
                        wiredLanService != null)
                    {
                        Device.BeginInvokeOnMainThread(
                        () =>
                            {
                            // The adapter list is read on the main thread, inside the posted
                            // callback.
                            if (wiredLanService.GetAdapters().Contains(this._operatingNetwork.SSID))
                            {
                                this.NetAccessible.IsVisible = true;
                                this.NetInaccessible.IsVisible = false;
                            }
                            else
                            {
                                this.NetAccessible.IsVisible = false;
                                this.NetInaccessible.IsVisible = true;
                            }
                        });
                    }
                    else
                    {
                        // This covers no operating network, a WiredLAN network without a wired-LAN
                        // service, an AP network without a Wi-Fi service, and any other network
                        // type; both indicators are hidden.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.NetAccessible.IsVisible = false;
                            this.NetInaccessible.IsVisible = false;
                        });
                    }
                });
        }

        /// <summary>
        /// Updates the controller view.
        /// </summary>
        private void UpdateControllerView()
        {
            // Update the top bar, just keep track of what controllers are available.
            this.NetName.Text = this._operatingNetwork != null
                ? this._operatingNetwork.DisplayName
                : Properties.Resources.PT_LOCOS_NONETSELECTED_LABEL;
            // The loco count is the size of the current list; the layout count is 0 while no
            // layout capabilities are loaded.
            this.NetLocosCount.Text = this._capabilities.Count().ToString();
            this.NetLayoutCount.Text = (this._layoutCapabilities == null ? 0 : this._layoutCapabilities.Count()).ToString();
            // The list is bound to the current _capabilities, and its first entry is selected,
            // which is null when the list is empty.
            this.ControllersList.ItemsSource = this._capabilities;
            this.ControllersList.SelectedItem = this._capabilities.FirstOrDefault();
            // The sound and DCC configuration pickers are bound in the same pass, so they are
            // ready when the details for the selection are filled in.
            this.LocoSoundCapability.ItemsSource = this._soundCapabilities;
            this.LocoDccConfig.ItemsSource = this._configFileManager.DccConfigs;

            // Hide the whole list if things are not ready. 
            if (this.ControllersList.SelectedItem == null)
            {
                // An empty list hides the scroll area and shows the no-controllers message; any
                // selection reverses this.
                this.ControllersListScroll.IsVisible = false;
                this.ControllerNoneMessage.IsVisible = true;
            }
            else
            {
                this.ControllersListScroll.IsVisible = true;
                this.ControllerNoneMessage.IsVisible = false;
            }

            // The details panel is filled from the selection, which may be null when no controller
            // exists.
            this.PopulateLocoControllerDetails(this.ControllersList.SelectedItem as OnlineCapabilityVM);
        }

        /// <summary>
        /// Helper function to perform a scan.
        /// </summary>
        private void DoScan()
        {
            // A scan needs an operating network for its address range; without one, an alert is
            // shown and nothing else changes.
            if (this._operatingNetwork == null)
            {
                this.DisplayAlert(
                    Properties.Resources.AT_SETTINGS_NOOPERATINGNETWORK_TITLE,
                    Properties.Resources.AT_SETTINGS_NOOPERATINGNETWORK_TEXT,
                    "OK");
                return;
            }

            // Before the scan starts, Cancel is the only scan button shown, progress is reset to 0
            // with an empty report, and the controller list and both sets of driving buttons are
            // disabled.
            this.ScanCancel.IsVisible = true;
            this.ScanContinue.IsVisible = false;
            this.ScanRetry.IsVisible = false;
            this.PopupMessage.Text = Properties.Resources.AT_LOCOS_SCANPOPUP_TEXT;
            this.PopupMessage.IsVisible = true;
            this.ScanProgressGrid.IsVisible = true;

            this.ScanProgress.Progress = 0;
            this.ScanProgressReport.Text = string.Empty;
            this.ScanProgressReport.BackgroundColor = Color.White;
            this.ScanProgressReport.TextColor = Color.Black;
            this.NetLocosFrame.IsVisible = false;
            this.NetworkLocoDetails.IsVisible = false;
            this.NetLocosTitle.IsVisible = false;
            this.ScanDone.IsEnabled = false;
            this.ControllersList.IsVisible = false;
            this.SetDrivingButtons1Enabled(false);
            this.SetDrivingButtons2Enabled(false);
            // The other toolbar actions and the tabs are also disabled, so nothing else can start
            // while the scan dialog is open.
            this.BuyControllersButton.IsEnabled =
                this.GetSupportFilesButton.IsEnabled =
                    this.ClearLocos.IsEnabled = this.Refresh.IsEnabled = this.LocoScan.IsEnabled = false;
            this.EnableTabs(false);

            this._subnet = string.Join(
                ".", 
                this._operatingNetwork.Subnet3, 
                this._operatingNetwork.Subnet2, 
                this._operatingNetwork.Subnet1, "0");
            // Only the last octet of each end of the range is stored; ScanTask receives these
            // together with the subnet.
            this._startIp = this._operatingNetwork.StartIP;
            this._endIp = this._operatingNetwork.EndIP;

            // The message is built and the alert raised from a pool thread;
            // DisplayAlertOnMainThread handles the switch to the UI.
            Task.Run(
                () =>
                {
                    // Networks other than ControllerAP describe the address range being scanned. The extra
                    // TEXT4 warning is added when the range spans more than 10 addresses; for
                    // example, StartIP 2 and EndIP 20 give a span of 18.
                    var scanMessage = this._operatingNetwork.NetType != NetworkType.ControllerAP
                                          ? Properties.Resources.AT_LOCOS_SCANHOME_TEXT1 +
                                            this._operatingNetwork.DisplayName +
                                            Properties.Resources.AT_LOCOS_SCANHOME_TEXT2 +
                                            string.Join(
                                                ".", 
                                                this._operatingNetwork.Subnet3, 
                                                this._operatingNetwork.Subnet2, 
                                                this._operatingNetwork.Subnet1, 
                                                this._operatingNetwork.StartIP) +
                                            Properties.Resources.AT_LOCOS_SCANHOME_TEXT3 +
                                            string.Join(
                                                ".", 
                                                this._operatingNetwork.Subnet3, 
                                                this._operatingNetwork.Subnet2, 
                                                this._operatingNetwork.Subnet1, 
                                                this._operatingNetwork.EndIP) +
                                            (Math.Abs(
                                                this._operatingNetwork.StartIP - this._operatingNetwork.EndIP) > 10
                                                 ? Properties.Resources.AT_LOCOS_SCANHOME_TEXT4
                                                 : string.Empty)
                                          : Properties.Resources.AT_LOCOS_SCANNONE_TEXT1;

                    // On Continue, the pickers are hidden and the list unbound on the main thread,
                    // while ScanTask itself is started directly from the callback. On Cancel,
                    // ScanCleared is posted to the main thread.
                    this.DisplayAlertOnMainThread(
                        Properties.Resources.AT_LOCOS_SCAN_TITLE,
                        scanMessage,
                        Properties.Resources.AT_GENERAL_CONTINUE,
                        Properties.Resources.AT_GENERAL_CANCEL,
                        () =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                this.ShowLocoSelectorAvailable(false);
                                this.ControllersList.ItemsSource = null;
                            });
                            this.ScanTask(this._operatingNetwork, this._subnet, this._startIp, this._endIp);
                        }, 
                        () =>
                        {
                            Device.BeginInvokeOnMainThread(this.ScanCleared);
                        });
                });
        }

        /// <summary>
        /// The actual scan procedure to find locomotive controllers.
        /// </summary>
        /// <param name="operatingNetwork">Operating network to use.</param>
        /// <param name="subnet">A "300.300.300.0" or "301.301.301.0" to use.</param>
        /// <param name="startIp">Last octet start.</param>
        /// <param name="endIp">Last octet end.</param>
        private void ScanTask(ControllerNetVM operatingNetwork, string subnet, int startIp, int endIp)
        {
            // FindLocoControllers receives two callbacks: one that delivers the final loco, layout
            // and sound capabilities, and one that reports progress with a message.
            this._locoService1.FindLocoControllers(
                operatingNetwork, 
                subnet, 
                startIp, 
                endIp, 
                (capabilities, layoutCapabilities, soundCapabilities) =>
                {
                    // The results are handled entirely on the main thread. Cancel is swapped for
                    // Continue and Retry, progress is reset, and _capabilities is rebuilt from the
                    // found controllers.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.ScanCancel.IsVisible = false;
                        this.ScanContinue.IsVisible = true;
                        this.ScanRetry.IsVisible = true;
                        this.ScanProgressReport.Text = string.Empty;
                        this.ScanProgress.Progress = 0;

                        this._capabilities = new CababilityListVM();

                        foreach (var locoController in capabilities.Select(c => new OnlineCapabilityVM(c)))
                        {
                            this._capabilities.Add(locoController);
                        }

                        this.ShowLocoSelectorAvailable(true);
                        // The raw scan results are kept in the _new fields, ready for
                        // ScanComplete, which is called last.
                        this._newCapabilities = capabilities;
                        this._newLayoutCapabilities = layoutCapabilities;
                        this._newSoundCapabilities = soundCapabilities;
                        this.ScanComplete();
                    });
                }, 
                (progress, message) =>
                {
                    // Each progress report updates the text and bar on the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                      {
                        this.ScanProgressReport.Text = message;
                        // This is the fraction of the scan completed, from 0 to 1.
                        this.ScanProgress.Progress = progress;
                        // Once progress reaches 1, Continue and Retry replace Cancel, even if the
                        // completion callback has not run yet.
                        if (progress >= 1)
                        {
                            this.ScanCancel.IsVisible = false;
                            this.ScanContinue.IsVisible = this.ScanRetry.IsVisible = true;
                        }
                    });
                });
        }

        /// <summary>
        /// Dccs the config picker selected index changed.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument object.</param>
        public void OnDccConfigPickerSelectedIndexChanged(object sender, EventArgs e)
        {
        }
    }
}
