using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Contract;
using Contract.Interface;
using Contract.Model;
using LocoOperator.Service;

namespace LocoOperator
{
    /// <summary>
    /// The main page.
    /// </summary>
    public partial class MainPage
    {
        #region EventHandlers

        /// <summary>
        /// Handles a click on the single/dual button widget.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        public void OnSingleDual(object sender, EventArgs e)
        {
            // The button has already moved to its new StateId when this runs, so a refused change
            // must put the button back.
            var but = sender as Controls.ImageSequenceButton;

            // You can't change from dual to single if the locomotive is moving
            if (_heartbeat2VM == null || _heartbeat2VM.demandSpeed == 0)
            {
                // Or if you are in token mode and you have joined a drivable. You have to disconnect first.
                if (_currentDrivable2 == null)
                {
                    // StateId 1 means dual mode.
                    _dualMode = but.StateId == 1;
                    ConfigureSingleDualModeDisplay();
                    return;
                }
            }

            // Reached when the second locomotive is moving or a second drivable is joined. The
            // mode is left as it was.
            DisplayAlert(Properties.Resources.AT_DRIVE_SINGLEDUAL_TITLE,
                Properties.Resources.AT_DRIVE_SINGLEDUAL_TEXT,
                Properties.Resources.AT_GENERAL_OK);

            // Restores the button to the mode that is actually in force.
            but.StateId = _dualMode ? 1 : 0;
        }

