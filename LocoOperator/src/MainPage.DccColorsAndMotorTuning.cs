/*
 * Restyles the DCC keypad for the current _dCCMode, switches between three tuning pages and
 * handles the Apply buttons for the motor tuning values. SetDCCColors reads _dCCMode,
 * _currentDrivable1 and the function states in _locoService1, then sets each key's label, text
 * colour and enabled state for that mode. Each Apply handler parses its entry as an int and, on
 * success, passes it to a setter on _locoService1, sets _tuningsNotSavedToFlash and calls
 * UpdateTuningView(false). On failure nothing is sent; the handler writes a message to TuningError
 * and colours the entry red instead.
 */
using System;
using Xamarin.Forms;
using System.Security.Cryptography;
using LocoOperator.Models;
using Newtonsoft.Json;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration.TizenSpecific;

namespace LocoOperator
{
    public partial class MainPage : ContentPage
    {
        #region Colors
        /// <summary>
        /// Every call first paints the mode keys and the ten digit keys black, and the matching
        /// case then turns one mode key red. Calling it again after _dCCMode changes therefore
        /// never leaves an old highlight behind. DccCVRButton and DccCVWButton are not in the reset
        /// list; their text colour is not touched anywhere in this method.
        /// </summary>
        private void SetDCCColors()
        {
            //money! gotta update the function colors n stuff.
            DccOPCVButton.TextColor = DccDRCVButton.TextColor = DccSWButton.TextColor = DccFn10Button.TextColor
                = DccFn20Button.TextColor = Dcc0Button.TextColor = Dcc1Button.TextColor = Dcc2Button.TextColor
                    = Dcc3Button.TextColor = Dcc4Button.TextColor = Dcc5Button.TextColor = Dcc6Button.TextColor
                        = Dcc7Button.TextColor = Dcc8Button.TextColor = Dcc9Button.TextColor = DccMUButton.TextColor
                            = Color.Black;

            // There is no default branch, so a mode value with no case here gets only the black
            // reset above; labels, layout and enabled states keep whatever the previous call set.
            switch (_dCCMode)
            {
                case DccMode.OPCV:
                    DccOPCVButton.TextColor = Color.Red;
                    DccCVRButton.Text = "CVR";
                    DccCVWButton.Text = "CVW";
                    DccAddrs.Text = "CV:";
                    DccData.Text = "Val:";
                    // In OPCV the write key stays enabled but the read key is disabled, so this
                    // mode allows CV writes only. The other mode keys and Dcc1 are disabled, and
                    // DccOPCVButton remains enabled so the mode can be left from the same key.
                    DccData.IsEnabled = DccAddrs.IsEnabled
                        = DccCVWButton.IsEnabled = DccOPCVButton.IsEnabled = true;
                    DccCVRButton.IsEnabled = DccDRCVButton.IsEnabled = DccFn10Button.IsEnabled = DccFn20Button.IsEnabled = DccSWButton.IsEnabled
                        = DccMUButton.IsEnabled = Dcc1.IsEnabled = false;
                    break;
                case DccMode.DRCV:
                    DccDRCVButton.TextColor = Color.Red;
                    DccCVRButton.Text = "CVR";
                    DccCVWButton.Text = "CVW";
                    DccAddrs.Text = "CV:";
                    DccData.Text = "Val:";
                    // DRCV enables both CV read and write, along with the address and data entries
                    // and its own mode key. Every other mode key and Dcc1 are disabled.
                    DccDRCVButton.IsEnabled = DccData.IsEnabled = DccAddrs.IsEnabled = DccCVRButton.IsEnabled
                        = DccCVWButton.IsEnabled = true;
                    DccOPCVButton.IsEnabled = DccFn10Button.IsEnabled = DccFn20Button.IsEnabled = DccSWButton.IsEnabled
                        = DccMUButton.IsEnabled = Dcc1.IsEnabled = false;
                    break;
                case DccMode.MU:
                    // MU reuses the CVR and CVW keys as "+" and "-" and disables the address and
                    // data entries, so only those two keys and the MU key itself can be pressed.
                    DccMUButton.TextColor = Color.Red;
                    DccAddrs.Text = "Adr:";
                    DccData.Text = "Dat:";
                    DccCVRButton.Text = "+";
                    DccCVWButton.Text = "-";
                    DccMUButton.IsEnabled = DccCVRButton.IsEnabled = DccCVWButton.IsEnabled = true;
                    DccAddrs.IsEnabled = DccData.IsEnabled = DccDRCVButton.IsEnabled = DccSWButton.IsEnabled
                        = DccOPCVButton.IsEnabled = DccFn10Button.IsEnabled = DccFn20Button.IsEnabled = Dcc1.IsEnabled = false;
                    break;
                case DccMode.SW:
                    // SW relabels the two CV keys THRW and CLR and keeps a single address entry,
                    // because the data field is hidden further down.
                    DccSWButton.TextColor = Color.Red;
                    DccCVRButton.Text = "THRW";
                    DccCVWButton.Text = "CLR";
                    DccAddrs.Text = "SW Adr:";
                    // DccAddrs is widened to two grid columns and DccNumber1 moves to column 2
                    // with a span of 2. These layout changes, and DccData staying hidden, remain
                    // in place until a Normal, F10 or F20 pass sets the spans back to 1 and shows
                    // DccData again.
                    DccAddrs.SetValue(Grid.ColumnSpanProperty, 2);                    
                    DccNumber1.SetValue(Grid.ColumnProperty, 2);
                    DccNumber1.SetValue(Grid.ColumnSpanProperty, 2);
                    DccData.IsVisible = false;
                    DccAddrs.IsEnabled = DccSWButton.IsEnabled
                        = DccCVRButton.IsEnabled = DccCVWButton.IsEnabled = true;
                    DccData.IsEnabled = DccDRCVButton.IsEnabled = DccOPCVButton.IsEnabled = DccMUButton.IsEnabled
                            = DccFn10Button.IsEnabled = DccFn20Button.IsEnabled = Dcc1.IsEnabled = false;                           
                    break;
                // Normal is the only case that leaves every mode key black, since none of them is
                // highlighted here.
                case DccMode.Normal:
                    DccCVRButton.Text = "CVR";
                    DccCVWButton.Text = "CVW";
                    DccAddrs.Text = "Adr:";
                    DccData.Text = "Dat:";
                    DccAddrs.SetValue(Grid.ColumnSpanProperty, 1);
                    DccNumber1.SetValue(Grid.ColumnProperty, 1);
                    DccNumber1.SetValue(Grid.ColumnSpanProperty, 1);
                    DccData.IsVisible = true;
                    // If _currentDrivable1 is null, the ?? gives true and the negation gives
                    // false, so the key is disabled as well. It is enabled only when a drivable
                    // exists and its IsNCEBus is false.
                    DccDRCVButton.IsEnabled = !(_currentDrivable1?.IsNCEBus ?? true);//if it is nce bus it is disabled.
                    DccOPCVButton.IsEnabled = !(_currentDrivable1?.IsNCEBus ?? true); //if it is nce bus it is disabled.
                    DccMUButton.IsEnabled = DccSWButton.IsEnabled = DccFn10Button.IsEnabled 
                        = DccFn20Button.IsEnabled = true;
                    // Address, data and the CV keys are disabled, so in Normal only the digit keys
                    // and the mode keys respond.
                    DccAddrs.IsEnabled = DccData.IsEnabled = DccCVRButton.IsEnabled = DccCVWButton.IsEnabled = false;

                    // The digit labels are set back to 0–9 because the F10 and F20 cases overwrite
                    // them with 10–29.
                    Dcc0Button.Text = "0"; Dcc1Button.Text = "1";
                    Dcc2Button.Text = "2"; Dcc3Button.Text = "3";
                    Dcc4Button.Text = "4"; Dcc5Button.Text = "5";
                    Dcc6Button.Text = "6"; Dcc7Button.Text = "7";
                    Dcc8Button.Text = "8"; Dcc9Button.Text = "9";
                    // Normal is the only case that enables Dcc1 and all ten digit keys; every
                    // other case sets Dcc1 to disabled.
                    Dcc1.IsEnabled = Dcc9Button.IsEnabled = Dcc8Button.IsEnabled = Dcc7Button.IsEnabled
                        = Dcc6Button.IsEnabled = Dcc5Button.IsEnabled = Dcc4Button.IsEnabled 
                            = Dcc3Button.IsEnabled = Dcc2Button.IsEnabled = Dcc1Button.IsEnabled  
                                = Dcc0Button.IsEnabled = true;

                    // Key colour mirrors the function state held by _locoService1. The index equals
                    // the label, so key N shows function N.
                    Dcc0Button.TextColor = _locoService1.GetDccFuncVal(0) ? Color.Red : Color.Black;
                    Dcc1Button.TextColor = _locoService1.GetDccFuncVal(1) ? Color.Red : Color.Black;
                    Dcc2Button.TextColor = _locoService1.GetDccFuncVal(2) ? Color.Red : Color.Black;
                    Dcc3Button.TextColor = _locoService1.GetDccFuncVal(3) ? Color.Red : Color.Black;
                    Dcc4Button.TextColor = _locoService1.GetDccFuncVal(4) ? Color.Red : Color.Black;
                    Dcc5Button.TextColor = _locoService1.GetDccFuncVal(5) ? Color.Red : Color.Black;
                    Dcc6Button.TextColor = _locoService1.GetDccFuncVal(6) ? Color.Red : Color.Black;
                    Dcc7Button.TextColor = _locoService1.GetDccFuncVal(7) ? Color.Red : Color.Black;
                    Dcc8Button.TextColor = _locoService1.GetDccFuncVal(8) ? Color.Red : Color.Black;
                    Dcc9Button.TextColor = _locoService1.GetDccFuncVal(9) ? Color.Red : Color.Black;
                    break;
                // F10 shifts the keypad by ten: key N is labelled N+10 and shows function N+10.
                // For example, Dcc4Button reads "14" and is red only when GetDccFuncVal(14) is
                // true.
                case DccMode.F10:
                    DccFn10Button.TextColor = Color.Red;
                    DccCVRButton.Text = "CVR";
                    DccCVWButton.Text = "CVW";
                    DccAddrs.Text = "Adr:";
                    DccData.Text = "Dat:";
                    DccAddrs.SetValue(Grid.ColumnSpanProperty, 1);
                    DccNumber1.SetValue(Grid.ColumnProperty, 1);
                    DccNumber1.SetValue(Grid.ColumnSpanProperty, 1);
                    DccData.IsVisible = true;
                    // Every other mode key, the address and data entries and both CV keys are
                    // disabled, and only DccFn10Button stays enabled so the mode can be changed
                    // again.
                    DccDRCVButton.IsEnabled = DccOPCVButton.IsEnabled = DccMUButton.IsEnabled = DccSWButton.IsEnabled
                        = DccAddrs.IsEnabled = DccData.IsEnabled = DccCVRButton.IsEnabled 
                            = DccFn20Button.IsEnabled = DccCVWButton.IsEnabled = false;
                    DccFn10Button.IsEnabled = true;

                    Dcc0Button.Text = "10"; Dcc1Button.Text = "11";
                    Dcc2Button.Text = "12"; Dcc3Button.Text = "13";
                    Dcc4Button.Text = "14"; Dcc5Button.Text = "15";
                    Dcc6Button.Text = "16"; Dcc7Button.Text = "17";
                    Dcc8Button.Text = "18"; Dcc9Button.Text = "19";
                    // Only the keys for functions 10, 11 and 12 can be pressed. Keys 3–9 are
                    // disabled, but their colours are still set from functions 13–19 below.
                    Dcc0Button.IsEnabled = Dcc1Button.IsEnabled = Dcc2Button.IsEnabled = true;
                    Dcc3Button.IsEnabled = Dcc4Button.IsEnabled 
                            = Dcc5Button.IsEnabled = Dcc6Button.IsEnabled
                                = Dcc7Button.IsEnabled = Dcc8Button.IsEnabled = Dcc9Button.IsEnabled = false;

                    // The colours are read from _locoService1 on every call, so they stay correct
                    // only if SetDCCColors runs again after a function state changes.
                    Dcc0Button.TextColor = _locoService1.GetDccFuncVal(10) ? Color.Red : Color.Black;
                    Dcc1Button.TextColor = _locoService1.GetDccFuncVal(11) ? Color.Red : Color.Black;
                    Dcc2Button.TextColor = _locoService1.GetDccFuncVal(12) ? Color.Red : Color.Black;
                    Dcc3Button.TextColor = _locoService1.GetDccFuncVal(13) ? Color.Red : Color.Black;
                    Dcc4Button.TextColor = _locoService1.GetDccFuncVal(14) ? Color.Red : Color.Black;
                    Dcc5Button.TextColor = _locoService1.GetDccFuncVal(15) ? Color.Red : Color.Black;
                    Dcc6Button.TextColor = _locoService1.GetDccFuncVal(16) ? Color.Red : Color.Black;
                    Dcc7Button.TextColor = _locoService1.GetDccFuncVal(17) ? Color.Red : Color.Black;
                    Dcc8Button.TextColor = _locoService1.GetDccFuncVal(18) ? Color.Red : Color.Black;
                    Dcc9Button.TextColor = _locoService1.GetDccFuncVal(19) ? Color.Red : Color.Black;
                    break;
                // F20 shifts the keypad by twenty: key N is labelled N+20 and shows function N+20.
                // For example, Dcc9Button reads "29" and reflects GetDccFuncVal(29).
                case DccMode.F20:
                    DccFn20Button.TextColor = Color.Red;
                    DccCVRButton.Text = "CVR";
                    DccCVWButton.Text = "CVW";
                    DccAddrs.Text = "Adr:";
                    DccData.Text = "Dat:";
                    DccAddrs.SetValue(Grid.ColumnSpanProperty, 1);
                    
                    DccNumber1.SetValue(Grid.ColumnProperty, 1);
                    DccNumber1.SetValue(Grid.ColumnSpanProperty, 1);
                    DccData.IsVisible = true;
                    // As in F10, only this mode's own key stays enabled, here DccFn20Button.
                    DccDRCVButton.IsEnabled = DccOPCVButton.IsEnabled = DccMUButton.IsEnabled = DccSWButton.IsEnabled
                        = DccAddrs.IsEnabled = DccData.IsEnabled = DccCVRButton.IsEnabled = DccFn10Button.IsEnabled
                            = DccCVWButton.IsEnabled = false;
                    DccFn20Button.IsEnabled = true;

                    Dcc0Button.Text = "20"; Dcc1Button.Text = "21";
                    Dcc2Button.Text = "22"; Dcc3Button.Text = "23";
                    Dcc4Button.Text = "24"; Dcc5Button.Text = "25";
                    Dcc6Button.Text = "26"; Dcc7Button.Text = "27";
                    Dcc8Button.Text = "28"; Dcc9Button.Text = "29";
                    // All ten digit keys are disabled in F20, so functions 20–29 are shown by
                    // colour only and cannot be toggled from this keypad.
                    Dcc0Button.IsEnabled = Dcc1Button.IsEnabled = Dcc2Button.IsEnabled
                        = Dcc3Button.IsEnabled = Dcc4Button.IsEnabled = Dcc5Button.IsEnabled 
                            = Dcc6Button.IsEnabled = Dcc7Button.IsEnabled = Dcc8Button.IsEnabled
                                = Dcc9Button.IsEnabled = false;

                    Dcc0Button.TextColor = _locoService1.GetDccFuncVal(20) ? Color.Red : Color.Black;
                    Dcc1Button.TextColor = _locoService1.GetDccFuncVal(21) ? Color.Red : Color.Black;
                    Dcc2Button.TextColor = _locoService1.GetDccFuncVal(22) ? Color.Red : Color.Black;
                    Dcc3Button.TextColor = _locoService1.GetDccFuncVal(23) ? Color.Red : Color.Black;
                    Dcc4Button.TextColor = _locoService1.GetDccFuncVal(24) ? Color.Red : Color.Black;
                    Dcc5Button.TextColor = _locoService1.GetDccFuncVal(25) ? Color.Red : Color.Black;
                    Dcc6Button.TextColor = _locoService1.GetDccFuncVal(26) ? Color.Red : Color.Black;
                    Dcc7Button.TextColor = _locoService1.GetDccFuncVal(27) ? Color.Red : Color.Black;
                    Dcc8Button.TextColor = _locoService1.GetDccFuncVal(28) ? Color.Red : Color.Black;
                    Dcc9Button.TextColor = _locoService1.GetDccFuncVal(29) ? Color.Red : Color.Black;
                    break;
            }
        }
        #endregion

