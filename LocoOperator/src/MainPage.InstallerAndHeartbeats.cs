/*
 * Runs installer pages P3 to P5 and the two locomotive driving panels. Saving P3 copies the chosen
 * network and typed settings into _homeNetwork and sets up P4, which installs capabilities on a
 * background task and posts progress and list changes back to the main thread. Heartbeat delegates
 * store the latest HeartbeatVM per loco, feed the sound services and post display refreshes; a
 * null heartbeat counts as no response. A per-loco budget, reset to 3 by each good heartbeat and
 * spent by each missed one, decides when a single loco is stopped.
 */
using Contract;
using Contract.Interface;
using Contract.Model;
using Xamarin.Forms;
using System.Threading.Tasks;
using LocoOperator.Properties;
using System.Linq;
using Contract.Enum;
using System;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Collections;

namespace LocoOperator
{
    public partial class MainPage : ContentPage
    {
        #region Installer Pages

        //  Installer P3
        private void OnInstallP3SaveHmNet(object sender, System.EventArgs e)
        {
            // P4 is shown first; the rest of the handler sets up its controls.
            InstallerP3.IsVisible = false;
            InstallerP4.IsVisible = true;

            // Precondition: a ControllerNetVM must be selected in the P2 list, because the
            // following lines dereference the result.
            _homeNetwork = InstallerP2NetworksList.SelectedItem as ControllerNetVM;

            // Surrounding whitespace is removed from the password before it is stored.
            _homeNetwork.Password = InstallP3HomeNetPassword.Text.Trim();

            // A field is overwritten only when its text parses as an integer. For example, "192"
            // sets Subnet1 to 192, while an empty or non-numeric entry keeps the network's
            // existing value.
            int intVal;
            if (int.TryParse(InstallP3HomeNetSubnet1.Text, out intVal))
                _homeNetwork.Subnet1 = intVal;
            if (int.TryParse(InstallP3HomeNetSubnet2.Text, out intVal))
                _homeNetwork.Subnet2 = intVal;
            if (int.TryParse(InstallP3HomeNetSubnet3.Text, out intVal))
                _homeNetwork.Subnet3 = intVal;
            if (int.TryParse(InstallP3IPFirst.Text, out intVal))
                _homeNetwork.StartIP = intVal;
            if (int.TryParse(InstallP3IPLast.Text, out intVal))
                _homeNetwork.EndIP = intVal;

            // Both fields now refer to the same network object, so later changes made through
            // either one are seen by both.
            _operatingNetwork = _homeNetwork;

            // Settings are written only when flagged as changed, and the flag is cleared so the
            // next save starts clean.
            if (_unsavedData)
            {
                SaveAllSettings();
                _unsavedData = false;
            }

            LoadControllers();  // Display any found controllers in center drive page while we're trying to install capabilities

            //  Start looking for needed capabilities on the HomeNet
            ProgressReport.Text = string.Empty;

            // The chained assignment hides both the "none found" label and the "found" label until
            // a check runs.
            NoUninstalledControllersLabel.IsVisible = UninstalledControllersLabel.IsVisible = false;

            // The old capability list is dropped so stale entries are not shown while the new
            // check runs.
            InstallerP4CapabilityList.ItemsSource = null;

            InstallerP4CapabilityList.IsVisible = false;

            InstallP4RecheckButton.IsVisible = false;

            InstallP4InstallButton.IsEnabled = false;

            InstallP4CancelButton.IsEnabled = false;

            //  Make sure we show the progress report, even if it is blank
            ShowProgressReport(true);

            // If capabilities are already known, installing is skipped: Next is enabled and
            // Recheck is offered. Otherwise Install is shown, Next stays disabled, and
            // CheckUninstalledCapabilities looks for capabilities to install.
            if (_capabilities.Any())
            {
                InstallerP4Msg1.IsVisible = false;
                InstallP4InstallButton.IsVisible = false;
                InstallP4NextButton.IsEnabled = true;
                InstallerP4Explain2.IsVisible = true;
                InstallP4RecheckButton.IsVisible = true;
            }
            else
            {
                InstallerP4Msg1.IsVisible = true;
                InstallP4InstallButton.IsVisible = true;
                InstallP4NextButton.IsEnabled = false;
                InstallP4RecheckButton.IsVisible = false;
                InstallerP4Explain2.IsVisible = false;

                CheckUninstalledCapabilities();
            }
        }