        /// <summary>
        /// Moves both locomotives' controls between grid layouts. In dual mode loco 1 uses columns
        /// 1 to 3 and loco 2 uses columns 4 to 6. In single mode loco 1's controls span two columns
        /// each and loco 2's are hidden.
        /// </summary>
        private void ConfigureSingleDualModeDisplay()
        {
            if (_dualMode)
            {
                LocoPicker1.SetValue(Grid.ColumnProperty, 2);
                LocoPicker1.SetValue(Grid.ColumnSpanProperty, 1);
                Driving1.SetValue(Grid.ColumnProperty, 1);
                Driving1.SetValue(Grid.ColumnSpanProperty, 1);
                BreakLink1.SetValue(Grid.ColumnProperty, 3);
                BreakLink1.SetValue(Grid.ColumnSpanProperty, 1);

                LocoPicker2.SetValue(Grid.ColumnProperty, 5);
                LocoPicker2.SetValue(Grid.ColumnSpanProperty, 1);
                Driving2.SetValue(Grid.ColumnProperty, 4);
                Driving2.SetValue(Grid.ColumnSpanProperty, 1);
                BreakLink2.SetValue(Grid.ColumnProperty, 6);
                BreakLink2.SetValue(Grid.ColumnSpanProperty, 1);

                Driving2.IsVisible = LocoPicker2.IsVisible = BreakLink2.IsVisible = true;

                // Telemetry is forced back to the speedometer view before it is disabled, since
                // the disabled button could not switch it back later.
                Telemetry.StateId = 0;
                Telemetry.IsEnabled = false;
                Dcc1.IsEnabled = false;

                UpdateTeletryDisplay(false);

                SpeedControl1.SetValue(Grid.ColumnProperty, 2);
                SpeedControl1.SetValue(Grid.ColumnSpanProperty, 1);
                SpeedControl2.SetValue(Grid.ColumnProperty, 4);
                SpeedControl2.SetValue(Grid.ColumnSpanProperty, 1);

                Headlight1.SetValue(Grid.ColumnProperty, 3);
                Headlight1.SetValue(Grid.ColumnSpanProperty, 1);
                Rearlight1.SetValue(Grid.ColumnProperty, 3);
                Rearlight1.SetValue(Grid.ColumnSpanProperty, 1);
                Rearlight1.SetValue(Grid.ColumnProperty, 3);
                Rearlight1.SetValue(Grid.ColumnSpanProperty, 1);
                Direction1.SetValue(Grid.ColumnProperty, 3);
                Direction1.SetValue(Grid.ColumnSpanProperty, 1);
                DrivingMode1.SetValue(Grid.ColumnProperty, 3);
                DrivingMode1.SetValue(Grid.ColumnSpanProperty, 1);
                Stop1.SetValue(Grid.ColumnProperty, 3);
                Stop1.SetValue(Grid.ColumnSpanProperty, 1);

                Headlight2.SetValue(Grid.ColumnProperty, 5);
                Headlight2.SetValue(Grid.ColumnSpanProperty, 1);
                Rearlight2.SetValue(Grid.ColumnProperty, 5);
                Rearlight2.SetValue(Grid.ColumnSpanProperty, 1);
                Rearlight2.SetValue(Grid.ColumnProperty, 5);
                Rearlight2.SetValue(Grid.ColumnSpanProperty, 1);
                Direction2.SetValue(Grid.ColumnProperty, 5);
                Direction2.SetValue(Grid.ColumnSpanProperty, 1);
                DrivingMode2.SetValue(Grid.ColumnProperty, 5);
                DrivingMode2.SetValue(Grid.ColumnSpanProperty, 1);
                Stop2.SetValue(Grid.ColumnProperty, 5);
                Stop2.SetValue(Grid.ColumnSpanProperty, 1);

                Control2Label.IsVisible =
                    SpeedControl2.IsVisible =
                        Headlight2.IsVisible =
                            Rearlight2.IsVisible =
                                Direction2.IsVisible =
                                    DrivingMode2.IsVisible =
                                        Stop2.IsVisible = true;

                Control1Label.SetValue(Grid.ColumnSpanProperty, 2);

                Speedometer1.SetValue(Grid.RowSpanProperty, 2);
                SpecialButtonsScroll1.SetValue(Grid.RowSpanProperty, 2);
                Speedometer2.IsVisible = true;

                DrivingShutter1.SetValue(Grid.ColumnSpanProperty, 2);
                DrivingShutter1.SetValue(Grid.ColumnProperty, 2);
                DrivingShutter1.IsVisible = true;
                DrivingShutter2.IsVisible = true;

                SpeedoShutter1.SetValue(Grid.RowSpanProperty, 2);
                SpeedoShutter1.IsVisible = true;
                SpeedoShutter2.IsVisible = true;

                // Dcc1 is disabled in dual mode, so any DCC view is left here rather than through
                // that button.
                ExitDccView();
            }
            else
            {
                // Single mode: the picker covers columns 2 to 4 and the break link covers columns
                // 5 and 6.
                LocoPicker1.SetValue(Grid.ColumnProperty, 2);
                LocoPicker1.SetValue(Grid.ColumnSpanProperty, 3);
                BreakLink1.SetValue(Grid.ColumnProperty, 5);
                BreakLink1.SetValue(Grid.ColumnSpanProperty, 2);

                Driving2.IsVisible = LocoPicker2.IsVisible = BreakLink2.IsVisible = false;

                // Re-enabling does not reapply _telemetryOn. The speedometer view stays shown
                // until Telemetry is pressed again.
                Telemetry.IsEnabled = true;
                Dcc1.IsEnabled = true;

                SpeedControl1.SetValue(Grid.ColumnProperty, 2);
                SpeedControl1.SetValue(Grid.ColumnSpanProperty, 2);

                Headlight1.SetValue(Grid.ColumnProperty, 4);
                Headlight1.SetValue(Grid.ColumnSpanProperty, 2);
                Rearlight1.SetValue(Grid.ColumnProperty, 4);
                Rearlight1.SetValue(Grid.ColumnSpanProperty, 2);
                Rearlight1.SetValue(Grid.ColumnProperty, 4);
                Rearlight1.SetValue(Grid.ColumnSpanProperty, 2);
                Direction1.SetValue(Grid.ColumnProperty, 4);
                Direction1.SetValue(Grid.ColumnSpanProperty, 2);
                DrivingMode1.SetValue(Grid.ColumnProperty, 4);
                DrivingMode1.SetValue(Grid.ColumnSpanProperty, 2);
                Stop1.SetValue(Grid.ColumnProperty, 4);
                Stop1.SetValue(Grid.ColumnSpanProperty, 2);

                Control2Label.IsVisible = SpeedControl2.IsVisible = Headlight2.IsVisible = Rearlight2.IsVisible = Direction2.IsVisible = DrivingMode2.IsVisible = Stop2.IsVisible = false;
                Control1Label.SetValue(Grid.ColumnSpanProperty, 4);

                Speedometer1.SetValue(Grid.RowSpanProperty, 2);
                Speedometer2.IsVisible = false;
                SpecialButtonsScroll1.SetValue(Grid.RowSpanProperty, 4);
                SpecialButtonsScroll2.IsVisible = false;

                // One shutter covers columns 0 to 5 in single mode. The per-locomotive shutters
                // are hidden.
                DrivingShutter1.SetValue(Grid.ColumnProperty, 0);
                DrivingShutter1.SetValue(Grid.ColumnSpanProperty, 6);
                DrivingShutter1.IsVisible = true;
                DrivingShutter2.IsVisible = false;
                SpeedoShutter1.IsVisible = false;
                SpeedoShutter2.IsVisible = false;
            }
        }