        #region Tuning Pages
        /// <summary>
        /// Each page handler sets all three IsVisible flags, so exactly one tuning page is shown no
        /// matter which page was shown before. TuningClearErrors runs first on every page change.
        /// </summary>
        public void OnTuningPage1(object sender, EventArgs e)
        {
            TuningClearErrors();
            TuningPage1.IsVisible = true;
            TuningPage2.IsVisible = false;
            TuningPage3.IsVisible = false;
        }

        /// <summary>
        /// Shows page 2 and hides pages 1 and 3, using the same pattern as the other two page
        /// handlers.
        /// </summary>
        public void OnTuningPage2(object sender, EventArgs e)
        {
            TuningClearErrors();
            TuningPage1.IsVisible = false;
            TuningPage2.IsVisible = true;
            TuningPage3.IsVisible = false;
        }

        /// <summary>
        /// Shows page 3 and hides pages 1 and 2.
        /// </summary>
        public void OnTuningPage3(object sender, EventArgs e)
        {
            TuningClearErrors();
            TuningPage1.IsVisible = false;
            TuningPage2.IsVisible = false;
            TuningPage3.IsVisible = true;
        }

        /// <summary>
        /// Every Apply handler below follows one rule: the text must parse as an int, or nothing is
        /// sent. Empty text, decimals and values outside the int range fail TryParse. No range
        /// check is done here, so any int, including negatives or 0, reaches _locoService1.
        /// </summary>
        public void OnLowPropApply(object sender, EventArgs e)
        {
            // TuningClearErrors runs before parsing, so it is called on both the success path and
            // the failure path.
            TuningClearErrors();
            bool error = false;
            // int.TryParse with default styles accepts surrounding spaces and a leading sign. For
            // example, " -5 " gives -5, while "3.5", "" and "2147483648" all fail and take the
            // error branch.
            if (!int.TryParse(LowPropNew.Text, out int lowPropVal))
            {
                error = true;
            }
            if (!error)
            {
                // The flag is set on every accepted value, even one equal to the current setting,
                // and it is set before the service call.
                _tuningsNotSavedToFlash = true;
                // The parsed value is passed on unchanged; for example, an entry of "35" calls
                // SetLowProp(35).
                _locoService1.SetLowProp(lowPropVal);
                // The entry is emptied only after the value has been sent, so a blank field means
                // the last value was accepted.
                LowPropNew.Text = string.Empty;
                UpdateTuningView(false);
            }
            else
            {
                TuningError.Text = "Invalid Value - must be integer.";
                // On failure the typed text stays in the field for correction, and neither
                // _locoService1 nor _tuningsNotSavedToFlash is touched.
                LowPropNew.BackgroundColor = Color.Red;
            }
        }

