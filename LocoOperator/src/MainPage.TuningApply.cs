/*
 * Handles the tuning page's Apply buttons. Each handler reads one "New" entry, checks it, and on
 * success sends the value through _locoService1, sets _tuningsNotSavedToFlash, blanks the entry
 * and calls UpdateTuningView. On failure it writes a message to TuningError and paints that entry
 * red. Each Apply handler starts with TuningClearErrors (the speed-calibration handlers reach it
 * through SpeedCalApply), so only the latest failure stays highlighted. The two station-mode
 * handlers confirm through an alert and cover the page with TuningShutter for a fixed five
 * seconds, while TuningNewValueChanged and TuningClearNew track and reset what is typed into the
 * entries.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Contract;
using Common;
using DataAccess;
using SoundPackService;
using DccConfigService;

using LocoOperator.Service;
using Newtonsoft.Json;

using System.Resources;

using System.Xml.Serialization;

namespace LocoOperator
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Sends MomentumNew to SetMass. Any text Int32.TryParse accepts is sent with no range
        /// check, so "-5" or " 40 " (spaces are allowed) both go through. Null, empty, "12.5" or
        /// "3000000000" fail.
        /// </summary>
        public void OnMomentumApply(Object sender, EventArgs e)
        {
            // Resetting every entry to white first means a field left red by an earlier failed
            // apply loses its highlight once the user applies any field.
            TuningClearErrors();

            bool error = false;
            int result;

            // On failure TryParse leaves result at 0, but the error branch never uses it.
            if (!Int32.TryParse(MomentumNew.Text, out result))
            {
                error = true;
            }

            if (!error)
            {
                // Set on every successful apply in the tuning handlers, so the flag stays true
                // until code elsewhere resets it.
                _tuningsNotSavedToFlash = true;
                _locoService1.SetMass(result);
                // Blanking the entry after the send leaves it empty for the next value;
                // UpdateTuningView then redraws the page.
                MomentumNew.Text = string.Empty;
                UpdateTuningView();
            }
            else
            {
                TuningError.Text = "Invalid Value - must be integer.";
                MomentumNew.BackgroundColor = Color.Red;
            }
        }

        /// <summary>
        /// Same flow as OnMomentumApply for CurrentLimNew and SetCurrentLim, with no range check
        /// beyond what Int32 parsing allows.
        /// </summary>
        public void OnCurrentLimApply(Object sender, EventArgs e)
        {
            TuningClearErrors();

            bool error = false;
            int result;

            if (!Int32.TryParse(CurrentLimNew.Text, out result))
            {
                error = true;
            }

            if (!error)
            {
                _tuningsNotSavedToFlash = true;
                _locoService1.SetCurrentLim(result);
                CurrentLimNew.Text = string.Empty;
                UpdateTuningView();
            }
            else
            {
                TuningError.Text = "Invalid Value - must be integer.";
                CurrentLimNew.BackgroundColor = Color.Red;
            }
        }

        /// <summary>
        /// Same flow for OverCurrentTimeNew and SetOverCurrentTime; only parse failure is rejected.
        /// </summary>
        public void OnOverCurrentTimeApply(Object sender, EventArgs e)
        {
            TuningClearErrors();

            bool error = false;
            int result;

            if (!Int32.TryParse(OverCurrentTimeNew.Text, out result))
            {
                error = true;
            }

            if (!error)
            {
                _tuningsNotSavedToFlash = true;
                _locoService1.SetOverCurrentTime(result);
                OverCurrentTimeNew.Text = string.Empty;
                UpdateTuningView();
            }
            else
            {
                TuningError.Text = "Invalid Value - must be integer.";
                OverCurrentTimeNew.BackgroundColor = Color.Red;
            }
        }

        /// <summary>
        /// Same flow for IdleStopNew and SetIdleStop; only parse failure is rejected.
        /// </summary>
        public void OnIdleStopApply(Object sender, EventArgs e)
        {
            TuningClearErrors();

            bool error = false;
            int result;

            if (!Int32.TryParse(IdleStopNew.Text, out result))
            {
                error = true;
            }

            if (!error)
            {
                _tuningsNotSavedToFlash = true;
                _locoService1.SetIdleStop(result);
                IdleStopNew.Text = string.Empty;
                UpdateTuningView();
            }
            else
            {
                TuningError.Text = "Invalid Value - must be integer.";
                IdleStopNew.BackgroundColor = Color.Red;
            }
        }

        /// <summary>
        /// Each OnSpeedCalNApply passes its own fixed index with the matching entry, so point 0
        /// always pairs with SpeedCal0New, and so on through 14. That makes 15 calibration points
        /// in all.
        /// </summary>
        public void OnSpeedCal0Apply(Object sender, EventArgs e)
        {
            SpeedCalApply(0, SpeedCal0New);
        }

        public void OnSpeedCal1Apply(Object sender, EventArgs e)
        {
            SpeedCalApply(1, SpeedCal1New);
        }

        public void OnSpeedCal2Apply(Object sender, EventArgs e)
        {
            SpeedCalApply(2, SpeedCal2New);
        }

        public void OnSpeedCal3Apply(Object sender, EventArgs e)
        {
            SpeedCalApply(3, SpeedCal3New);
        }

        public void OnSpeedCal4Apply(Object sender, EventArgs e)
        {
            SpeedCalApply(4, SpeedCal4New);
        }

        public void OnSpeedCal5Apply(Object sender, EventArgs e)
        {
            SpeedCalApply(5, SpeedCal5New);
        }

        public void OnSpeedCal6Apply(Object sender, EventArgs e)
        {
            SpeedCalApply(6, SpeedCal6New);
        }

        public void OnSpeedCal7Apply(Object sender, EventArgs e)
        {
            SpeedCalApply(7, SpeedCal7New);
        }

        public void OnSpeedCal8Apply(Object sender, EventArgs e)
        {
            SpeedCalApply(8, SpeedCal8New);
        }

        public void OnSpeedCal9Apply(Object sender, EventArgs e)
        {
            SpeedCalApply(9, SpeedCal9New);
        }

        public void OnSpeedCal10Apply(Object sender, EventArgs e)
        {
            SpeedCalApply(10, SpeedCal10New);
        }

        public void OnSpeedCal11Apply(Object sender, EventArgs e)
        {
            SpeedCalApply(11, SpeedCal11New);
        }

        public void OnSpeedCal12Apply(Object sender, EventArgs e)
        {
            SpeedCalApply(12, SpeedCal12New);
        }

        public void OnSpeedCal13Apply(Object sender, EventArgs e)
        {
            SpeedCalApply(13, SpeedCal13New);
        }

        public void OnSpeedCal14Apply(Object sender, EventArgs e)
        {
            SpeedCalApply(14, SpeedCal14New);
        }

        /// <summary>
        /// Shared check-and-send for one speed-calibration point. It returns true when the value
        /// was sent and false when it was rejected, though the handlers above ignore the result.
        /// Any Int32 is accepted, for example "-3" or "250".
        /// </summary>
        public bool SpeedCalApply(int index, Entry field)
        {
            TuningClearErrors();

            bool error = false;
            int result;

            if (!Int32.TryParse(field.Text, out result))
            {
                error = true;
            }

            if (!error)
            {
                _tuningsNotSavedToFlash = true;
                // The index reaches SetSpeedCal unchanged, so the handlers above control which
                // calibration slot is written.
                _locoService1.SetSpeedCal(index, result);
                field.Text = string.Empty;
                UpdateTuningView();

                return true;
            }
            else
            {
                // Same failure handling as the other handlers, but only the entry passed in turns
                // red.
                field.BackgroundColor = Color.Red;
                TuningError.Text = "Invalid Value - must be integer.";

                return false;
            }
        }

        /// <summary>
        /// Scale accepts exactly 0 or 1. Text such as "2" parses, but the second condition still
        /// rejects it.
        /// </summary>
        public void OnScaleApply(Object sender, EventArgs e)
        {
            TuningClearErrors();

            bool error = false;
            int result;

            // Scale must be integer 0 or 1...
            if (!Int32.TryParse(ScaleNew.Text, out result) || (result != 0 && result != 1))
            {
                error = true;
            }

            if (!error)
            {
                _tuningsNotSavedToFlash = true;
                _locoService1.SetScale(result);
                ScaleNew.Text = string.Empty;
                UpdateTuningView();
            }
            else
            {
                TuningError.Text = "Invalid Value - must be integer, 0 or 1";
                ScaleNew.BackgroundColor = Color.Red;
            }
        }

        /// <summary>
        /// The DCC address must parse as UInt32 and fall between 1 and 9999. Text like "-1" fails
        /// the parse itself, and "0" or "10000" fail the range test.
        /// </summary>
        public void OnDccAddrApply(Object sender, EventArgs e)
        {
            TuningClearErrors();

            bool error = false;
            uint result;

            // addr must be integer 1 to 9999...
            if (!UInt32.TryParse(DccAddrNew.Text, out result) || result < 1 || result > 9999)
            {
                error = true;
            }

            if (!error)
            {
                if (DccAddrNew.Text.Length > 0)
                {
                    // A leading zero in the typed text flags a long address by setting bit 31. For
                    // example, "0003" parses to 3 and becomes 0x80000003 (2147483651), while "3"
                    // is sent as plain 3. The test looks at the raw first character, so " 03" or
                    // "+03" parse to 3 but are sent without the flag. The range check rejects "0",
                    // so flagged text always has more digits after the zero.
                    if (DccAddrNew.Text[0] == '0')
                    {
                        // Telling controller it's a dcc long addr.
                        result |= (1u << 31);
                    }
                }

                _tuningsNotSavedToFlash = true;
                _locoService1.SetDccAddr(result);
                DccAddrNew.Text = string.Empty;
                UpdateTuningView();
            }
            else
            {
                TuningError.Text = "Invalid Value - must be integer, 1 to 9999";
                DccAddrNew.BackgroundColor = Color.Red;
            }
        }

        /// <summary>
        /// The upper bound comes from the DccAvailChan text, which is parsed first. If DccAvailChan
        /// reads "8", then 1 to 8 is accepted. If that text does not parse, every value fails the
        /// check.
        /// </summary>
        public void OnEnChanApply(Object sender, EventArgs e)
        {
            TuningClearErrors();

            bool error = false;
            // DCC channel is capped at the no of channels/bits.
            int result = 0;
            // max stays 0 when DccAvailChan cannot be parsed, so the range test could never pass
            // anyway; the short-circuit reports the error before that point.
            int max = 0;

            if (!Int32.TryParse(DccAvailChan.Text, out max) || !Int32.TryParse(DccEnChanNew.Text, out result) || result < 1 || result > max)
            {
                error = true;
            }

            if (!error)
            {
                _tuningsNotSavedToFlash = true;
                _locoService1.SetDccEnChan(result);
                DccEnChanNew.Text = string.Empty;
                UpdateTuningView();
            }
            else
            {
                TuningError.Text = "Invalid Value - must be integer, 1 to Max Channels";
                DccEnChanNew.BackgroundColor = Color.Red;
            }
        }

        /// <summary>
        /// Module name must have 1 to 31 characters, counted as .NET string length. Null and empty
        /// both land in the error branch, even though the message states only the upper limit. Text
        /// made only of spaces passes.
        /// </summary>
        public void OnModuleNameApply(Object sender, EventArgs e)
        {
            TuningClearErrors();

            bool error = false;

            string name = ModuleNameNew.Text;

            if (string.IsNullOrEmpty(name) || name.Length > 31)
            {
                error = true;
            }

            if (!error)
            {
                _tuningsNotSavedToFlash = true;
                _locoService1.SetModuleName(name);
                ModuleNameNew.Text = string.Empty;
                UpdateTuningView();
            }
            else
            {
                TuningError.Text = "Invalid Value - name must have 31 or less characters.";
                ModuleNameNew.BackgroundColor = Color.Red;
            }
        }

        /// <summary>
        /// WiFi channel must be 0 to 13 inclusive; for example "14" parses but is rejected by the
        /// range test.
        /// </summary>
        public void OnWifiChanApply(Object sender, EventArgs e)
        {
            TuningClearErrors();

            bool error = false;
            int result = 0;

            // WifiChan must be integer 0 to 13...
            if (!Int32.TryParse(WifiChanNew.Text, out result) || result < 0 || result > 13)
            {
                error = true;
            }

            if (!error)
            {
                _tuningsNotSavedToFlash = true;
                _locoService1.SetWiFiChan(result);
                WifiChanNew.Text = string.Empty;
                UpdateTuningView();
            }
            else
            {
                TuningError.Text = "Invalid Value - must be integer, 0 to 13";
                WifiChanNew.BackgroundColor = Color.Red;
            }
        }

        /// <summary>
        /// Network number must be 0 to 254 inclusive.
        /// </summary>
        public void OnNetNumApply(Object sender, EventArgs e)
        {
            TuningClearErrors();

            bool error = false;
            int result = 0;

            if (!Int32.TryParse(NetNumNew.Text, out result) || result < 0 || result > 254)
            {
                error = true;
            }

            if (!error)
            {
                _tuningsNotSavedToFlash = true;
                _locoService1.SetNetNum(result);
                NetNumNew.Text = string.Empty;
                UpdateTuningView();
            }
            else
            {
                TuningError.Text = "Invalid Value - must be integer, 0 to 254";
                NetNumNew.BackgroundColor = Color.Red;
            }
        }

        /// <summary>
        /// First other-cab address must be 3 to 63 inclusive; "2" and "64" are rejected.
        /// </summary>
        public void OnCABAddr1Apply(Object sender, EventArgs e)
        {
            TuningClearErrors();

            bool error = false;
            int result = 0;

            if (!Int32.TryParse(CABAddr1New.Text, out result) || result < 3 || result > 63)
            {
                error = true;
            }

            if (!error)
            {
                _tuningsNotSavedToFlash = true;
                _locoService1.SetOtherCabAddr1(result);
                CABAddr1New.Text = string.Empty;
                UpdateTuningView();
            }
            else
            {
                TuningError.Text = "Invalid Value - must be integer, 3 to 63";
                CABAddr1New.BackgroundColor = Color.Red;
            }
        }

        /// <summary>
        /// Second other-cab address follows the same 3 to 63 rule as the first.
        /// </summary>
        public void OnCABAddr2Apply(Object sender, EventArgs e)
        {
            TuningClearErrors();

            bool error = false;
            int result = 0;

            if (!Int32.TryParse(CABAddr2New.Text, out result) || result < 3 || result > 63)
            {
                error = true;
            }

            if (!error)
            {
                _tuningsNotSavedToFlash = true;
                _locoService1.SetOtherCabAddr2(result);
                CABAddr2New.Text = string.Empty;
                UpdateTuningView();
            }
            else
            {
                TuningError.Text = "Invalid Value - must be integer, 3 to 63";
                CABAddr2New.BackgroundColor = Color.Red;
            }
        }

        /// <summary>
        /// Reversed accepts exactly 0 or 1, with the same two-part test as Scale.
        /// </summary>
        public void OnReversedApply(Object sender, EventArgs e)
        {
            TuningClearErrors();

            bool error = false;
            int result;

            // Reversed must be integer 0 or 1...
            if (!Int32.TryParse(ReversedNew.Text, out result) || (result != 0 && result != 1))
            {
                error = true;
            }

            if (!error)
            {
                _tuningsNotSavedToFlash = true;
                _locoService1.SetReversed(result);
                ReversedNew.Text = string.Empty;
                UpdateTuningView();
            }
            else
            {
                TuningError.Text = "Invalid Value - must be integer, 0 or 1";
                ReversedNew.BackgroundColor = Color.Red;
            }
        }

        /// <summary>
        /// LghtsReversed accepts exactly 0 or 1, with the same two-part test as Scale.
        /// </summary>
        public void OnLghtsReversedApply(Object sender, EventArgs e)
        {
            TuningClearErrors();

            bool error = false;
            int result;

            // LghtsReversed must be integer 0 or 1...
            if (!Int32.TryParse(LghtsReversedNew.Text, out result) || (result != 0 && result != 1))
            {
                error = true;
            }

            if (!error)
            {
                _tuningsNotSavedToFlash = true;
                _locoService1.SetLghtsReversed(result);
                LghtsReversedNew.Text = string.Empty;
                UpdateTuningView();
            }
            else
            {
                TuningError.Text = "Invalid Value - must be integer, 0 or 1";
                LghtsReversedNew.BackgroundColor = Color.Red;
            }
        }

        /// <summary>
        /// Uses the same 1-to-31 character rule as the module name. After sending the name, it
        /// pings the current controller and copies the name the controller reports back into the
        /// stored drivable record.
        /// </summary>
        public void OnLocoNameApply(Object sender, EventArgs e)
        {
            TuningClearErrors();

            bool error = false;

            string name = LocoNameNew.Text;

            if (string.IsNullOrEmpty(name) || name.Length > 31)
            {
                error = true;
            }

            if (!error)
            {
                _tuningsNotSavedToFlash = true;
                _locoService1.SetLocoName(name);
                LocoNameNew.Text = string.Empty;
                UpdateTuningView();
                CapabilityVM capability = _currentDrivable1 as CapabilityVM;
                // The callback gets the controller's reply. If its Capability is "21", the reply
                // describes a single entry and its DisplayName is used directly. Otherwise
                // Capability is parsed as a JSON array of CapabilityVM entries.
                _locoService1.PingLocoController(_operatingNetwork, capability.IPAddress, capability.Channel, delegate (CapabilityVM capabilityDetails)
                {
                    if (capabilityDetails.Capability == "21")
                    {
                        capability.DisplayName = capabilityDetails.DisplayName;
                    }
                    else
                    {
                        // Only entries whose Capability is "21" are kept. DisplayName, Capability,
                        // Channel and DccAddr come from each entry, while Product, IP and MAC
                        // addresses and SSid are copied from the current drivable. An entry with a
                        // null DisplayName falls back to the current name.
                        CapabilityVM[] caps = JsonConvert.DeserializeObject<CapabilityVM[]>(capabilityDetails.Capability).Where(entry => entry.Capability == "21").Select(entry => new CapabilityVM
                        {
                            DisplayName = entry?.DisplayName ?? capability.DisplayName,
                            Capability = entry.Capability,
                            Product = capability.Product,
                            IPAddress = capability.IPAddress,
                            MacAddress = capability.MacAddress,
                            SSid = capability.SSid,
                            Channel = entry.Channel,
                            DccAddr = entry.DccAddr
                        }).ToArray();

                        // Picks the entry on the same channel as the current drivable. For
                        // example, with entries on channels 1 and 2 and a current channel of 2,
                        // the channel-2 name is used; with no match the name is left as it was.
                        capability.DisplayName = caps.FirstOrDefault(cb => cb.Channel == capability.Channel)?.DisplayName ?? capability.DisplayName;
                    }

                    // The repository is updated inside the callback whichever branch ran, even
                    // when the display name ended up unchanged.
                    _repository.UpdateDrivable(capability);
                });
            }
            else
            {
                TuningError.Text = "Invalid Value - name must have 31 or less characters.";
                LocoNameNew.BackgroundColor = Color.Red;
            }
        }

        /// <summary>
        /// Serial number takes any Int32 with no range check.
        /// </summary>
        public void OnSerialNumberApply(Object sender, EventArgs e)
        {
            TuningClearErrors();

            bool error = false;
            int result;

            if (!Int32.TryParse(SerialNumberNew.Text, out result))
            {
                error = true;
            }

            if (!error)
            {
                _tuningsNotSavedToFlash = true;
                _locoService1.SetSerialNumber(result);
                SerialNumberNew.Text = string.Empty;
                UpdateTuningView();
            }
            else
            {
                TuningError.Text = "Invalid Value - must be integer.";
                SerialNumberNew.BackgroundColor = Color.Red;
            }
        }

        /// <summary>
        /// Sends station-mode WiFi credentials after a confirmation. Unlike the tuning handlers, it
        /// neither sets _tuningsNotSavedToFlash nor blanks the SSID or password entries.
        /// </summary>
        public void OnSSIDApply(Object sender, EventArgs e)
        {
            TuningClearErrors();

            bool error = false;

            // A field never typed into reads as empty.
            string stationSSID = SSIDNew.Text ?? string.Empty;
            // With the null fallback, an empty SSID or empty password passes both length checks.
            string stationPassword = PasswordNew.Text ?? string.Empty;

            // SSID must be no more than 32 chars...
            if (stationSSID.Length > 32)
            {
                error = true;
            }

            // Password must be no more than 64 chars...
            if (stationPassword.Length > 64)
            {
                error = true;
            }

            if (!error)
            {
                // The confirmation text shows the SSID and password placed between resource
                // strings. Everything that follows lives in the delegate given to
                // DisplayAlertOnMainThread, so nothing is sent until that method invokes it.
                DisplayAlertOnMainThread(Properties.Resources.AT_TUNING_SETSTATIONMODE_TITLE, Properties.Resources.AT_TUNING_SETSTATIONMODE_TEXT1 + stationSSID +
                    Properties.Resources.AT_TUNING_SETSTATIONMODE_TEXT2 + stationPassword + Properties.Resources.AT_TUNING_SETSTATIONMODE_TEXT3, Properties.Resources.AT_GENERAL_CONTINUE,
                    Properties.Resources.AT_GENERAL_CANCEL, delegate
                    {
                        // The shutter is shown on the UI thread. Task.Run keeps the 5000 ms
                        // blocking wait off the UI thread, and a second BeginInvokeOnMainThread
                        // then hides the shutter and refreshes the view. This runs on a fixed
                        // timer and is not tied to when RegisterController finishes.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            TuningShutter.IsVisible = true;
                            Task.Run(() =>
                            {
                                Task.Delay(5000).Wait();

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    TuningShutter.IsVisible = false;
                                    UpdateTuningView();
                                });
                            });
                        });

                        // Called right after the shutter work is queued, not after the delay. The
                        // empty callback means the outcome is never reported on this page.
                        _locoService1.RegisterController(stationSSID, stationPassword, delegate { });
                    });
            }
            else
            {
                TuningError.Text = "Invalid Value - must be no more than 32 characters.";
                SSIDNew.BackgroundColor = Color.Red;
            }
        }

        /// <summary>
        /// Takes no input. The confirmation uses hard-coded English text, and on confirmation it
        /// shows the shutter with the sending message, then asks the controller to drop its
        /// station-mode settings.
        /// </summary>
        public void OnClearStationApply(Object sender, EventArgs e)
        {
            TuningClearErrors();

            DisplayAlertOnMainThread("Clear Controller Station Mode", "The locomotive controller will be cleared of its Station Mode Access Point settings.\n" +
                "The controller will then reset and cease Station Mode operation. The controller will be accessible via its own network Wi-Fi access point.", "OK", "Cancel", delegate
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TuningShutter.IsVisible = true;
                        // OnSSIDApply does not set this text, so its shutter shows whatever
                        // TuningShutterMessage last held, which may be this message.
                        TuningShutterMessage.Text = Properties.Resources.AT_TUNING_SENDINGMSG;

                        // Uses the same fixed 5-second hide-and-refresh as OnSSIDApply,
                        // independent of DeregisterController.
                        Task.Run(() =>
                        {
                            Task.Delay(5000).Wait();

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                TuningShutter.IsVisible = false;
                                UpdateTuningView();
                            });
                        });
                    });

                    // DeregisterController gets null as its first argument and an empty callback,
                    // so no result reaches the page.
                    _locoService1.DeregisterController(null, delegate
                    {

                    });
                });
        }

        /// <summary>
        /// First scan address must be 1 to 254. Nothing here compares it with the last scan
        /// address, so first greater than last is not rejected at this point.
        /// </summary>
        public void OnScanAddressFirstApply(Object sender, EventArgs e)
        {
            TuningClearErrors();

            bool error = false;
            int result = 0;

            if (!Int32.TryParse(ScanAddressFirstNew.Text, out result) || result < 1 || result > 254)
            {
                error = true;
            }

            if (!error)
            {
                _tuningsNotSavedToFlash = true;
                _locoService1.ScanAddressFirst(result);
                ScanAddressFirstNew.Text = string.Empty;
                UpdateTuningView();
            }
            else
            {
                TuningError.Text = "Invalid Value - must be integer, 1 to 254";
                ScanAddressFirstNew.BackgroundColor = Color.Red;
            }
        }

        /// <summary>
        /// Last scan address must be 1 to 254; it is checked on its own, without reference to the
        /// first.
        /// </summary>
        public void OnScanAddressLastApply(Object sender, EventArgs e)
        {
            TuningClearErrors();

            bool error = false;
            int result = 0;

            if (!Int32.TryParse(ScanAddressLastNew.Text, out result) || result < 1 || result > 254)
            {
                error = true;
            }

            if (!error)
            {
                _tuningsNotSavedToFlash = true;
                _locoService1.ScanAddressLast(result);
                ScanAddressLastNew.Text = string.Empty;
                UpdateTuningView();
            }
            else
            {
                TuningError.Text = "Invalid Value - must be integer, 1 to 254";
                ScanAddressLastNew.BackgroundColor = Color.Red;
            }
        }

        /// <summary>
        /// A single chained assignment sets every listed entry to white. An entry not in this
        /// chain, such as PasswordNew, keeps any colour it was given, so a newly added entry must
        /// be added here for its red highlight to clear.
        /// </summary>
        private void TuningClearErrors()
        {
            LowPropNew.BackgroundColor = LowPropThreshNew.BackgroundColor = MidPropNew.BackgroundColor = MidPropThreshNew.BackgroundColor = HighPropNew.BackgroundColor =
            DerivTermNew.BackgroundColor = IntegTermNew.BackgroundColor = MinSpeedNew.BackgroundColor = CurrentLimNew.BackgroundColor = OverCurrentTimeNew.BackgroundColor =
            ReversedNew.BackgroundColor = LghtsReversedNew.BackgroundColor = LocoNameNew.BackgroundColor = DccAddrNew.BackgroundColor =
            DccEnChanNew.BackgroundColor = SerialNumberNew.BackgroundColor = ModuleNameNew.BackgroundColor = WifiChanNew.BackgroundColor = 
            NetNumNew.BackgroundColor = CABAddr1New.BackgroundColor = CABAddr2New.BackgroundColor =
                    IdleStopNew.BackgroundColor = MomentumNew.BackgroundColor =
                    SpeedCal0New.BackgroundColor = SpeedCal1New.BackgroundColor =
                    SpeedCal2New.BackgroundColor = SpeedCal3New.BackgroundColor =
                    SpeedCal4New.BackgroundColor = SpeedCal5New.BackgroundColor =
                    SpeedCal6New.BackgroundColor = SpeedCal7New.BackgroundColor =
                    SpeedCal8New.BackgroundColor = SpeedCal9New.BackgroundColor =
                    SpeedCal10New.BackgroundColor = SpeedCal11New.BackgroundColor =
                    SpeedCal12New.BackgroundColor = SpeedCal13New.BackgroundColor =
                    SpeedCal14New.BackgroundColor = ScaleNew.BackgroundColor =
                    SSIDNew.BackgroundColor = ScanAddressFirstNew.BackgroundColor = ScanAddressLastNew.BackgroundColor =
                    Color.White;
        }

        /// <summary>
        /// Recomputes _unsavedData from scratch on each call. Only these 13 entries count: text in
        /// MomentumNew, the SpeedCal entries, DccAddrNew or the network entries does not set the
        /// flag. Both null and empty text count as no input.
        /// </summary>
        public void TuningNewValueChanged(Object sender, EventArgs e)
        {
            // Check no fields have text...
            if (    (LowPropNew.Text != null &&             LowPropNew.Text.Length > 0) ||
                    (LowPropThreshNew.Text != null &&       LowPropThreshNew.Text.Length > 0) ||
                    (MidPropNew.Text != null &&             MidPropNew.Text.Length > 0) ||
                    (MidPropThreshNew.Text != null &&       MidPropThreshNew.Text.Length > 0) ||
                    (HighPropNew.Text != null &&            HighPropNew.Text.Length > 0) ||
                    (DerivTermNew.Text != null &&           DerivTermNew.Text.Length > 0) ||
                    (CurrentLimNew.Text != null &&          CurrentLimNew.Text.Length > 0) ||
                    (IdleStopNew.Text != null &&            IdleStopNew.Text.Length > 0) ||
                    (IntegTermNew.Text != null &&           IntegTermNew.Text.Length > 0) ||
                    (MinSpeedNew.Text != null &&            MinSpeedNew.Text.Length > 0) ||
                    (ReversedNew.Text != null &&            ReversedNew.Text.Length > 0) ||
                    (LghtsReversedNew.Text != null &&       LghtsReversedNew.Text.Length > 0) ||
                    (LocoNameNew.Text != null &&            LocoNameNew.Text.Length > 0))
            {
                // True as soon as any one of the listed entries holds at least one character,
                // including a single space.
                _unsavedData = true;
            }
            else
            {
                // Because the value is recomputed rather than only ever set, clearing the last
                // non-empty listed entry brings the flag back to false.
                _unsavedData = false;
            }
        }

        private void TuningClearNew()
        {
            // Blanks the listed entries with one chained assignment. Entries not named here, such
            // as ScaleNew, SSIDNew, PasswordNew and the scan-address entries, keep their text.
            LowPropNew.Text = LowPropThreshNew.Text = MidPropNew.Text = MidPropThreshNew.Text = HighPropNew.Text =
                DerivTermNew.Text = IntegTermNew.Text = MomentumNew.Text = CurrentLimNew.Text = OverCurrentTimeNew.Text =
                IdleStopNew.Text = MinSpeedNew.Text = ReversedNew.Text = LghtsReversedNew.Text = SpeedCal0New.Text =
                SpeedCal1New.Text = SpeedCal2New.Text = SpeedCal3New.Text = SpeedCal4New.Text = SpeedCal5New.Text =
                SpeedCal6New.Text = SpeedCal7New.Text = SpeedCal8New.Text = SpeedCal9New.Text = SpeedCal10New.Text =
                SpeedCal11New.Text = SpeedCal12New.Text = SpeedCal13New.Text = SpeedCal14New.Text = LocoNameNew.Text =
                SerialNumberNew.Text = DccAddrNew.Text = DccEnChanNew.Text = ModuleNameNew.Text = WifiChanNew.Text = NetNumNew.Text =
                NetNumNew.Text = CABAddr1New.Text = CABAddr2New.Text = string.Empty;
        }
    }
}