        /// <summary>
        /// Handles long presses on the Single/Dual button.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        public void OnSingleDualButtonLongPressed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Handle release in single mode.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Event args.</param>
        public void OnReleaseButtonClicked1(object sender, EventArgs e)
        {
            // You can't release the locomotive if it is moving
            if (_heartbeat1VM == null || _heartbeat1VM.demandSpeed == 0)
            {
                // A null heartbeat view model counts as stationary, so release is allowed before
                // any heartbeat has arrived.
                Release1();
            }
            else
            {
                DisplayAlert("Invalid Action",
                    "You must stop the current locomotive before releasing control!",
                    "OK");
            }
        }

        /// <summary>
        /// Handle release in dual mode.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Event args.</param>
        public void OnReleaseButtonClicked2(object sender, EventArgs e)
        {
            // You can't release the locomotive if it is moving
            if (_heartbeat2VM == null || _heartbeat2VM.demandSpeed == 0)
            {
                // Same rule for loco 2: no heartbeat, or a demand speed of zero, permits release.
                Release2();
            }
            else
            {
                DisplayAlert("Invalid Action",
                    "You must stop the current locomotive before releasing control!",
                    "OK");
            }
        }

        /// <summary>
        /// Handle image button clicks.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Event args.</param>
        public void ImageButtonClicked(object sender, EventArgs e)
        {
            // The sender must be an Image whose first gesture recognizer is a TapGestureRecognizer
            // carrying a string tag.
            string tag = ((sender as Image).GestureRecognizers.First() as TapGestureRecognizer)
                .CommandParameter as string;

            // Only the "Stop" tag is acted on, and only while loco 1 has a joined drivable.
            if (_currentDrivable1 != null)
            {
                if (tag == "Stop")
                {
                    _locoService1.Stop();
                    Speed1.Value = 0.0;
                }
            }
        }

        /// <summary>
        /// Handle click in scan widget.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Event args.</param>
        public void OnScanClicked(object sender, EventArgs e)
        {
            // The completion action is set before the scan starts. When the scan finishes it
            // stores _newCapabilities and then clears the scan state.
            scanDone = () =>
            {
                _repository.UpdateLocoControllers(_newCapabilities);
                ScanCleared();
            };

            DoScan();
        }

        /// <summary>
        /// Handle click in net scan widget.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Event args.</param>
        public void OnNetScanClicked(object sender, EventArgs e)
        {
            // DependencyService.Get returns null when a platform registers no implementation, so
            // each scan runs only where its service exists.
            var wiredLanService = DependencyService.Get<IWiredLanService>();

            if (wiredLanService != null)
            {
                DoWiredLanNetScan(wiredLanService, null);
            }

            var wifiService2 = DependencyService.Get<IWifiService2>();

            if (wifiService2 != null)
            {
                // Only the Wi-Fi scan refreshes the settings view when it completes.
                DoWifiNetScan(wifiService2, null, () => UpdateSettingsView());
            }
        }

        /// <summary>
        /// Handle a telemetry view change message.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Event args.</param>
        public void OnTelemetryClicked(object sender, EventArgs e)
        {
            var but = sender as Controls.ImageSequenceButton;
            var stateId = but.StateId;

            // StateId 1 shows telemetry and 0 shows the speedometer.
            _telemetryOn = stateId == 1;

            UpdateTeletryDisplay(_telemetryOn);
        }