        /// <summary>
        /// Same parse, send and refresh sequence as OnLowPropApply, but it reads LowPropThreshNew
        /// and calls SetLowPropThresh.
        /// </summary>
        public void OnLowPropThreshApply(object sender, EventArgs e)
        {
            TuningClearErrors();
            bool error = false;
            if (!int.TryParse(LowPropThreshNew.Text, out int lowPropThreshVal))
            {
                error = true;
            }
            if (!error)
            {
                _tuningsNotSavedToFlash = true;
                _locoService1.SetLowPropThresh(lowPropThreshVal);
                LowPropThreshNew.Text = string.Empty;
                UpdateTuningView(false);
            }
            else
            {
                TuningError.Text = "Invalid Value - must be integer.";
                // Only the field that failed is coloured red, so the user can see which entry
                // caused the TuningError message.
                LowPropThreshNew.BackgroundColor = Color.Red;
            }
        }

        /// <summary>
        /// Same sequence as the other Apply handlers, but it reads MidPropNew and calls SetMidProp.
        /// </summary>
        public void OnMidPropApply(object sender, EventArgs e)
        {
            TuningClearErrors();
            bool error = false;
            if (!int.TryParse(MidPropNew.Text, out int midPropVal))
            {
                error = true;
            }
            if (!error)
            {
                _tuningsNotSavedToFlash = true;
                _locoService1.SetMidProp(midPropVal);
                MidPropNew.Text = string.Empty;
                UpdateTuningView(false);
            }
            else
            {
                TuningError.Text = "Invalid Value - must be integer.";
                MidPropNew.BackgroundColor = Color.Red;
            }
        }