        //  Installer P4
        private void OnInstallerP4CapabilitySelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Install can be pressed only while a capability is selected.
            InstallP4InstallButton.IsEnabled = InstallerP4CapabilityList.SelectedItem != null;
        }

        private void OnInstallP4Recheck(object sender, System.EventArgs e)
        {
            // All four buttons are disabled while the recheck runs; nothing in this handler
            // enables them again.
            InstallP4InstallButton.IsEnabled = false;
            InstallP4CancelButton.IsEnabled = false;
            InstallP4NextButton.IsEnabled = false;
            InstallP4RecheckButton.IsEnabled = false;

            CheckUninstalledCapabilities();
        }

        private void OnInstallP4Install(object sender, System.EventArgs e)
        {
            // The report is cleared so it shows only this install's progress.
            ProgressReport.Text = string.Empty;

            InstallP4InstallButton.IsEnabled = false;
            InstallP4CancelButton.IsEnabled = false;
            InstallP4NextButton.IsEnabled = false;

            // The selection is read on the UI thread before Task.Run, so the background work uses
            // the item selected at the moment of the click.
            CapabilityDetailsVM capability = InstallerP4CapabilityList.SelectedItem as CapabilityDetailsVM;
            // The install runs on a thread-pool thread. Each progress string is posted to the main
            // thread and appended as its own line, and the list update is posted after
            // InstallControllerOnHomeNet returns.
            Task.Run(() =>
            {
                _locoService1.InstallControllerOnHomeNet(_homeNetwork, capability, progress =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ProgressReport.Text = ProgressReport.Text + progress + "\n";
                    });
                });