        /// <summary>
        /// Handle a drive control view change message.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Event args.</param>
        public void OnAutoDriveClicked(object sender, EventArgs e)
        {
            var but = sender as Controls.ImageSequenceButton;
            var stateId = but.StateId;

            _controlModeAuto = stateId == 1; // autoOn

            // In auto mode a tap sets a target rather than stepping the speed, so the tap step is
            // zero.
            if (stateId == 1)
            {
                _controlModeAuto = true;

                Speed1.TapDelta = Speed2.TapDelta = 0;
            }
            else
            {
                // Leaving auto mode cancels any target seeking on both gauges.
                Speed1.Hunting = Speed2.Hunting = false;

                _controlModeAuto = false;
                Speed1.TapDelta = Speed2.TapDelta = _tapDelta;
                // DemandIncrement is restored here for both services but is not changed on
                // entering auto mode.
                _locoService1.DemandIncrement = _locoService2.DemandIncrement = _tapDelta;
            }
        }
        
        /// <summary>
        /// Handle a control mode selection.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Event args.</param>
        public void OnControlModeClicked(object sender, EventArgs e)
        {
            var but = sender as Controls.ImageSequenceButton;
            var stateId = but.StateId;

            // The mapping is inverted: state 0 sends control mode 1, and any other state sends 0.
            // Only loco 1's service is changed.
            _locoService1.SetControlMode(stateId == 0 ? 1 : 0);
        }

        /// <summary>
        /// Update the telemetry display.
        /// </summary>
        /// <param name="telemetryOn">Indication of the type of display.</param>
        private void UpdateTeletryDisplay(bool telemetryOn)
        {
            TelemetryView.IsVisible = telemetryOn;
            SpeedoView.IsVisible = !telemetryOn;
        }

        /// <summary>
        /// Handle head light on/off message.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Event args.</param>
        public void OnHeadlight1Clicked(object sender, EventArgs e)
        {
            var but = sender as Controls.ImageSequenceButton;
            var stateId = but.StateId;

            // The service returns the light setting it applied. That value is stored on the
            // drivable and persisted. A drivable must be joined, or this dereferences null.
            _currentDrivable1.FLights = _locoService1.SetFLghts(stateId);
            _repository.UpdateDrivable(_currentDrivable1);
        }

        /// <summary>
        /// Handle rear light on/off message.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Event args.</param>
        public void OnRearlight1Clicked(object sender, EventArgs e)
        {
            var but = sender as Controls.ImageSequenceButton;
            var stateId = but.StateId;

            _currentDrivable1.RLights = _locoService1.SetRLghts(stateId);
            _repository.UpdateDrivable(_currentDrivable1);
        }

        /// <summary>
        /// Handle direction change message.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Event args.</param>
        public void OnDirection1Clicked(object sender, EventArgs e)
        {
            // You can't change locomotive direction while it is moving
            if (_heartbeat1VM == null || _heartbeat1VM.demandSpeed == 0)
            {
                var but = sender as Controls.ImageSequenceButton;
                var stateId = but.StateId;

                // State 0 requests direction 1 and any other state requests 0. The returned value
                // is saved as Forward.
                _currentDrivable1.Forward = _locoService1.SetDirection(stateId != 0 ? 0 : 1);
                _repository.UpdateDrivable(_currentDrivable1);

                return;
            }

            DisplayAlert("Invalid Action",
                "You must stop the locomotive before changing direction!",
                "OK");

            // The button is reset from the service's direction using the inverse mapping, so
            // direction 1 gives state 0.
            DirectionBt1.StateId = _locoService1.GetDirection() == 1 ? 0 : 1;
        }

        /// <summary>
        /// Handle current vs run message.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Event args.</param>
        public void OnDriveMode1Clicked(object sender, EventArgs e)
        {
            // You can't change locomotive mode while it is moving
            if (_heartbeat1VM == null || _heartbeat1VM.demandSpeed == 0)
            {
                var but = sender as Controls.ImageSequenceButton;
                var stateId = but.StateId;

                // State 0 selects Switching and any other state selects MainLine. The enum the
                // service returns is stored as an int.
                _currentDrivable1.DrivingMode = (int)_locoService1.SetDrivingMode(
                    stateId == 0
                        ? LocoService.DrivingMode.Switching
                        : LocoService.DrivingMode.MainLine);
                _repository.UpdateDrivable(_currentDrivable1);

                return;
            }

            DisplayAlert("Invalid Action",
                "You must stop the locomotive before changing driving mode!",
                "OK");

            // The button is reset from the service's current mode, since the click already
            // advanced it.
            DriveModeBt1.StateId = _locoService1.GetDrivingMode() == LocoService.DrivingMode.Switching ? 0 : 1;
        }