        /// <summary>
        /// Same sequence as the other Apply handlers, but it reads MidPropThreshNew and calls
        /// SetMidPropThresh.
        /// </summary>
        public void OnMidPropThreshApply(object sender, EventArgs e)
        {
            TuningClearErrors();
            bool error = false;
            if (!int.TryParse(MidPropThreshNew.Text, out int midPropThreshVal))
            {
                error = true;
            }
            if (!error)
            {
                _tuningsNotSavedToFlash = true;
                _locoService1.SetMidPropThresh(midPropThreshVal);
                MidPropThreshNew.Text = string.Empty;
                UpdateTuningView(false);
            }
            else
            {
                TuningError.Text = "Invalid Value - must be integer.";
                MidPropThreshNew.BackgroundColor = Color.Red;
            }
        }

        /// <summary>
        /// Same sequence as the other Apply handlers, but it reads HighPropNew and calls
        /// SetHighProp.
        /// </summary>
        public void OnHighPropApply(object sender, EventArgs e)
        {
            TuningClearErrors();
            bool error = false;
            if (!int.TryParse(HighPropNew.Text, out int highPropVal))
            {
                error = true;
            }
            if (!error)
            {
                _tuningsNotSavedToFlash = true;
                _locoService1.SetHighProp(highPropVal);
                HighPropNew.Text = string.Empty;
                UpdateTuningView(false);
            }
            else
            {
                TuningError.Text = "Invalid Value - must be integer.";
                HighPropNew.BackgroundColor = Color.Red;
            }
        }

