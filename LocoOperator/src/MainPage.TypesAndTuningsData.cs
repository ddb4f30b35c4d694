/*
 * Part of the main page: it holds the default settings list, a few small private types, and two
 * methods that copy loco data into text boxes. ReadRequestedDccCV shows one value read from the
 * DCC loco service. PaintTuningsData copies every field of the current tuning settings into its
 * matching text box, and decodes the DCC address differently depending on the product.
 */
using Contract;
using Contract.Enums;
using Contract.Model;
using Contract.ServiceModel;
using LocoOperator.Service;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace LocoOperator
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Static, so every page instance shares it. All values are stored as strings; LengthUnits
        /// holds the integer value of the MPH enum member as text.
        /// </summary>
        private static SettingVM[] _defaultSettings = new SettingVM[] {
            new SettingVM() { DisplayName = "Tap Amount", Value = "10" },
            new SettingVM() { DisplayName = "LocoTimeout", Value = "3000" },
            new SettingVM() { DisplayName = "LengthUnits", Value = ((int) SpeedUnit.MPH).ToString() },
            new SettingVM() { DisplayName = "SelectedNetwork", Value = "" },
            new SettingVM() { DisplayName = "HomeNetwork", Value = "" },
            new SettingVM() { DisplayName = "OperatingNetwork", Value = "" },
        };

        private void ReadRequestedDccCV()
        {
            // The null-conditional short-circuits the whole chain, including ToString, so a null
            // service sets Text to null instead of throwing.
            DccNumber2.Text = _dccLocoService?.ReadDccDirCvVal(_dccAddrs).ToString();
        }

        private enum DccMode
        {
            Normal,
            DRCV,
            OPCV,
            MU,
            SW,
            F10,
            F20

        };

        private enum AddrsData
        {
            Addrs,
            Data
        }

        private delegate void ScanDoneDelegate();

        /// <summary>
        /// Pairs a manual sound initiator with an on/off flag.
        /// </summary>
        private class SpecialButtonState
        {
            public SoundPackService.Contract.ManualScheduledSoundInitiator ManualInitiator;
            public bool State;
        }

        /// <summary>
        /// Links a sound capability to its device schedule.
        /// </summary>
        public class EnabledSchedule
        {
            public SoundCapabilityVM Capability;
            public DeviceSoundScheduleM Schedule;
        }

        /// <summary>
        /// Requires _tuningsVM and its settings to be non-null. The name, sSID and password fields
        /// are also called directly, so they must be non-null too; only mdName falls back to an
        /// empty string.
        /// </summary>
        private void PaintTuningsData()
        {
            // Tunings and Settings Tab
            LowProp.Text = _tuningsVM.settings.loPropTerm.ToString(); // 1
            LowPropThresh.Text = _tuningsVM.settings.loThrsh.ToString(); // 2
            MidProp.Text = _tuningsVM.settings.mdPropTerm.ToString(); // 3
            MidPropThresh.Text = _tuningsVM.settings.mdThrsh.ToString(); // 4
            HighProp.Text = _tuningsVM.settings.propTerm.ToString(); // 5
            DerivTerm.Text = _tuningsVM.settings.diffTerm.ToString(); // 6
            IntegTerm.Text = _tuningsVM.settings.intTerm.ToString(); // 7
            MinSpeed.Text = _tuningsVM.settings.mnSpd.ToString(); // 8
            Scale.Text = _tuningsVM.settings.lcScale.ToString(); // 9
            Reversed.Text = _tuningsVM.settings.dirRvsd.ToString(); // 11
            LghtsReversed.Text = _tuningsVM.settings.lghtRvsd.ToString(); // 12
            LocoName.Text = _tuningsVM.settings.name.ToString(); // 13
            RestartCount.Text = _tuningsVM.settings.restartCount.ToString(); // 14
            SerialNumber.Text = _tuningsVM.settings.serialNumber.ToString(); // 15 
            FirmwareVersion.Text = _tuningsVM.settings.firmwareVersion.ToString();
            SSIDOld.Text = _tuningsVM.settings.sSID.ToString(); // 18 
            Password.Text = _tuningsVM.settings.password.ToString(); // 19
            Momentum.Text = _tuningsVM.settings.mass.ToString(); // 20
            CurrentLim.Text = _tuningsVM.settings.currentLimit.ToString(); // 21 
            OverCurrentTime.Text = _tuningsVM.settings.overCurrTime.ToString();
            IdleStop.Text = _tuningsVM.settings.idleStop.ToString();
            // If Drivable is not a CapabilityVM, the switch sees an empty string and takes the
            // default branch.
            switch (_locoService1.Drivable is CapabilityVM capability ? capability.Product : string.Empty)
            {
                case "WDMI-24":
                case "WFD-25":
                case "WDMI-35":
                    // These products keep only the low 8 bits: a dccChan of 0x1234 shows as 0x34,
                    // which is 52.
                    DccAddr.Text = (_tuningsVM.settings.dccChan & 0xFF).ToString();
                    break;
                default:
                    // Other products use the 0x20000 bit as a flag and keep the low 14 bits (0 to
                    // 16383) as the address.
                    if ((_tuningsVM.settings.dccChan & 0x20000) != 0)
                    {
                        // With the flag set, 0x20003 displays as "03"; without it, 0x00003
                        // displays as "3".
                        DccAddr.Text = "0" + (_tuningsVM.settings.dccChan & 0x3FFF);
                    }
                    else
                    {
                        DccAddr.Text = (_tuningsVM.settings.dccChan & 0x3FFF).ToString();
                    }

                    break;
            }
            DccEnChan.Text = _tuningsVM.settings.dcEnabChan.ToString();
            DccAvailChan.Text = _tuningsVM.settings.dcMaxChan.ToString();
            // The only field guarded against null, so a missing module name shows as empty.
            ModuleName.Text = _tuningsVM.settings.mdName?.ToString() ?? string.Empty;
            WifiChan.Text = _tuningsVM.settings.wiChan.ToString();
            NetNum.Text = _tuningsVM.settings.netNum.ToString();
            CABAddr1.Text = _tuningsVM.settings.cb1Addr.ToString();
            CABAddr2.Text = _tuningsVM.settings.cb2Addr.ToString();
            ScanAddressFirst.Text = _tuningsVM.settings.fscanIp.ToString();
            ScanAddressLast.Text = _tuningsVM.settings.lscanIp.ToString();

        }
    }
}