        /// <summary>
        /// Handle stop message.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Event args.</param>
        public void OnStop1Clicked(object sender, EventArgs e)
        {
            // Clearing Target and Hunting as well as Value keeps the gauge from seeking a previous
            // target after the stop.
            _locoService1.Stop();
            Speed1.Value = 0.0;
            Speed1.Target = 0;
            Speed1.Hunting = false;
        }

        /// <summary>
        /// Handle head light on/off message.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Event args.</param>
        public void OnHeadlight2Clicked(object sender, EventArgs e)
        {
            var but = sender as Controls.ImageSequenceButton;
            var stateId = but.StateId;

            _currentDrivable2.FLights = _locoService2.SetFLghts(stateId);
            _repository.UpdateDrivable(_currentDrivable2);
        }

        /// <summary>
        /// Handle rear light on/off message.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Event args.</param>
        public void OnRearlight2Clicked(object sender, EventArgs e)
        {
            var but = sender as Controls.ImageSequenceButton;
            var stateId = but.StateId;

            _currentDrivable2.RLights = _locoService2.SetRLghts(stateId);
            _repository.UpdateDrivable(_currentDrivable2);
        }

        /// <summary>
        /// Handle direction change message.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Event args.</param>
        public void OnDirection2Clicked(object sender, EventArgs e)
        {
            // You can't change locomotive direction while it is moving
            if (_heartbeat2VM == null || _heartbeat2VM.demandSpeed == 0)
            {
                var but = sender as Controls.ImageSequenceButton;
                var stateId = but.StateId;

                _currentDrivable2.Forward = _locoService2.SetDirection(stateId != 0 ? 0 : 1);
                _repository.UpdateDrivable(_currentDrivable2);

                return;
            }

            DisplayAlert("Invalid Action",
                "You must stop the locomotive before changing direction!",
                "OK");

            DirectionBt2.StateId = _locoService2.GetDirection() == 1 ? 0 : 1;
        }

        /// <summary>
        /// Handle current vs run message.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Event args.</param>
        public void OnDriveMode2Clicked(object sender, EventArgs e)
        {
            // You can't change locomotive mode while it is moving
            if (_heartbeat2VM == null || _heartbeat2VM.demandSpeed == 0)
            {
                var but = sender as Controls.ImageSequenceButton;
                var stateId = but.StateId;

                _currentDrivable2.DrivingMode = (int)_locoService2.SetDrivingMode(
                    stateId == 0
                        ? LocoService.DrivingMode.Switching
                        : LocoService.DrivingMode.MainLine);
                _repository.UpdateDrivable(_currentDrivable2);

                return;
            }

            DisplayAlert("Invalid Action",
                "You must stop the locomotive before changing driving mode!",
                "OK");

            DriveModeBt2.StateId = _locoService2.GetDrivingMode() == LocoService.DrivingMode.Switching ? 0 : 1;
        }

        /// <summary>
        /// Handle stop message.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Event args.</param>
        public void OnStop2Clicked(object sender, EventArgs e)
        {
            // Same full reset as OnStop1Clicked for loco 2.
            _locoService2.Stop();
            Speed2.Value = 0.0;
            Speed2.Target = 0;
            Speed2.Hunting = false;
        }

        /// <summary>
        /// Handle heartbeat message.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Event args.</param>
        public void HeartbeatClicked(object sender, EventArgs e)
        {
            // Toggles loco 1's heartbeat only, on the current operating network.
            _locoService1.ToggleHeartbeat(_operatingNetwork);
        }

        /// <summary>
        /// Faster! Plus 10 mph.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Event args.</param>
        public void FasterClicked(object sender, EventArgs e)
        {
            _locoService1.Faster(10);
            // The gauge is stepped locally to match the service change.
            Speed1.Value += 10.0;
        }