        /// <summary>
        /// Same sequence as the other Apply handlers, but it reads DerivTermNew and calls
        /// SetDerivTerm.
        /// </summary>
        public void OnDerivTermApply(object sender, EventArgs e)
        {
            TuningClearErrors();
            bool error = false;
            if (!int.TryParse(DerivTermNew.Text, out int derivTermVal))
            {
                error = true;
            }
            if (!error)
            {
                _tuningsNotSavedToFlash = true;
                _locoService1.SetDerivTerm(derivTermVal);
                DerivTermNew.Text = string.Empty;
                UpdateTuningView(false);
            }
            else
            {
                TuningError.Text = "Invalid Value - must be integer.";
                DerivTermNew.BackgroundColor = Color.Red;
            }
        }

        /// <summary>
        /// Same sequence as the other Apply handlers, but it reads IntegTermNew and calls
        /// SetIntegTerm.
        /// </summary>
        public void OnIntegTermApply(object sender, EventArgs e)
        {
            TuningClearErrors();
            bool error = false;
            if (!int.TryParse(IntegTermNew.Text, out int integTermVal))
            {
                error = true;
            }
            if (!error)
            {
                _tuningsNotSavedToFlash = true;
                _locoService1.SetIntegTerm(integTermVal);
                IntegTermNew.Text = string.Empty;
                UpdateTuningView(false);
            }
            else
            {
                TuningError.Text = "Invalid Value - must be integer.";
                IntegTermNew.BackgroundColor = Color.Red;
            }
        }

        /// <summary>
        /// Same sequence as the other Apply handlers, but it reads MinSpeedNew and calls
        /// SetMinSpeed; a negative minimum speed also passes the int check.
        /// </summary>
        public void OnMinSpeedApply(object sender, EventArgs e)
        {
            TuningClearErrors();
            bool error = false;
            if (!int.TryParse(MinSpeedNew.Text, out int minSpeedVal))
            {
                error = true;
            }
            if (!error)
            {
                _tuningsNotSavedToFlash = true;
                _locoService1.SetMinSpeed(minSpeedVal);
                MinSpeedNew.Text = string.Empty;
                // UpdateTuningView(false) is called only on success, after the setter, so the view
                // is refreshed after the new value has been passed to _locoService1.
                UpdateTuningView(false);
            }
            else
            {
                TuningError.Text = "Invalid Value - must be integer.";
                MinSpeedNew.BackgroundColor = Color.Red;
            }
        }       
        #endregion        
    }
}