                Device.BeginInvokeOnMainThread(() =>
                {
                    // The installed capability is removed from the list. ItemsSource is then set
                    // to null and back to the same list so the view rebuilds, since List<T> raises
                    // no change notifications.
                    var list = InstallerP4CapabilityList.ItemsSource as List<CapabilityDetailsVM>;
                    list.Remove(capability);
                    InstallerP4CapabilityList.ItemsSource = null;
                    InstallerP4CapabilityList.ItemsSource = list;

                    // The first remaining capability is selected, so Install stays enabled only
                    // while something is left to install.
                    InstallerP4CapabilityList.SelectedItem = list.FirstOrDefault();
                    InstallP4InstallButton.IsEnabled = InstallerP4CapabilityList.SelectedItem != null;
                    InstallP4CancelButton.IsEnabled = true;
                    InstallP4NextButton.IsEnabled = true;

                    InstallerP4Msg1.IsVisible = false;

                    // The assignment inside the condition sets Install's visibility, and Recheck
                    // takes the opposite state. With two capabilities left, Install is visible and
                    // Recheck hidden; with none left, Install is hidden and Recheck visible.
                    if ((InstallP4InstallButton.IsVisible = list.Any()) == true)
                        InstallP4RecheckButton.IsVisible = false;
                    else
                        InstallP4RecheckButton.IsVisible = true;
                });
            });
        }

        private void OnInstallP4Next(object sender, System.EventArgs e)
        {
            // Every installer page is hidden, not just P4, before P5 is shown.
            InstallerP1.IsVisible = false;
            InstallerP2.IsVisible = false;
            InstallerP3.IsVisible = false;
            InstallerP4.IsVisible = false;
            InstallerP5.IsVisible = true;

            // Drive is enabled only when at least one controller capability was found.
            int numberControllers = _capabilities.Count();
            InstallP5NumberFound.Text = numberControllers.ToString();
            InstallP5LayoutsFound.Text = _layoutCapabilities.Count().ToString();

            InstallP5FinishButton.IsVisible = false;
            InstallP5CancelButton.IsVisible = true;
            InstallP5DriveButton.IsEnabled = numberControllers > 0;

            ShowProgressReport(true);
        }

        // Installer P5
        private void OnInstallP5ScanButton(object sender, EventArgs e)
        {
            // The scan switches to the locos view with the tabs enabled.
            EnableTabs(true);
            HidePages();
            LocosView.IsVisible = true;
            LocosMainView.IsVisible = true;
            LocosUnavailable.IsVisible = false;
            LoadControllers();

            // The callback is assigned before DoScan so it is in place when the scan finishes. It
            // stores _newCapabilities, returns to P5 with refreshed counts, and shows Finish in
            // place of Cancel.
            scanDone = () =>
            {
                _repository.UpdateLocoControllers(_newCapabilities);
                ScanCleared();

                EnableTabs(false);
                HidePages();
                InstallView.IsVisible = true;

                int numberControllers = _capabilities.Count();
                InstallP5NumberFound.Text = numberControllers.ToString();
                InstallP5LayoutsFound.Text = _layoutCapabilities.Count().ToString();

                InstallerP3.IsVisible = false;

                InstallerP5.IsVisible = true;
                InstallP5FinishButton.IsVisible = true;
                InstallP5CancelButton.IsVisible = false;
                InstallP5DriveButton.IsEnabled = numberControllers > 0;
            };

            DoScan();
        }

        /// <summary>
        /// Enables the tabs and switches to the driving view.
        /// </summary>
        private void OnInstallP5DriveButton(object sender, EventArgs e)
        {
            EnableTabs(true);
            HidePages();
            DrivingView.IsVisible = true;

            // Picker 1 is set to index 1 only when capabilities exist.
            if (_capabilities.Count() > 0)
            {
                LocoPicker1.SelectedIndex = 1;
            }
        }
        #endregion

        #region Common Action

        /// <summary>
        /// Both overloads post the alert to the main thread, so they can be called from background
        /// code. This single-button form always runs acceptCallback after the alert is dismissed,
        /// so acceptCallback must not be null.
        /// </summary>
        private void DisplayAlertOnMainThread(string title, string message, string accept, System.Action acceptCallback)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert(title, message, accept);
                acceptCallback();
            });
        }

        /// <summary>
        /// acceptCallback runs when the accept button is chosen. cancelCallback is optional and
        /// runs only when cancel is chosen and a callback was supplied.
        /// </summary>
        private void DisplayAlertOnMainThread(string title, string message, string accept, string cancel, System.Action acceptCallback, System.Action cancelCallback = null)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await DisplayAlert(title, message, accept, cancel))
                {
                    acceptCallback();
                }
                else if (cancelCallback != null)
                {
                    cancelCallback();
                }
            });
        }
        #endregion

        #region Drive Locomotive

        /// <summary>
        /// The parameters object is created on first use and then reused for every loco 1
        /// heartbeat. The same instance is passed to both sound services.
        /// </summary>
        private LocoOperatingParameters LocoOperatingParameters1 => _locoOperatingParameters ?? (_locoOperatingParameters = new LocoOperatingParameters());

        /// <summary>
        /// Stores the heartbeat in _heartbeat1VM so UpdateTelemetryDisplay1 can read it later on
        /// the main thread.
        /// </summary>
        public void HeartBeatDelegate1(HeartbeatVM heartbeat)
        {
            _heartbeat1VM = heartbeat;
            if (_heartbeat1VM != null)
            {
                // Loco1NonResponseAction spends this budget. After a reset to 3, three consecutive
                // null heartbeats count it down to 0, and the fourth stops the loco.
                _heartbeatFailStopCount1 = 3;
                // The posted refresh reads the _heartbeat1VM field when it runs, so it shows
                // whichever heartbeat is newest at that moment.
                Device.BeginInvokeOnMainThread(UpdateTelemetryDisplay1);

                LocoOperatingParameters1.ScaleSpeed = _heartbeat1VM.scaleSpeed;
                LocoOperatingParameters1.Demand = _heartbeat1VM.demandSpeed;
                // The first IP address of the current drivable is passed to the sound services;
                // a heartbeat arriving after the drivable was released passes none.
                LocoOperatingParameters1.IpAddress = _currentDrivable1?.IPAddresses.FirstOrDefault();
                _localSoundService.UpdateOperatingParameters(Loco1SoundChan, LocoOperatingParameters1);
                _remoteSoundService1.UpdateOperatingParameters(LocoOperatingParameters1);
            }
            else // No response from puck
            {
                // The display is cleared and the no-response handling runs as two separate
                // main-thread posts.
                Device.BeginInvokeOnMainThread(ClearTelemetryDisplay);
                Device.BeginInvokeOnMainThread(Loco1NonResponseAction);
            }
        }

        public void HeartBeatDelegate2(HeartbeatVM heartbeat)
        {
            // Loco 2 sends speeds only to the local sound channel, building a new parameters
            // object for each heartbeat and passing no IP address.
            _heartbeat2VM = heartbeat;
            if (_heartbeat2VM != null)
            {
                _heartbeatFailStopCount2 = 3;
                Device.BeginInvokeOnMainThread(UpdateTelemetryDisplay2);

                _localSoundService.UpdateOperatingParameters(Loco2SoundChan, new LocoOperatingParameters
                {
                    ScaleSpeed = _heartbeat2VM.scaleSpeed,
                    Demand = _heartbeat2VM.demandSpeed,
                });
            }
            else
            {
                // When loco 2 stops responding, only its speedometer is cleared before the
                // no-response handling.
                Device.BeginInvokeOnMainThread(() => ClearSpeedo2Display());
                Device.BeginInvokeOnMainThread(Loco2NonResponseAction);
            }
        }

        /// <summary>
        /// Copies the "sSID" and "password" heartbeat entries into the home-controller fields on
        /// the main thread. A missing key shows an empty string. Each entry is expected to be a
        /// JValue, and a value that is not a string yields null text through the `as` cast.
        /// </summary>
        public void LayoutHeartBeatDelegate(ControllableLayoutCapabilityVM capability, IDictionary<string, object> heartbeatData)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ControllerHomeSSID.Text = heartbeatData.ContainsKey("sSID") ? (heartbeatData["sSID"] as JValue).Value as string : String.Empty;
                ControllerHomePassword.Text = heartbeatData.ContainsKey("password") ? (heartbeatData["password"] as JValue).Value as string : String.Empty;
            });
        }

        private void UpdateControllerDetails()
        {
        }

        /// <summary>
        /// The chained assignment gives all four controls the same enabled state.
        /// </summary>
        private void EnableDrivingModeControls1(bool enabled) => DriveModeBt1.IsEnabled = BreakLink1.IsEnabled = DirectionBt1.IsEnabled = LocoPicker1.IsEnabled = enabled;

        private void EnableDrivingModeControls2(bool enabled) => DriveModeBt2.IsEnabled = BreakLink2.IsEnabled = DirectionBt2.IsEnabled = LocoPicker2.IsEnabled = enabled;

        private void UpdateTelemetryDisplay1()
        {
            // Drive mode, brake, direction and the picker are usable only while loco 1's scale
            // speed is exactly zero, so they stay locked while the loco moves.
            EnableDrivingModeControls1(_heartbeat1VM.scaleSpeed == 0d);

            CurSpeed.Text = _heartbeat1VM.scaleSpeed.ToString();
            Demand.Text = _heartbeat1VM.demandSpeed.ToString();
            TSpd.Text = _heartbeat1VM.tSpd.ToString();
            MSpd.Text = _heartbeat1VM.mSpd.ToString();
            PR.Text = _heartbeat1VM.pR.ToString();
            PT.Text = _heartbeat1VM.pT.ToString();
            DT.Text = _heartbeat1VM.dT.ToString();
            IT.Text = _heartbeat1VM.iT.ToString();
            DC.Text = _heartbeat1VM.duty.ToString();
            RC.Text = _heartbeat1VM.restartCount.ToString();

            // The current is divided by 1000 and shown with three decimals, padded to width 4. For
            // example, 1250 shows as "1.250".
            MC.Text = String.Format("{0,4:F3}", _heartbeat1VM.current / 1000.0);

            // although we show max Power used, we only use it for 
            // KV display calculations
            if (_heartbeat1VM.power > _maxKAV)
            {
                _maxKAV = _heartbeat1VM.power;
            }

            // Power is scaled against the highest power seen so far onto the speedometer range,
            // e.g. power 40 with _maxKAV 80 shows half of SpeedometerMaxMph. While _maxKAV is
            // still zero, 0 is shown.
            KV.Text = String.Format("{0,3:F0}", _maxKAV == 0 ? 0 : (((double)_heartbeat1VM.power / _maxKAV) * SpeedometerMaxMph));

            CLE.Text = _heartbeat1VM.cLim.ToString();

            // Update speed display
            double displayVal;
            // For a consist, the slider and the speedometer use averages across member locos. For
            // example, scale speeds of 20 and 22 display as 21.
            double sliderVal = 0;
            if (_currentDrivable1 is ConsistVM)
            {
                double scaleSpeed = 0;
                var consist = _currentDrivable1 as ConsistVM;
                foreach (var loco in consist.Locos)
                {
                    sliderVal += loco.FilteredTargetReturned;
                    scaleSpeed += loco.ScaleSpeed;
                }
                // All member locos should have the same speed values
                displayVal = scaleSpeed / consist.Locos.Count();
                sliderVal /= consist.Locos.Count();

                // The slider follows telemetry only while Hunting is true. tap1InProgress is true
                // only during this programmatic assignment, so code that checks it can tell the
                // change came from a heartbeat.
                if (Speed1.Hunting)
                {
                    tap1InProgress = true;
                    Speed1.Value = sliderVal;
                    tap1InProgress = false;
                }
            }
            else
            {
                sliderVal = _heartbeat1VM.filteredTarget;
                if (Speed1.Hunting)
                {
                    tap1InProgress = true;
                    Speed1.Value = sliderVal;
                    tap1InProgress = false;
                }
                displayVal = _heartbeat1VM.scaleSpeed;
            }

            // Switch units for speedometer, NOTE: should not be in number boxes since they have SPD labels
            if (_lengthUnitsSetting == SpeedUnit.KPH)
            {
                // In KPH mode the speed is multiplied by MilesToKilometers; otherwise it is shown
                // unchanged.
                Speedometer1.Value = MilesToKilometers * displayVal;
            }
            else
            {
                Speedometer1.Value = displayVal;
            }

            if (_currentDrivable1 != null)
            {
                // A non-drivable selection is covered by the driving shutter with its explanatory
                // text.
                if (_currentDrivable1.IsNonDrivable)
                {
                    DrivingShutter1.IsVisible = true;
                    DrivingShutterMessage1.Text = LocoOperator.Properties.Resources.AT_DRIVE_NON_DRIVABLE_TEXT;
                }
                else
                    DrivingShutter1.IsVisible = false;

                // Headlight and rearlight controls are shown only for drivables that are not DCC.
                Headlight1.IsVisible = Rearlight1.IsVisible = !_currentDrivable1.IsDCC;

                // Any good heartbeat with a drivable selected lifts the speed and tuning shutters
                // that Loco1NonResponseAction raised.
                SpeedoShutter1.IsVisible = false;
                TuningShutter.IsVisible = false;
            }
            else
                _maxKAV = 0;    // reset if we're not controlling a loco
        }

        private void UpdateTelemetryDisplay2()
        {
            // Mirrors UpdateTelemetryDisplay1 for loco 2, but without the numeric readouts or
            // power scaling.
            EnableDrivingModeControls2(_heartbeat2VM.scaleSpeed == 0d);

            // Update speed display
            double displayVal;
            double sliderVal = 0;
            if (_currentDrivable2 is ConsistVM)
            {
                double scaleSpeed = 0;
                var consist = _currentDrivable2 as ConsistVM;
                foreach (var loco in consist.Locos)
                {
                    sliderVal += loco.FilteredTargetReturned;
                    scaleSpeed += loco.ScaleSpeed;
                }
                // All member locos should have the same speed values
                displayVal = scaleSpeed / consist.Locos.Count();
                sliderVal /= consist.Locos.Count();

                if (Speed2.Hunting)
                {
                    tap2InProgress = true;
                    Speed2.Value = sliderVal;
                    tap2InProgress = false;
                }
            }
            else
            {
                sliderVal = _heartbeat2VM.filteredTarget;
                if (Speed2.Hunting)
                {
                    tap2InProgress = true;
                    Speed2.Value = sliderVal;
                    tap2InProgress = false;
                }
                displayVal = _heartbeat2VM.scaleSpeed;
            }

            if (_lengthUnitsSetting == SpeedUnit.KPH)
            {
                    Speedometer2.Value = MilesToKilometers * displayVal;
            }
            else
            {
                Speedometer2.Value = displayVal;
            }

            if (_currentDrivable2 != null)
            {
                if (_currentDrivable2.IsNonDrivable)
                {
                    DrivingShutter2.IsVisible = true;
                    DrivingShutterMessage2.Text = LocoOperator.Properties.Resources.AT_DRIVE_NON_DRIVABLE_TEXT;
                }
                else
                    DrivingShutter2.IsVisible = false;

                // Here the lights are shown only when the drivable has no DCC configuration,
                // meaning DccConfigGuid is Guid.Empty.
                Headlight2.IsVisible = Rearlight2.IsVisible = _currentDrivable2.DccConfigGuid == Guid.Empty;

                SpeedoShutter2.IsVisible = false;
            }
        }

        /// <summary>
        /// Clears loco 1's numeric readouts and both speedometers.
        /// </summary>
        private void ClearTelemetryDisplay()
        {
            CurSpeed.Text = Demand.Text = TSpd.Text = MSpd.Text = PR.Text = PT.Text = DT.Text = IT.Text = string.Empty;
            ClearSpeedo1Display();
            ClearSpeedo2Display();
        }

        private void ClearSpeedo1Display()
        {
            // The value is set to 10 before 0, so the final assignment is always a change even
            // when the speedometer already read 0.
            Speedometer1.Value = 10;
            Speedometer1.Value = 0;
        }

        private void ClearSpeedo2Display()
        {
            Speedometer2.Value = 10;
            Speedometer2.Value = 0;
        }

        private void CloseDrivingShutter1() => DrivingShutter1.IsVisible = true;

        /// <summary>
        /// Runs once for each missed loco 1 heartbeat. It raises the shutters, with text that
        /// depends on whether a drivable is selected.
        /// </summary>
        private void Loco1NonResponseAction()
        {
            DrivingShutter1.IsVisible = true;
            SpeedoShutter1.IsVisible = true;
            TuningShutter.IsVisible = true;

            if (_currentDrivable1 != null)
            {
                SpeedoShutterMessage1.Text = LocoOperator.Properties.Resources.AT_DRIVE_NO_SPEED;
                DrivingShutterMessage1.Text = LocoOperator.Properties.Resources.AT_DRIVE_NORESPONSE_TEXT;
                TuningShutterMessage.Text = LocoOperator.Properties.Resources.AT_DRIVE_NORESPONSE_TEXT;

                if (_currentDrivable1 is ConsistVM)
                {
                    // A consist is stopped on the very first missed heartbeat, without waiting for
                    // the budget to run out.
                    _locoService1.Stop();
                    Speed1.Value = 0;
                }
            }
            else
            {
                SpeedoShutterMessage1.Text = LocoOperator.Properties.Resources.AT_DRIVE_NO_SPEED;
                DrivingShutterMessage1.Text = LocoOperator.Properties.Resources.AT_DRIVE_NOLOCOSELECTED_TEXT;
            }

            //Stop the train Faster
            if (_heartbeatFailStopCount1 > 0)
            {
                // Counts down the budget that HeartBeatDelegate1 resets on each good heartbeat.
                _heartbeatFailStopCount1--;
            }
            else
            {
                // Once the budget reaches 0, every further missed heartbeat stops loco 1 and sets
                // its slider to 0.
                _locoService1.StopWithoutUpdate();
                Speed1.Value = 0;
            }
        }

        /// <summary>
        /// Mirrors Loco1NonResponseAction for loco 2, but with no tuning shutter.
        /// </summary>
        private void Loco2NonResponseAction()
        {
            DrivingShutter2.IsVisible = true;
            SpeedoShutter2.IsVisible = true;

            if (_currentDrivable2 != null)
            {
                SpeedoShutterMessage2.Text = LocoOperator.Properties.Resources.AT_DRIVE_NO_SPEED;
                DrivingShutterMessage2.Text = LocoOperator.Properties.Resources.AT_DRIVE_NORESPONSE_TEXT;

                if (_currentDrivable2 is ConsistVM)
                {
                    _locoService2.Stop();
                    Speed2.Value = 0;
                }
            }
            else
            {
                SpeedoShutterMessage2.Text = LocoOperator.Properties.Resources.AT_DRIVE_NO_SPEED;
                DrivingShutterMessage2.Text = LocoOperator.Properties.Resources.AT_DRIVE_NOLOCOSELECTED_TEXT;
            }

            //Stop the train Faster
            if (_heartbeatFailStopCount2 > 0)
            {
                _heartbeatFailStopCount2--;
            }
            else
            {
                // After the budget is spent, loco 2 is stopped on every further missed heartbeat.
                _locoService2.StopWithoutUpdate();
                Speed2.Value = 0;
            }
        }
        #endregion

        #region MENU ACTIONS
        /// <summary>
        /// Opens the help address stored in the resources with the platform's URI handler.
        /// </summary>
        public void OnHelpOpenOnline(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri(LocoOperator.Properties.Resources.PT_ONLINEHELP_URL));
        }

        public void OnHelpOpenQuickStart(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri(LocoOperator.Properties.Resources.PT_OPENQUICKSTART_URL));
        }
        #endregion

    }
}