        /// <summary>
        /// Much faster! Plus 100 mph.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Event args.</param>
        public void MuchFasterClicked(object sender, EventArgs e)
        {
            _locoService1.Faster(100);
            Speed1.Value += SpeedometerMaxMph;
        }

        /// <summary>
        /// Slower, minus 10 mph.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Event args.</param>
        public void SlowerClicked(object sender, EventArgs e)
        {
            _locoService1.Slower(10);
            Speed1.Value -= 10.0;
        }

        /// <summary>
        /// Much slower! Minus 100 mph.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Event args.</param>
        public void MuchSlowerClicked(object sender, EventArgs e)
        {
            _locoService1.Slower(100);
            Speed1.Value -= SpeedometerMaxMph;
        }

        /// <summary>
        /// Stop!
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Event args.</param>
        public void StopClicked(object sender, EventArgs e)
        {
            _locoService1.Stop();
            Speed1.Value = 0.0;
        }

        /// <summary>
        /// Handle value changes from the speedometer gauge. This means that the user has released their finger
        /// and the wheel is now being driven by momentum.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event args.</param>
        public void OnSpeed1ValueChanged(object sender, EventArgs e)
        {
            // Skipped while OnSpeed1Tap is assigning Speed1.Target, so a value change raised from
            // inside that tap isn't sent to the service a second time with the momentum flag set
            // to true.
            if (!tap1InProgress)
            {
                // Truncates toward zero, so a gauge value of 37.8 becomes 37.
                var speedValue = (int)Speed1.Value;

                // A released wheel ends any auto-mode target seeking before the new target is
                // sent.
                Speed1.Hunting = false;
                _locoService1.SetTarget(speedValue, true);
            }
        }

        /// <summary>
        /// Handle tap value changes when in auto mode.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event args.</param>
        public void OnSpeed1Tap(object sender, ValueChangedEventArgs e)
        {
            // Taps are ignored outside auto mode.
            if (_controlModeAuto)
            {
                // Hunting stays on until a stop, a wheel release or leaving auto mode clears it.
                Speed1.Hunting = true;
                var speedValue = (int)e.NewValue;

                // The flag brackets both SetTarget and the Target assignment, since either may
                // lead back into the value-changed handler.
                tap1InProgress = true;
                _locoService1.SetTarget(speedValue, false);
                Speed1.Target = speedValue;
                tap1InProgress = false;
            }
        }

        /// <summary>
        /// Handle value changes from the speedometer gauge. This means that the user has released their finger
        /// and the wheel is now being driven by momentum.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event args.</param>
        public void OnSpeed2ValueChanged(object sender, EventArgs e)
        {
            // Same guard as for loco 1: tap2InProgress is only true while OnSpeed2Tap sets the
            // target, so changes raised during that call are not forwarded again.
            if (!tap2InProgress)
            {
                Speed2.Hunting = false;
                var speedValue = (int)Speed2.Value;

                _locoService2.SetTarget(speedValue, true);
            }
        }

        /// <summary>
        /// Handle tap value changes when in auto mode.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event args.</param>
        public void OnSpeed2Tap(object sender, ValueChangedEventArgs e)
        {
            if (_controlModeAuto)
            {
                Speed2.Hunting = true;
                var speedValue = (int)e.NewValue;

                tap2InProgress = true;
                _locoService2.SetTarget(speedValue, false);
                Speed2.Target = speedValue;
                tap2InProgress = false;
            }
        }

