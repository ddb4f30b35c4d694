/*
 * Handles the DCC keypad on the main page. Digit buttons build a number for the current mode, mode
 * buttons switch between Normal and the programming, multi-unit, switch and function-page modes,
 * and the write and read buttons send values through the DCC loco service. All handlers share the
 * same state: the mode, which field digits go to (address or data), the loco/CV address, a
 * separate accessory address and the data value. Service callbacks and background work reach the
 * page controls only through Device.BeginInvokeOnMainThread.
 */
using System;
using System.Threading;
using Contract;
using Xamarin.Forms;
using LocoOperator.Service;
using Xamarin.Forms.Internals;
using System.Threading.Tasks;

namespace LocoOperator
{
    public partial class MainPage : ContentPage
    {
        #region events

        private void OnDccFuncClicked(object sender, EventArgs e)
        {
            // The button's CommandParameter string picks the action; any string not matched below
            // falls to default and does nothing.
            string cmd = (sender as Button).CommandParameter as string;
            switch (cmd)
            {
                #region Data Entry

                case "1":
                case "2":
                case "3":
                case "4":
                case "5":
                case "6":
                case "7":
                case "8":
                case "9":
                case "0":
                    // Digits only count in DRCV, OPCV, MU and SW; in Normal, F10 and F20 they are
                    // ignored.
                    switch (_dCCMode)
                    {
                        case DccMode.DRCV:
                        case DccMode.OPCV:
                        case DccMode.MU:
                            if (int.TryParse(cmd, out int number))
                            {
                                switch (_dccAdrData)
                                {
                                    case AddrsData.Addrs:
                                        // Digits are appended in decimal, e.g. address 12 then
                                        // pressing 3 gives 12*10+3 = 123; no upper bound is
                                        // applied here.
                                        _dccAddrs = (_dccAddrs * 10) + number;
                                        DccNumber1.Text = _dccAddrs.ToString();
                                        break;
                                    case AddrsData.Data:
                                        _dccData = (_dccData * 10) + number;
                                        DccNumber2.Text = _dccData.ToString();
                                        break;
                                }
                            }
                            break;
                        // Switch mode builds the accessory address in its own field, so the
                        // loco/CV address typed in the other modes is kept.
                        case DccMode.SW:
                            if (int.TryParse(cmd, out number))
                            {
                                switch (_dccAdrData)
                                {
                                    case AddrsData.Addrs:
                                        _dccAcAddrs = (_dccAcAddrs * 10) + number;
                                        DccNumber1.Text = _dccAcAddrs.ToString();
                                        break;
                                    case AddrsData.Data:
                                        _dccData = (_dccData * 10) + number;
                                        DccNumber2.Text = _dccData.ToString();
                                        break;
                                }
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                    #endregion
                // DRCV is only entered from Normal and only left from DRCV itself; pressing it in
                // any other mode does nothing.
                case "DRCV":
                    if (_dCCMode == DccMode.Normal)
                        StartDirectProgrammingMode();
                    else
                    {
                        if (_dCCMode == DccMode.DRCV)
                        {
                            StartTrackMode();
                        }
                    }
                    break;
                case "OPCV":
                    // Toggles OPCV. On entry the address defaults to 1 if unset, data is cleared
                    // and digits go to the address first.
                    _dCCMode = _dCCMode == DccMode.OPCV ? DccMode.Normal : DccMode.OPCV;
                    if (_dCCMode == DccMode.OPCV)
                    {
                        if (_dccAddrs == 0)
                            _dccAddrs = 1;
                        _dccData = 0;
                        DccNumber1.Text = _dccAddrs.ToString();
                        DccNumber2.Text = string.Empty;
                        _dccAdrData = AddrsData.Addrs;
                    }
                    else
                    {
                        DccNumber1.Text = DccNumber2.Text = string.Empty;
                    }
                    SetDCCColors();
                    break;
                case "MU":
                    // Both address and data are zeroed whether MU is being entered or left.
                    _dccAddrs = _dccData = 0;
                    _dCCMode = _dCCMode == DccMode.MU ? DccMode.Normal : DccMode.MU;
                    SetDCCColors();
                    DccNumber1.Text = DccNumber2.Text = string.Empty;
                    _dccAdrData = AddrsData.Addrs;
                    break;
                case "SW":
                    // The accessory address defaults to 1 and data is cleared before the toggle,
                    // so this happens on exit as well as on entry.
                    if (_dccAcAddrs == 0)
                        _dccAcAddrs = 1;
                    _dccData = 0;
                    _dCCMode = _dCCMode == DccMode.SW ? DccMode.Normal : DccMode.SW;
                    if (_dCCMode == DccMode.SW)
                    {
                        DccNumber1.Text = _dccAcAddrs.ToString();
                        DccNumber2.Text = string.Empty;
                        _dccAdrData = AddrsData.Addrs;
                    }
                    else
                    {
                        DccNumber1.Text = DccNumber2.Text = string.Empty;
                    }
                    SetDCCColors();
                    break;
                // F10 and F20 only toggle the mode and the button colours; no number state
                // changes.
                case "F10":
                    _dCCMode = _dCCMode == DccMode.F10 ? DccMode.Normal : DccMode.F10;
                    SetDCCColors(); break;
                case "F20":
                    _dCCMode = _dCCMode == DccMode.F20 ? DccMode.Normal : DccMode.F20;
                    SetDCCColors(); break;
                case "ADR":
                    // Selects address entry. In DRCV, OPCV and SW the stored address is zeroed so
                    // new digits start fresh; in MU only the display is blanked and _dccAddrs
                    // keeps its value.
                    _dccAdrData = AddrsData.Addrs;
                    switch (_dCCMode)
                    {
                        case DccMode.DRCV:
                        case DccMode.OPCV:
                            _dccAddrs = 0;
                            break;
                        case DccMode.SW:
                            _dccAcAddrs = 0;
                            break;
                        default:
                            break;
                    }
                    DccNumber1.Text = string.Empty;
                    break;
                case "DAT":
                    // Selects data entry and restarts the data value from 0.
                    _dccAdrData = AddrsData.Data;
                    _dccData = 0;
                    DccNumber2.Text = string.Empty;
                    break;
                // In DRCV and OPCV this writes a CV after confirmation; in SW the same button
                // sends switch value 0 at once, paired with CVRD sending 1.
                case "CVWRT":
                    switch (_dCCMode)
                    {
                        case DccMode.DRCV:
                        case DccMode.OPCV:
                            DccNumber2.Text = "***";
                            DisplayAlertOnMainThread(Properties.Resources.AT_WRITE_DCC_CV_TITLE,
                                Properties.Resources.AT_WRITE_DCC_CV_TEXT1 + _dccData.ToString() +
                                Properties.Resources.AT_WRITE_DCC_CV_TEXT2 + _dccAddrs.ToString() + Properties.Resources.AT_WRITE_DCC_CV_TEXT3,
                                Properties.Resources.AT_GENERAL_CONTINUE, Properties.Resources.AT_GENERAL_CANCEL,
                                () =>
                                {
                                    // The display update is posted to the main thread because this
                                    // confirm callback goes on to sleep and call the service.
                                    Device.BeginInvokeOnMainThread(() =>
                                        {
                                            DccNumber2.Text = "***";
                                        }
                                    );
                                    // The mode is read when the user confirms, not when the button
                                    // was pressed.
                                    switch (_dCCMode)
                                    {
                                        case DccMode.DRCV:
                                            _dccLocoService?.SendDccDirCvVal(_dccAddrs, _dccData);
                                            // Waits two seconds after the direct write before
                                            // returning to track mode.
                                            Thread.Sleep(2000);
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                StartTrackMode();
                                            });
                                            break;
                                        case DccMode.OPCV:
                                            // The operational write goes to the channel of the
                                            // current drivable, cast to CapabilityVM.
                                            var drivable = _currentDrivable1 as CapabilityVM;
                                            _dccLocoService?.SendDccOperCvVal(_dccAddrs, (_dccData), drivable.Channel);
                                            break;
                                    }
                                },
                                () =>
                                {
                                    // On cancel the "***" placeholder is replaced by the pending
                                    // data value again.
                                    DccNumber2.Text = _dccData.ToString();
                                });
                            break;
                        case DccMode.SW:
                            _dccLocoService?.SendDccSwValue(_dccAcAddrs, 0);
                            break;
                        default:
                            break;
                    }
                    break;
                case "CVRD":
                    switch (_dCCMode)
                    {
                        case DccMode.DRCV:
                            // The read button stays disabled until the result is shown, so reads
                            // don't overlap; it is re-enabled on the main thread in both outcomes.
                            DccCVRButton.IsEnabled = false;
                            DccNumber2.Text = "***";
                            Task.Run(() =>
                            {
                                // The read runs on a pool thread. With no service the
                                // null-conditional call yields null, which fails the >= 0 test
                                // below.
                                var readValue = _dccLocoService?.ReadDccDirCvVal(_dccAddrs);

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // A negative result or no result shows "Fail"; anything else
                                    // shows the value read.
                                    if (readValue >= 0)
                                        DccNumber2.Text = readValue.ToString();
                                    else
                                        DccNumber2.Text = "Fail";
                                    DccCVRButton.IsEnabled = true;
                                }
                                );
                            });
                            break;
                        case DccMode.SW:
                            _dccLocoService?.SendDccSwValue(_dccAcAddrs, 1);
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        private void StartDirectProgrammingMode()
        {
            // The service gets two callbacks. Only the first switches the page into DRCV; the
            // second is empty, so the mode stays unchanged if the service takes that path.
            _dccLocoService?.EnterDirectProgrammingMode(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Address defaults to 1 if unset and digits go to the address first, as when
                    // entering OPCV.
                    if (_dccAddrs == 0)
                        _dccAddrs = 1;
                    _dccData = 0;
                    _dCCMode = DccMode.DRCV;
                    SetDCCColors();
                    DccNumber1.Text = _dccAddrs.ToString();
                    DccNumber2.Text = string.Empty;
                    _dccAdrData = AddrsData.Addrs;
                });
            }, () =>
            {
            });
        }

        private void StartTrackMode()
        {
            // InitTrackMode is queued from both service callbacks.
            _dccLocoService?.EnterTrackMode(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    InitTrackMode();
                });
            }, () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    InitTrackMode();
                });
            });
            // It is also queued right away, so the page returns to Normal without waiting for the
            // service; running it again only sets the same values.
            Device.BeginInvokeOnMainThread(() =>
            {
                InitTrackMode();
            });
        }
        /// <summary>
        /// Resets to Normal with address entry selected and clears data and both displays.
        /// _dccAddrs is left as is, so the next DRCV or OPCV entry starts from the last address.
        /// </summary>
        private void InitTrackMode()
        {
            _dccData=0;
            _dCCMode = DccMode.Normal;
            SetDCCColors();
            DccNumber1.Text = DccNumber2.Text = string.Empty;
            _dccAdrData = AddrsData.Addrs;
        }
        #endregion
    }
}
