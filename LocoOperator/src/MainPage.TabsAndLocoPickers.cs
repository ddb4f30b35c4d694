/*
 * Drives the page's tab bar and the two locomotive pickers that choose what each driving panel
 * controls. Each tab handler first goes through CheckUnsavedData and then
 * CheckImpermanentTuningChange, which may ask the user to confirm, and only then runs the tab
 * switch. A tab switch re-enables all tab buttons, hides every page, shows the chosen one and then
 * refreshes it. A picker change loads a fresh controller or consist from a new Repository, sets
 * its hardware flags from product strings and lays out the panel to match. It then starts sounds,
 * initialises the loco service and repopulates the other picker, but only while the current demand
 * speed is zero.
 */
using Contract;
using DataAccess;
using Xamarin.Forms;
using Common;
using Xamarin.Forms.Xaml;
using LocoOperator.Service;
using LocoOperator.Controls;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Timers;
using Xamarin.Forms.Internals;
using SoundPackService;
using DccConfigService;
using Timer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;
using System.Threading.Tasks;

namespace LocoOperator
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Returns true so the platform's default back handling does not run. The confirmation
        /// alert is started on a background task, so this method returns before the user answers.
        /// The shutdown work runs only in the confirm callback.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Task.Run(() => DisplayAlertOnMainThread(Properties.Resources.AT_BACKBUTTON_TITLE, 
                Properties.Resources.AT_BACKBUTTON_TEXT, 
                Properties.Resources.AT_GENERAL_CONTINUE, 
                Properties.Resources.AT_GENERAL_CANCEL, 
                () =>
            {
                // Both loco services are stopped and their heartbeats ended on _operatingNetwork
                // before the references are dropped and the app is closed. Anything touching
                // _locoService1 or _locoService2 after this sees null.
                _locoService1.Stop();
                _locoService2.Stop();
                _locoService1.StopHeartbeat(_operatingNetwork, true);
                _locoService2.StopHeartbeat(_operatingNetwork, true);
                _locoService1 = null;
                _locoService2 = null;
                DependencyService.Get<IInfoService>().CloseApp();
            },
            () => { return; }));
            return true;
        }

        private void SetHomeNetwork_Clicked(object sender, EventArgs e)
        {
            // Passes the stored home network SSID and password to the layout service. The
            // completion callback does nothing, so no result reaches the UI from here.
            _layoutService.RegisterController(_homeNetwork.SSID, _homeNetwork.Password, () => 
            { 
                return;
            });
        }

        private void ClearHomeNetwork_Clicked(object sender, EventArgs e)
        {
            // Asks the layout service to deregister the controller, again with a callback that
            // does nothing.
            _layoutService.DeregisterController(() =>
            {
                return;
            });
        }

        /// <summary>
        /// Sets all seven tab buttons to one value. Tab handlers call it with true and then turn
        /// off their own button, so the active tab cannot be pressed again.
        /// </summary>
        private void EnableTabs(bool enabled)
        {

            Loco.IsEnabled = Locos.IsEnabled = Settings.IsEnabled = 
            Install.IsEnabled = Tuning.IsEnabled =
            Help.IsEnabled = Consists.IsEnabled = enabled;
        }

        /// <summary>
        /// Every page view is hidden here, so each tab handler must set exactly its own view
        /// visible afterwards.
        /// </summary>
        private void HidePages()
        {
            DrivingView.IsVisible = LocosView.IsVisible = SettingsView.IsVisible = 
            TuningView.IsVisible = HelpView.IsVisible = ConsistsView.IsVisible = false;
            InstallView.IsVisible = false;
        }


        /// <summary>
        /// The Drive tab leaves its own button enabled and refreshes the loco picker list each time
        /// it is shown.
        /// </summary>
        public void OnDriveClicked(object sender, EventArgs e)
        {
            CheckUnsavedData(() =>
            {
                EnableTabs(true);
                HidePages();
                DrivingView.IsVisible = true;
                UpdateLocoControllersPicker();
            });
        }

        public void OnLocosClicked(object sender, EventArgs e)
        {
            // All of these steps are deferred into the callback, so nothing changes if the user
            // cancels an unsaved-data or tuning warning.
            CheckUnsavedData(() =>
            {
                EnableTabs(true);
                HidePages();
                LocosView.IsVisible = true;

                // If nothing is being driven...
                if (_currentDrivable1 == null && _currentDrivable2 == null)
                {
                    // The locos list is shown and reloaded only when neither panel is driving
                    // anything. Otherwise a notice replaces it, so controller edits cannot happen
                    // while a drivable is in use.
                    LocosMainView.IsVisible = true;
                    LocosUnavailable.IsVisible = false;
                    LoadControllers();
                }
                else
                {
                    LocosMainView.IsVisible = false;
                    LocosUnavailable.IsVisible = true;
                }
                
            });
        }

        public void OnConsistsClicked(object sender, EventArgs e)
        {
            CheckUnsavedData(() =>
            {
                EnableTabs(true);
                HidePages();
                // Consists is re-disabled after EnableTabs(true) so the active tab's button stays
                // off.
                Consists.IsEnabled = false;
                ConsistsView.IsVisible = true;
                UpdateConsistsView();
            });
        }


        public void OnTuningClicked(object sender, EventArgs e)
        {
            CheckUnsavedData(() =>
            {
                EnableTabs(true);
                HidePages();
                Tuning.IsEnabled = false;
                TuningView.IsVisible = true;
                // The tuning view is refreshed before its error display is cleared, so errors left
                // from an earlier visit do not show.
                UpdateTuningView(true);
                TuningClearErrors();
            });
        }

        public void OnSettingsClicked(object sender, EventArgs e)
        {
            // Settings goes through the unsaved-data check and the tuning check like the other
            // tabs. ShowSettingsTab itself does no checking.
            CheckUnsavedData(() => {
                ShowSettingsTab();
            });
        }

        private void ShowSettingsTab()
        {
            EnableTabs(true);
            HidePages();
            Settings.IsEnabled = false;
            SettingsView.IsVisible = true;
            UpdateSettingsView();
        }

        /// <summary>
        /// Install skips CheckUnsavedData and the tuning check and goes straight to the installer.
        /// </summary>
        private void OnInstallClicked(object sender, EventArgs e)
        {
            ShowInstallTab();
        }

        private void ShowInstallTab()
        {
            // Disabling every tab keeps the user inside the installer until some other code
            // re-enables the tabs. The installer always restarts at its first page, with pages 2
            // to 5 hidden.
            EnableTabs(false);
            HidePages();
            InstallView.IsVisible = true;
            InstallerP1.IsVisible = true;
            InstallerP2.IsVisible = false;
            InstallerP3.IsVisible = false;
            InstallerP4.IsVisible = false;
            InstallerP5.IsVisible = false;
            UpdateInstallView();
        }

        public void OnHelpClicked(object sender, EventArgs e)
        {
            CheckUnsavedData(() =>
            {
                EnableTabs(true);
                HidePages();
                Help.IsEnabled = false;
                HelpView.IsVisible = true;
            });
        }

        /// <summary>
        /// First gate of every checked tab switch. With unsaved data the user must confirm before
        /// the data flag is cleared and the tuning check runs. Cancel leaves the flag set and runs
        /// nothing.
        /// </summary>
        private void CheckUnsavedData(Action action)
        {
            if (_unsavedData)
            {
                // The alert is started from a background task, so the click handler returns at
                // once. The action runs later, from the confirm callback.
                Task.Run(() => DisplayAlertOnMainThread(Properties.Resources.AT_SETTINGS_UNSAVEDDATA_TITLE, 
                    Properties.Resources.AT_SETTINGS_UNSAVEDDATA_TEXT, 
                    Properties.Resources.AT_GENERAL_CONTINUE, 
                    Properties.Resources.AT_GENERAL_CANCEL, 
                    () => 
                {
                    _unsavedData = false;
                    CheckImpermanentTuningChange(action);
                },
                () => 
                {
                    return;
                }));
            }
            else
            {
                CheckImpermanentTuningChange(action);
            }
        }

        /// <summary>
        /// Second gate. It warns only when the tuning view is currently visible, tunings are not
        /// yet saved to flash, and the user has not already dismissed this warning. Example:
        /// leaving Tuning with unsaved tunings warns once. After Yes, _tuningsNotSavedNoWarn stays
        /// true and later switches skip the prompt.
        /// </summary>
        private void CheckImpermanentTuningChange(Action action)
        {
            if (!_tuningsNotSavedNoWarn && TuningView.IsVisible && _tuningsNotSavedToFlash)
            {
                // Unlike CheckUnsavedData, this alert is not wrapped in Task.Run. Answering No
                // drops the action, so the user stays on the current tab.
                DisplayAlertOnMainThread(Properties.Resources.AT_TUNINGS_NOTPERMANENT_TITLE, 
                    Properties.Resources.AT_TUNINGS_NOTPERMANENT_TEXT,
                    Properties.Resources.AT_GENERAL_YES, 
                    Properties.Resources.AT_GENERAL_NO, 
                    () => 
                    {
                        _tuningsNotSavedToFlash = false;
                        _tuningsNotSavedNoWarn = true;
                        action();
                    },
                    () =>
                    {
                        return;
                    });
            }
            else
            {
                action();
            }
        }

        private void SetDrivingButtons1Enabled(bool enabled)
        {
            // Enables or disables the controls of driving panel 1 together so none of them can act
            // without a drivable.
            StopBt1.IsEnabled = Speed1.IsEnabled = 
            DriveModeBt1.IsEnabled = 
            DirectionBt1.IsEnabled = 
            RearLightBt1.IsEnabled = 
            HeadLightBt1.IsEnabled = enabled;

            // Only panel 1 clears the telemetry display when its controls are disabled.
            // SetDrivingButtons2Enabled has no matching step.
            if(!enabled)
            {
                // Clear telemetry display
                ClearTelemetryDisplay();
            }
        }

        private void SetDrivingButtons2Enabled(bool enabled)
        {
            StopBt2.IsEnabled = Speed2.IsEnabled =
            DriveModeBt2.IsEnabled =
            DirectionBt2.IsEnabled =
            RearLightBt2.IsEnabled =
            HeadLightBt2.IsEnabled = enabled;
        }

        /// <summary>
        /// Replaces _currentDrivable1 with a fresh copy from the shared repository, then hands it
        /// to loco service 1. A capability is looked up by DisplayName and a consist by DrivableId.
        /// Any other type is passed on unchanged.
        /// </summary>
        private void UpdateCurrentDrivable()
        {
            if (_currentDrivable1 is CapabilityVM)
            {
                // Ensure that Controller is in use rather than Capability to avoid
                // stale data conditions
                _currentDrivable1 = _repository.GetControllerByDisplayName(_currentDrivable1.DisplayName);
            }
            else if (_currentDrivable1 is ConsistVM)
            {
                // Ensure that Consist is in use rather than copy to avoid
                // stale data conditions
                _currentDrivable1 = _repository.GetConsistById(_currentDrivable1.DrivableId);
            }
            // Runs in every case, so the service always ends up holding the same object as
            // _currentDrivable1, even when it is null.
            _locoService1.Drivable = _currentDrivable1;
        }

        public void OnDriveLoco1Changed(object sender, EventArgs e)
        {
            ChangeDriveLoco1();
        }

        /// <summary>
        /// Handles a change of picker 1. It returns early if the same drivable is picked again.
        /// That early return also stops a loop when the picker is set back to the current drivable
        /// below, if doing so raises the changed event again.
        /// </summary>
        private void ChangeDriveLoco1()
        {
            DrivableVM selected = LocoPicker1.SelectedItem as DrivableVM;
            if (selected != null && _currentDrivable1 != null && selected.DrivableId == _currentDrivable1.DrivableId)
                return;

            // Switching is allowed only when there is no heartbeat yet or the demanded speed is
            // zero. Any other value sends control to the warning branch.
            if (_heartbeat1VM == null || _heartbeat1VM.demandSpeed == 0)
            {
                Repository repo = new Repository();
                
                if (selected is CapabilityVM)
                {
                    CapabilityVM capability = selected as CapabilityVM;
 
                    // The controller is reloaded by id from a new Repository rather than using the
                    // picker item. The flags below are then set on this fresh object.
                    _currentDrivable1 = repo.GetControllerById(selected.DrivableId);
                    SetDrivingButtons1Enabled(true);
                    TuningShutterMessage.Text = Properties.Resources.AT_DRIVE_CONTACTINGLOCO_TEXT;
                    DrivingShutterMessage1.Text = Properties.Resources.AT_DRIVE_CONTACTINGLOCO_TEXT;
                    SpeedoShutterMessage1.Text = Properties.Resources.AT_DRIVE_NO_SPEED;
                    string prod = capability.Product ?? string.Empty;
                    // Flags come from substring tests on the product string, and a null product
                    // counts as empty, so all flags come out false. Example: "WFD-3" contains
                    // "WFD", so it sets both IsDCC and IsNCEBus. "WDMI-6" sets both IsDCC and
                    // IsNonDrivable.
                    _currentDrivable1.IsDCC = prod.Contains("WDMI") || prod.Contains("WFD");
                    _currentDrivable1.IsWifiDC = prod.Contains("WUFP");
                    _currentDrivable1.IsNCEBus = prod.Contains("WFD-3");
                    _currentDrivable1.IsNonDrivable = prod.Contains("WDMI-6");
                    // For DCC the speedometer spans one column and the special buttons span three
                    // from column 0. Otherwise the speedometer spans two and the buttons sit in
                    // column 2 with span 1.
                    Speedometer1.SetValue(Grid.ColumnSpanProperty, _currentDrivable1.IsDCC ? 1 : 2);
                    SpecialButtonsScroll1.SetValue(Grid.ColumnSpanProperty, _currentDrivable1.IsDCC ? 3 : 1);
                    SpecialButtonsScroll1.SetValue(Grid.ColumnProperty, _currentDrivable1.IsDCC ? 0 : 2);
                    Speedometer1.IsVisible = SpeedoShutterMessage1.IsVisible = SpeedoShutter1.IsVisible = !_currentDrivable1.IsDCC;
                    TelemetryLabel.IsVisible = Telemetry.IsVisible = !_currentDrivable1.IsDCC;
                    // The DCC panel shows only for a DCC drivable when dual mode is off.
                    Dcc1.IsVisible = _currentDrivable1.IsDCC && !_dualMode;

                    // Picks the first DCC config whose GUID matches the selection. It becomes null
                    // when none matches.
                    _locoService1.DccConfiguration = _configFileManager.DccConfigs.FirstOrDefault(dc => dc.DccConfigGuid == selected.DccConfigGuid);

                }
                // A ConsistVM selection is a separate check, not an else. A selection that is
                // neither type passes both checks and falls through to Release1 below.
                if (selected is ConsistVM)
                {
                    _currentDrivable1 = repo.GetConsistById(selected.DrivableId);
                    SetDrivingButtons1Enabled(true);
                    TuningShutterMessage.Text = Properties.Resources.AT_DRIVE_CONTACTINGCONSIST_TEXT;
                    DrivingShutterMessage1.Text = Properties.Resources.AT_DRIVE_CONTACTINGCONSIST_TEXT;
                    SpeedoShutterMessage1.Text = Properties.Resources.AT_DRIVE_NO_SPEED;
                    if (_currentDrivable1 is ConsistVM)
                    {
                        ConsistVM cConsistVM = _currentDrivable1 as ConsistVM;
                        // The lead loco is the one with the lowest SequenceNumber and the tail the
                        // one with the highest. Example: sequence numbers 2, 5 and 9 give lead 2
                        // and tail 9, and a one-loco consist has the same loco as lead and tail.
                        // Min and Max throw on an empty Locos list, so a consist needs at least
                        // one loco here.
                        int iMinSeqNo = cConsistVM.Locos.Min(l => l.SequenceNumber);
                        int iMaxSeqNo = cConsistVM.Locos.Max(l => l.SequenceNumber);
                        int? leadId = cConsistVM.Locos.FirstOrDefault(l => l.SequenceNumber == iMinSeqNo)?.DrivableId;
                        int? tailId = cConsistVM.Locos.FirstOrDefault(l => l.SequenceNumber == iMaxSeqNo)?.DrivableId;

                        if (leadId.HasValue && tailId.HasValue)
                        {
                            cConsistVM.LeadLoco = repo.GetControllerById(leadId.Value);
                            cConsistVM.TailLoco = repo.GetControllerById(tailId.Value);
                            string leadProd = cConsistVM.LeadLoco.Product ?? string.Empty;
                            string tailProd = cConsistVM.TailLoco.Product ?? string.Empty;
                            // The consist takes its DCC, WifiDC, NCE bus and non-drivable flags
                            // from the lead loco only. The tail's flags are kept on TailLoco
                            // alone.
                            cConsistVM.LeadLoco.IsDCC = _currentDrivable1.IsDCC = leadProd.Contains("WDMI") || leadProd.Contains("WFD");
                            cConsistVM.LeadLoco.IsWifiDC = _currentDrivable1.IsWifiDC = leadProd.Contains("WUFP");
                            cConsistVM.LeadLoco.IsNCEBus = _currentDrivable1.IsNCEBus = leadProd.Contains("WFD-3");
                            cConsistVM.LeadLoco.IsNonDrivable = _currentDrivable1.IsNonDrivable = leadProd.Contains("WDMI-6");
                            cConsistVM.TailLoco.IsDCC = tailProd.Contains("WDMI") || tailProd.Contains("WFD");
                            cConsistVM.TailLoco.IsWifiDC = tailProd.Contains("WUFP");
                            cConsistVM.TailLoco.IsNCEBus = tailProd.Contains("WFD-3");
                            cConsistVM.TailLoco.IsNonDrivable = tailProd.Contains("WDMI-6");
                            Speedometer1.SetValue(Grid.ColumnSpanProperty, _currentDrivable1.IsDCC ? 1 : 2);
                            SpecialButtonsScroll1.SetValue(Grid.ColumnSpanProperty, _currentDrivable1.IsDCC ? 3 : 1);
                            SpecialButtonsScroll1.SetValue(Grid.ColumnProperty, _currentDrivable1.IsDCC ? 0 : 2);
                            Speedometer1.IsVisible = SpeedoShutterMessage1.IsVisible = SpeedoShutter1.IsVisible = !_currentDrivable1.IsDCC;
                            TelemetryLabel.IsVisible = Telemetry.IsVisible = !_currentDrivable1.IsDCC;
                            Dcc1.IsVisible = _currentDrivable1.IsDCC && !_dualMode;


                            // For a consist, the DCC configuration is matched against the lead
                            // loco's GUID, not the consist's.
                            _locoService1.DccConfiguration = _configFileManager.DccConfigs.FirstOrDefault(dc => dc.DccConfigGuid == cConsistVM.LeadLoco.DccConfigGuid);
                        }
                    }
                }
                

                if (selected is CapabilityVM || selected is ConsistVM)
                {
                    // The remote sound capability comes from the selection's id. The local
                    // schedule is started on loco 1's channel, and its id is recorded in
                    // _drivable1SoundScheduleId.
                    _remoteSoundService1.SoundCapability = _repository.GetSoundCapability(selected.SoundCapabilityId);
                    _localSoundService.StartSoundSchedule(_currentDrivable1.SoundScheduleUId, Loco1SoundChan);
                    _drivable1SoundScheduleId = _currentDrivable1.SoundScheduleUId;

                    // Initialize1 receives the freshly loaded drivable, not the picker item.
                    Initialize1(_currentDrivable1);

                    Control1Label.Text = selected.DisplayName;

                    // Determine the special consist locomotive (if applicable) in order to fetch the correct special buttons
                    ConfigureSpecialButtons(selected is CapabilityVM
                        ? _currentDrivable1
                        : (_currentDrivable1 as ConsistVM).LeadLoco, SpecialButtons1, 1, _locoService1);
                    SpecialButtonsScroll1.IsVisible = (SpecialButtons1.Children.Any());
                    Dcc1.IsEnabled = Dcc1.IsVisible = _currentDrivable1.IsDCC && !_dualMode;
                    ShowDCCPanel(false);
                }
                else
                {
                    //Disconnect
                    Release1();
                }
                // reentryPrevent1 is true only while picker 2 is rebuilt. This lets code run by
                // that rebuild tell that the change started here.
                reentryPrevent1 = true;
                PopulateLocoPicker2();
                reentryPrevent1 = false;
                
                // The speedometer display is cleared on every permitted change, including a
                // release.
                ClearSpeedo1Display();
                
            }
            else
            {
                // User is attempting to change locomotive while the previous locomotives speed in non zero. Toss a warning and bail
                LocoPicker1.SelectedItem = _currentDrivable1;
                base.DisplayAlert("Invalid Action", "You must stop the current locomotive before controlling a new one!", "OK");
                return;
            }
        }

        /// <summary>
        /// Picker 2 follows the same flow as ChangeDriveLoco1, but uses _heartbeat2VM,
        /// _locoService2 and Loco2SoundChan.
        /// </summary>
        public void OnLocoDrive2Changed(object sender, EventArgs e)
        {
            DrivableVM selected = LocoPicker2.SelectedItem as DrivableVM;
            if (selected != null && _currentDrivable2 != null && selected.DrivableId == _currentDrivable2.DrivableId)
                return;

            if (_heartbeat2VM == null || _heartbeat2VM.demandSpeed == 0)
            {
                Repository repo = new Repository();
                
                if (selected is CapabilityVM)
                {
                    CapabilityVM capability = selected as CapabilityVM;
          
                    _currentDrivable2 = repo.GetControllerById(capability.DrivableId);
                    SetDrivingButtons2Enabled(true);
                    DrivingShutterMessage2.Text = Properties.Resources.AT_DRIVE_CONTACTINGLOCO_TEXT;
                    SpeedoShutterMessage2.Text = Properties.Resources.AT_DRIVE_NO_SPEED;
                    // For a single controller, panel 2 sets only IsDCC and IsNonDrivable from the
                    // product string. It does not touch telemetry or a DCC panel visibility.
                    string prod = capability.Product ?? string.Empty;
                    _currentDrivable2.IsDCC = prod.Contains("WDMI") || prod.Contains("WFD");
                    _currentDrivable2.IsNonDrivable = prod.Contains("WDMI-6");
                    Speedometer2.SetValue(Grid.ColumnSpanProperty, _currentDrivable2.IsDCC ? 1 : 2);
                    SpecialButtonsScroll2.SetValue(Grid.ColumnSpanProperty, _currentDrivable2.IsDCC ? 3 : 1);
                    SpecialButtonsScroll2.SetValue(Grid.ColumnProperty, _currentDrivable2.IsDCC ? 0 : 2);
                    Speedometer2.IsVisible = SpeedoShutter2.IsVisible = SpeedoShutterMessage2.IsVisible = !_currentDrivable2.IsDCC;


                    // As for panel 1, this becomes null when no DCC config GUID matches the
                    // selection.
                    _locoService2.DccConfiguration = _configFileManager.DccConfigs.FirstOrDefault(dc => dc.DccConfigGuid == selected.DccConfigGuid);
                }

                if (selected is ConsistVM)
                {
                    _currentDrivable2 = repo.GetConsistById(selected.DrivableId);
                    SetDrivingButtons2Enabled(true);
                    DrivingShutterMessage2.Text = Properties.Resources.AT_DRIVE_CONTACTINGCONSIST_TEXT;
                    SpeedoShutterMessage2.Text = Properties.Resources.AT_DRIVE_NO_SPEED;
                    if (_currentDrivable2 is ConsistVM)
                    {
                        ConsistVM cConsistVM = _currentDrivable2 as ConsistVM;
                        int iMinSeqNo = cConsistVM.Locos.Min(l => l.SequenceNumber);
                        int iMaxSeqNo = cConsistVM.Locos.Max(l => l.SequenceNumber);
                        // The lead loco is found by the lowest SequenceNumber and the tail by the
                        // highest, as in ChangeDriveLoco1. An empty Locos list makes Min throw.
                        int? leadId = cConsistVM.Locos.FirstOrDefault(l => l.SequenceNumber == iMinSeqNo)?.DrivableId;
                        int? tailId = cConsistVM.Locos.FirstOrDefault(l => l.SequenceNumber == iMaxSeqNo)?.DrivableId;

                        if (leadId.HasValue && tailId.HasValue)
                        {
                            cConsistVM.LeadLoco = repo.GetControllerById(leadId.Value);
                            cConsistVM.TailLoco = repo.GetControllerById(tailId.Value);
                            string leadProd = cConsistVM.LeadLoco.Product ?? string.Empty;
                            string tailProd = cConsistVM.TailLoco.Product ?? string.Empty;
                            // A consist on panel 2 sets all four flags from the lead loco, even
                            // though the single-controller branch above sets only two.
                            cConsistVM.LeadLoco.IsDCC = _currentDrivable2.IsDCC = leadProd.Contains("WDMI") || leadProd.Contains("WFD");
                            cConsistVM.LeadLoco.IsWifiDC = _currentDrivable2.IsWifiDC = leadProd.Contains("WUFP");
                            cConsistVM.LeadLoco.IsNCEBus = _currentDrivable2.IsNCEBus = leadProd.Contains("WFD-3");
                            cConsistVM.LeadLoco.IsNonDrivable = _currentDrivable2.IsNonDrivable = leadProd.Contains("WDMI-6");
                            cConsistVM.TailLoco.IsDCC = tailProd.Contains("WDMI") || tailProd.Contains("WFD");
                            cConsistVM.TailLoco.IsWifiDC = tailProd.Contains("WUFP");
                            cConsistVM.TailLoco.IsNCEBus = tailProd.Contains("WFD-3");
                            cConsistVM.TailLoco.IsNonDrivable = tailProd.Contains("WDMI-6");

                            Speedometer2.SetValue(Grid.ColumnSpanProperty, _currentDrivable2.IsDCC ? 1 : 2);
                            SpecialButtonsScroll2.SetValue(Grid.ColumnSpanProperty, _currentDrivable2.IsDCC ? 3 : 1);
                            SpecialButtonsScroll2.SetValue(Grid.ColumnProperty, _currentDrivable2.IsDCC ? 0 : 2);
                            Speedometer2.IsVisible = SpeedoShutterMessage2.IsVisible = SpeedoShutter2.IsVisible = !_currentDrivable2.IsDCC;

                            _locoService2.DccConfiguration = _configFileManager.DccConfigs.FirstOrDefault(dc => dc.DccConfigGuid == cConsistVM.LeadLoco.DccConfigGuid);
                        }
                    }
                }

                if (selected is CapabilityVM || selected is ConsistVM)
                {
                    // Sound is configured as for panel 1, but on Loco2SoundChan, and the schedule
                    // id goes to _drivable2SoundScheduleId.
                    _remoteSoundService2.SoundCapability = _repository.GetSoundCapability(selected.SoundCapabilityId);
                    _localSoundService.StartSoundSchedule(_currentDrivable2.SoundScheduleUId, Loco2SoundChan);
                    _drivable2SoundScheduleId = _currentDrivable2.SoundScheduleUId;

                    Initialize2(_currentDrivable2);

                    Control2Label.Text = selected.DisplayName;

                    // Determine the special consist locomotive (if applicable) in order to fetch the correct special buttons
                    ConfigureSpecialButtons(selected is CapabilityVM
                        ? _currentDrivable2
                        : (_currentDrivable2 as ConsistVM).LeadLoco, SpecialButtons2, 2, _locoService2);
                    SpecialButtonsScroll2.IsVisible = (SpecialButtons2.Children.Any());
                    // Unlike panel 1, the Dcc2 panel's visibility is not changed here before
                    // ShowDCCPanel(false) is called.
                    ShowDCCPanel(false);
                }
                else
                {
                    //Disconnect
                    Release2();

                }
                // reentryPrevent2 is raised only while picker 1 is repopulated, mirroring
                // reentryPrevent1 for picker 2.
                reentryPrevent2 = true;
                PopulateLocoPicker1();
                reentryPrevent2 = false;

                ClearSpeedo2Display();
            }
            else
            {
                // User is attempting to change locomotive while the previous locomotives speed in non zero. Toss a warning and bail
                LocoPicker2.SelectedItem = _currentDrivable2;
                base.DisplayAlert("Invalid Action", "You must stop the current locomotive before controlling a new one!", "OK");
                return;
            }
        }
    }
}