        /// <summary>
        /// Flip between control view and capabilities view on the layout view.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Event args.</param>
        private void ToggleLayoutVisibility(object sender, EventArgs e)
        {
            // The first call shows the layout view, because the flag starts false.
            _layoutVisible = !_layoutVisible;

            if (_layoutVisible)
            {
                FlyoutControlGrid.IsVisible = false;
                CapabilitiesGrid.IsVisible = true;
                LayoutControlScroll.IsVisible = true;
                CapabilitiesGrid.InputTransparent = false;

                MoreLessButton.Text = _moreLayoutCapabilities ? "Less" : "More";
                // "More" gives the capabilities grid five rows and "Less" gives it two.
                // MoreLessButton_Clicked applies the same rule.
                CapabilitiesGrid.SetValue(Grid.RowSpanProperty, _moreLayoutCapabilities ? 5 : 2);

                // Capabilities are loaded once, off the UI thread. The heartbeat starts only after
                // loading finishes, if the view is still shown.
                if (_layoutCapabilities == null)
                {
                    CapabilitiesView.IsVisible = false;
                    LoadingCapabilities.IsVisible = true;

                    Task.Run(() =>
                        {
                            LoadLayoutCapabilities();
                            if (_layoutVisible)
                                _layoutService.StartHeartbeat();
                        });
                }
                else 
                {
                    _layoutService.StartHeartbeat();
                }
            }
            else
            {
                FlyoutControlGrid.IsVisible = true;
                CapabilitiesGrid.IsVisible = false;
                LayoutControlScroll.IsVisible = false;
                CapabilitiesGrid.InputTransparent = true;
                // The layout heartbeat runs only while the layout view is shown.
                _layoutService.StopHeartbeat();
            }
        }

        private void MoreLessButton_Clicked(object sender, EventArgs e)
        {
            // Keep this text and row-span rule in step with ToggleLayoutVisibility.
            _moreLayoutCapabilities = !_moreLayoutCapabilities;
            MoreLessButton.Text = _moreLayoutCapabilities ? "Less" : "More";
            CapabilitiesGrid.SetValue(Grid.RowSpanProperty, _moreLayoutCapabilities ? 5 : 2);
        }

        private void ClearButton_Clicked(object sender, EventArgs e)
        {
            DisplayAlertOnMainThread(Properties.Resources.AT_CLEARLAYOUTCAPABILITIES_TITLE,
                Properties.Resources.AT_CLEARLAYOUTCAPABILITIES_TEXT,
                Properties.Resources.AT_GENERAL_CONTINUE,
                Properties.Resources.AT_GENERAL_CANCEL,
                () =>
                {
                    // Runs only on Continue. Reloading right after clearing rebuilds the view from
                    // the emptied repository.
                    _repository.ClearLayoutControllers();
                    LoadLayoutCapabilities();
                },
                () => { });
        }
        #endregion EventHandlers

        #region Private Methods

        /// <summary>
        /// Find the available sound profiles.
        /// </summary>
        private void LoadSoundCapabilities()
        {
            // Rebuilt on every call. The "none" entry is always first, even when there is no
            // operating network.
            _soundCapabilities = new SoundCapabilityListVM();

            // Add a "none" member first alphabetically so it is at the top.
            var none = new SoundCapabilityVM
            {
                DisplayName = Properties.Resources.MT_SELECT_NONE
            };

            _soundCapabilities.Add(none);

            if (_operatingNetwork != null)
            {
                // Sound profiles are stored per network, keyed by SSID.
                var theList = _repository.GetSoundCapabilities(_operatingNetwork.SSID);

                foreach (var soundCapability in theList)
                {
                    _soundCapabilities.Add(soundCapability);
                }
            }
        }

        /// <summary>
        /// Load layout capability information.
        /// </summary>
        private void LoadLayoutCapabilities()
        {
            // With no operating network the list stays empty, but the grid is still reconfigured
            // below.
            _layoutCapabilities = new LayoutCapabilityListVM();

            if (_operatingNetwork != null)
            {
                foreach (var capability in _repository.GetLayoutCapabilities(_operatingNetwork.SSID).
                    Select(lc => new ControllableLayoutCapabilityVM(lc)))
                {
                    // Attributes are looked up by capability type. Each attribute keeps a
                    // reference to its owning capability.
                    capability.Attributes = _repository.GetLayoutCapabilityAttributes(capability.CapabilityTypeId).
                            Select(lca => new LayoutCapabilityAttributeVM(lca, capability)).ToList();

                    foreach (var attribute in capability.Attributes)
                    {
                        // States are fetched per attribute, so loading costs one repository query
                        // per attribute.
                        attribute.States = _repository.GetLayoutCapabilityAttributeStates(attribute.CapabilityTypeAttributeId);
                    }

                    _layoutCapabilities.Add(capability);
                }
            }

            // This method can run from Task.Run, so grid changes are posted to the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                ConfigureCapabilityGrid();
            });
        }
        #endregion Private Methods
    }
}
