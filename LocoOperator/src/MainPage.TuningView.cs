/*
 * Fills the tuning screen for the one selected drivable and validates what the user types into it.
 * UpdateTuningView first decides whether tuning is possible. It then shows or hides each row from
 * the DCC, NCE-bus, non-drivable and Wi-Fi DC flags, blanks every displayed value and starts
 * asynchronous reads through _locoService1. Their callbacks store the results in _tuningsVM and
 * _speedCalibVM and paint the controls on the main thread. OnTuningRefresh repeats the update
 * without clearing pending entries. The two Get…Tuning helpers share a by-ref error flag, so a
 * caller can check many entries and then test the flag once.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Contract.Enums;
using LocoOperator.Service;
using Contract;
using LocoOperator.Controls;

namespace LocoOperator
{
    public partial class MainPage : ContentPage
    {
        #region Lifetime Events
        /// <summary>
        /// Rebuilds the tuning view from _currentDrivable1. With clearNew true (the default) it
        /// also calls TuningClearNew. With false the user's pending entries are left as typed,
        /// though WifiChanNew, NetNumNew, CABAddr1New and CABAddr2New are blanked below either way.
        /// Values come back later through service callbacks, so on return the visible values are
        /// still empty.
        /// </summary>
        private void UpdateTuningView(bool clearNew = true)
        {
            // Can't tune if no locos or locos not yet queried
            if (_currentDrivable1 == null || _currentDrivable1 is ConsistVM || _dualMode)
            {
                // Tuning is unavailable when no drivable is selected, when it is a consist, or
                // when the page is in dual mode. Only the placeholder panel is shown, and no
                // service request is made.
                TuningUnavailable.IsVisible = true;
                TuningDetail.IsVisible = false;
            }
            else
            {
                // Update which tuning parameters are visible based on DC/DCC
                if (_currentDrivable1.IsDCC)
                {
                    // A DCC drivable gets only page 2, and the buttons for pages 1 and 3 are
                    // hidden so the user cannot switch to them.
                    TuningPage1Button.IsVisible = false;
                    TuningPage3Button.IsVisible = false;
                    TuningPage1.IsVisible = false;
                    TuningPage2.IsVisible = true;
                    TuningPage3.IsVisible = false;

                    // Hide parameters for DC
                    ScaleLabel.IsVisible =
                    Scale.IsVisible =
                    ScaleNew.IsVisible =
                    ScaleApply.IsVisible =
                    ReversedLabel.IsVisible =
                    Reversed.IsVisible =
                    ReversedNew.IsVisible =
                    ReversedApply.IsVisible =
                    LghtsReversedLabel.IsVisible =
                    LghtsReversed.IsVisible =
                    LghtsReversedNew.IsVisible =
                    LghtsReversedApply.IsVisible =
                    MomentumLabel.IsVisible =
                    Momentum.IsVisible =
                    MomentumNew.IsVisible =
                    MomentumApply.IsVisible = false;

                    // Idle stop stays visible for DCC even though the other DC motion rows above
                    // are hidden.
                    IdleStopLabel.IsVisible =
                    IdleStop.IsVisible =
                    IdleStopNew.IsVisible =
                    IdleStopApply.IsVisible = true;

                    // The idle-stop controls are placed on grid row 14 for NCE-bus drivables and
                    // on row 12 otherwise. The DC branch further down puts them on row 9, so every
                    // path sets the row explicitly.
                    if (_currentDrivable1.IsNCEBus)
                    {
                        IdleStopLabel.SetValue(Grid.RowProperty, 14);
                        IdleStop.SetValue(Grid.RowProperty, 14);
                        IdleStopNew.SetValue(Grid.RowProperty, 14);
                        IdleStopApply.SetValue(Grid.RowProperty, 14);
                    }
                    else
                    {
                        IdleStopLabel.SetValue(Grid.RowProperty, 12);
                        IdleStop.SetValue(Grid.RowProperty, 12);
                        IdleStopNew.SetValue(Grid.RowProperty, 12);
                        IdleStopApply.SetValue(Grid.RowProperty, 12);
                    }

                    // Show for DCC
                    DccAddrLabel.IsVisible =
                    DccAddr.IsVisible =
                    DccAddrNew.IsVisible =
                    DccAddrApply.IsVisible =
                    DccEnChanLabel.IsVisible =
                    DccEnChan.IsVisible =
                    DccEnChanNew.IsVisible =
                    DccEnChanApply.IsVisible =
                    DccEnChanApply.IsVisible =
                    DccAvailChanLabel.IsVisible =
                    DccAvailChan.IsVisible =
                    ModuleNameLabel.IsVisible =
                    ModuleName.IsVisible =
                    ModuleNameNew.IsVisible =
                    ModuleNameApply.IsVisible =
                    WifiChanLabel.IsVisible =
                    WifiChan.IsVisible =
                    WifiChanNew.IsVisible =
                    WifiChanApply.IsVisible =
                    NetNumLabel.IsVisible =
                    NetNum.IsVisible =
                    NetNumNew.IsVisible =
                    NetNumApply.IsVisible = !_currentDrivable1.IsNonDrivable;

                    // CAB address rows need both conditions: a real drivable (not non-drivable) on
                    // the NCE bus.
                    CABAddr1Label.IsVisible =
                    CABAddr1.IsVisible =
                    CABAddr1New.IsVisible =
                    CABAddr1Apply.IsVisible =
                    CABAddr2Label.IsVisible =
                    CABAddr2.IsVisible =
                    CABAddr2New.IsVisible =
                    CABAddr2Apply.IsVisible = !_currentDrivable1.IsNonDrivable && _currentDrivable1.IsNCEBus;

                    // Scan address rows are the reverse of the DCC address rows: shown only for a
                    // non-drivable.
                    ScanAddressFirstLabel.IsVisible =
                    ScanAddressLastLabel.IsVisible =
                    ScanAddressFirst.IsVisible =
                    ScanAddressLast.IsVisible =
                    ScanAddressFirstNew.IsVisible =
                    ScanAddressLastNew.IsVisible =
                    ScanAddressFirstApply.IsVisible =
                    ScanAddressLastApply.IsVisible = _currentDrivable1.IsNonDrivable;
                }
                else
                {
                    // In the DC branch, Scale rows appear only for Wi-Fi DC. Reversed,
                    // lights-reversed, idle-stop and momentum rows are always shown, and every
                    // DCC-specific row is hidden.
                    TuningPage1Button.IsVisible = true;
                    TuningPage3Button.IsVisible = true;

                    // Fixed for DC
                    ScaleLabel.IsVisible = 
                    Scale.IsVisible = 
                    ScaleNew.IsVisible = 
                    ScaleApply.IsVisible = _currentDrivable1.IsWifiDC;
                    
                    ReversedLabel.IsVisible =
                    Reversed.IsVisible =
                    ReversedNew.IsVisible = 
                    ReversedApply.IsVisible =
                    
                    LghtsReversedLabel.IsVisible =
                    LghtsReversed.IsVisible =
                    LghtsReversedNew.IsVisible =
                    LghtsReversedApply.IsVisible = 

                    IdleStopLabel.IsVisible = 
                    IdleStop.IsVisible = 
                    IdleStopNew.IsVisible = 
                    IdleStopApply.IsVisible =
                    
                    MomentumLabel.IsVisible =
                    Momentum.IsVisible =
                    MomentumNew.IsVisible =
                    MomentumApply.IsVisible = true;

                    // Hide for DC
                    DccEnChanLabel.IsVisible = 
                    DccEnChan.IsVisible = 
                    DccEnChanNew.IsVisible = 
                    DccEnChanApply.IsVisible = 
                    DccAvailChanLabel.IsVisible = 
                    DccAvailChan.IsVisible = 

                    DccAddrLabel.IsVisible = 
                    DccAddr.IsVisible = false;
                    // This chain also ends in false, so the DccAddr entry and apply controls are
                    // hidden together with the rows that follow.
                    DccAddrNew.IsVisible = 
                    DccAddrApply.IsVisible = 
                    
                    ModuleNameLabel.IsVisible = 
                    ModuleName.IsVisible = 
                    ModuleNameNew.IsVisible = 
                    ModuleNameApply.IsVisible = 

                    WifiChanLabel.IsVisible = 
                    WifiChan.IsVisible = 
                    WifiChanNew.IsVisible = 
                    WifiChanApply.IsVisible = 

                    NetNumLabel.IsVisible = 
                    NetNum.IsVisible = 
                    NetNumNew.IsVisible = 
                    NetNumApply.IsVisible = 

                    CABAddr1Label.IsVisible = 
                    CABAddr1.IsVisible = 
                    CABAddr1New.IsVisible = 
                    CABAddr1Apply.IsVisible = 

                    CABAddr2Label.IsVisible = 
                    CABAddr2.IsVisible = 
                    CABAddr2New.IsVisible = 
                    CABAddr2Apply.IsVisible = 

                    ScanAddressFirstLabel.IsVisible = 
                    ScanAddressLastLabel.IsVisible = 
                    ScanAddressFirst.IsVisible = 
                    ScanAddressLast.IsVisible = 
                    ScanAddressFirstNew.IsVisible = 
                    ScanAddressLastNew.IsVisible = 
                    ScanAddressFirstApply.IsVisible =
                    ScanAddressLastApply.IsVisible = false;

                    // DC places idle stop on grid row 9, overriding any row 12 or 14 left over
                    // from a previous DCC drivable.
                    IdleStopLabel.SetValue(Grid.RowProperty, 9);
                    IdleStop.SetValue(Grid.RowProperty, 9);
                    IdleStopNew.SetValue(Grid.RowProperty, 9);
                    IdleStopApply.SetValue(Grid.RowProperty, 9);
                }

                // Reached for every single, non-consist drivable, whether DCC or DC.
                TuningUnavailable.IsVisible = false;
                TuningDetail.IsVisible = true;

                // Every value field is emptied before the asynchronous reads start, so readings
                // from a previously selected drivable are not left on screen while the new request
                // is pending.
                LowProp.Text =
                LowPropThresh.Text =
                MidProp.Text =
                MidPropThresh.Text =
                HighProp.Text =
                DerivTerm.Text =
                IntegTerm.Text =
                Momentum.Text =
                CurrentLim.Text =
                OverCurrentTime.Text =
                IdleStop.Text =
                MinSpeed.Text =
                Scale.Text =
                Reversed.Text =
                LghtsReversed.Text =
                LocoName.Text = 
                RestartCount.Text =
                LocoName.Text =
                SerialNumber.Text =
                FirmwareVersion.Text =
                SSIDOld.Text =
                Password.Text =
                SpeedCal0.Text =
                SpeedCal1.Text =
                SpeedCal2.Text =
                SpeedCal3.Text =
                SpeedCal4.Text =
                SpeedCal5.Text =
                SpeedCal6.Text =
                SpeedCal7.Text =
                SpeedCal8.Text =
                SpeedCal9.Text =
                SpeedCal10.Text =
                SpeedCal11.Text =
                SpeedCal12.Text =
                SpeedCal13.Text =
                SpeedCal14.Text =
                SerialNumber.Text =
                DccAddr.Text =
                DccEnChan.Text =
                ModuleName.Text =
                WifiChan.Text =
                WifiChanNew.Text =
                NetNum.Text =
                NetNumNew.Text =
                CABAddr1.Text =
                CABAddr1New.Text =
                CABAddr2.Text =
                CABAddr2New.Text =
                DccAvailChan.Text =
                    string.Empty;

                // TuningClearNew is skipped when refreshing, so a refresh does not discard values
                // the user has typed but not yet applied.
                if (clearNew)
                {
                    TuningClearNew();
                }

                // The station and SSID rows are hidden first and only re-shown by the branch
                // below, so any other network type leaves them hidden.
                PasswordNew.IsVisible =
                    SSIDNew.IsVisible =
                    SSIDApply.IsVisible =
                    ClearStationApply.IsVisible = false;
                // Clearing the station and proposing the home network apply only when the current
                // network is of the ControllerAP type.
                if (_operatingNetwork.NetType == NetworkType.ControllerAP)
                {
                    // Clear station available for Wifi network
                    ClearStationApply.IsVisible = true;

                    // If home network present and does not equal current network, change controller to home network
                    SettingVM homeNetworkSetting = _repository.GetSettingByDisplayName("HomeNetwork");
                    // Finds the stored controller network whose SSID equals the HomeNetwork
                    // setting value. FirstOrDefault yields null when none match, and the SSID and
                    // password rows then stay hidden.
                    ControllerNetVM controllerNetVM = _repository.GetLocoControllerNets().FirstOrDefault(ln => ln.SSID == homeNetworkSetting.Value);
                    if (controllerNetVM != null)
                    {
                        // The stored SSID and password are pre-filled into the new-value entries,
                        // ready for the user to apply.
                        SSIDNew.Text = controllerNetVM.SSID;
                        PasswordNew.Text = controllerNetVM.Password;
                        SSIDNew.IsVisible = SSIDApply.IsVisible = PasswordNew.IsVisible = true;
                    }
                }

                // Update controls with current tunings
                _locoService1.GetTunings((TuningsVM data) =>
                {
                    // The callback may run off the UI thread. The data is kept in the field, and
                    // all control updates are marshalled through BeginInvokeOnMainThread.
                    _tuningsVM = data;
                    Device.BeginInvokeOnMainThread(() => 
                    {
                        // After painting, the reversed and lights-reversed rows are shown unless
                        // the drivable is both DCC and non-drivable. This replaces the visibility
                        // the DCC branch set earlier.
                        PaintTuningsData();
                        ReversedLabel.IsVisible = Reversed.IsVisible = ReversedNew.IsVisible = ReversedApply.IsVisible =
                        LghtsReversedLabel.IsVisible = LghtsReversed.IsVisible = LghtsReversedNew.IsVisible = LghtsReversedApply.IsVisible = !_currentDrivable1.IsDCC || !_currentDrivable1.IsNonDrivable;
                        // A flag value of 0 shows "No", and any other value shows "Yes" (e.g.
                        // dirRvsd 1 gives "Yes").
                        Reversed.Text = _tuningsVM.settings.dirRvsd == 0 ? "No" : "Yes";
                        LghtsReversed.Text = _tuningsVM.settings.lghtRvsd == 0 ? "No" : "Yes";
                    });
                });

                // Speed calibration is read only for DC drivables. For DCC the SpeedCal fields
                // stay empty from the blanking above.
                if (!_currentDrivable1.IsDCC)
                {
                    // Runs alongside the tunings request. The two callbacks may finish in either
                    // order, which is harmless because they write to different fields and
                    // controls.
                    _locoService1.GetSpeedCalib((SpeedCalibVM data) =>
                    {
                        _speedCalibVM = data;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Fifteen calibration points, index 0 through 14, each shown with its
                            // default integer formatting.
                            SpeedCal0.Text = _speedCalibVM.spd0Calib.ToString();
                            SpeedCal1.Text = _speedCalibVM.spd1Calib.ToString();
                            SpeedCal2.Text = _speedCalibVM.spd2Calib.ToString();
                            SpeedCal3.Text = _speedCalibVM.spd3Calib.ToString();
                            SpeedCal4.Text = _speedCalibVM.spd4Calib.ToString();
                            SpeedCal5.Text = _speedCalibVM.spd5Calib.ToString();
                            SpeedCal6.Text = _speedCalibVM.spd6Calib.ToString();
                            SpeedCal7.Text = _speedCalibVM.spd7Calib.ToString();
                            SpeedCal8.Text = _speedCalibVM.spd8Calib.ToString();
                            SpeedCal9.Text = _speedCalibVM.spd9Calib.ToString();
                            SpeedCal10.Text = _speedCalibVM.spd10Calib.ToString();
                            SpeedCal11.Text = _speedCalibVM.spd11Calib.ToString();
                            SpeedCal12.Text = _speedCalibVM.spd12Calib.ToString();
                            SpeedCal13.Text = _speedCalibVM.spd13Calib.ToString();
                            SpeedCal14.Text = _speedCalibVM.spd14Calib.ToString();
                        });
                    });
                }
                // Cleared at once, before either callback can have completed.
                TuningError.Text = string.Empty;
            }
        }
        #endregion
        /// <summary>
        /// Refresh handler: passes false so pending new-value entries survive the reload.
        /// </summary>
        public void OnTuningRefresh(object sender, EventArgs e)
        {
            UpdateTuningView(false);
        }
        /// <summary>
        /// Parses entry text as an int. On failure int.TryParse leaves val at 0, so "12a" returns
        /// 0, sets err true and turns the box red, while "42" returns 42 and leaves err unchanged.
        /// err is only ever set, never reset, so one bad entry in a batch is enough to flag the
        /// batch. The red background is not cleared here.
        /// </summary>
        private int GetIntegerTuning(Entry entry, ref bool err)
        {
            int val;
            if (!int.TryParse(entry.Text, out val))
            {
                err = true;
                entry.BackgroundColor = Color.Red;
            }
            return val;
        }
        /// <summary>
        /// Rejects null, empty or over-long text, yet still returns it so the caller can check err
        /// before using the value. With maxLength 8, "abcdefghi" (9 characters) sets err and
        /// reddens the box, while an 8-character string passes.
        /// </summary>
        private string GetStringTuning(Entry entry, int maxLength, ref bool err)
        {
            string val = entry.Text;
            if( string.IsNullOrEmpty(val) || (val.Length > maxLength))
            {
                err = true;
                entry.BackgroundColor = Color.Red;
            }
            return val;
        }
    }
}
