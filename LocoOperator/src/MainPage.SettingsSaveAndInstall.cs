/*
 * Handles the settings and installer screens of MainPage: it validates and saves settings, removes
 * a stored network, turns Wi‑Fi and wired-adapter scans into controller network entries, and moves
 * through the install pages. Saving runs validation, then an optional privacy prompt, then
 * CompleteSaveSettings, which writes the networks and named settings through _repository and
 * refreshes the state that depends on them. Scans build ControllerNetVM entries with default
 * addresses and insert them into the repository. Work started with Task.Run hands its UI changes
 * back through Device.BeginInvokeOnMainThread. The InstallerP1–P5 panels are shown and hidden by
 * click handlers that share _homeNetwork, _networks, _capabilities and the _unsavedData flag.
 */
using Contract;
using Contract.Enums;
using Contract.Interface;
using Contract.Model;
using Contract.ServiceModel;
using LocoOperator.Properties;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LocoOperator
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        public void OnForgetNetworkClicked(object sender, EventArgs e)
        {
            // Asks for confirmation and passes the removal lambda as the accept action, so nothing
            // changes on No. Both pickers are rebuilt afterwards because the removed entry may
            // have been the one either picker had selected.
            DisplayAlertOnMainThread(Properties.Resources.AT_SETTINGS_REMOVENETWORK_TITLE, Properties.Resources.AT_SETTINGS_REMOVENETWORK_TEXT1 + _selectedNetwork.DisplayName + Properties.Resources.AT_SETTINGS_REMOVENETWORK_TEXT2, Properties.Resources.AT_GENERAL_YES, Properties.Resources.AT_GENERAL_NO,
                () =>
                {
                    // Going through null makes the picker rebuild its Items from the changed list,
                    // because assigning the same instance again would not register as a property
                    // change.
                    NetworkPicker.ItemsSource = null;
                    _networks.Remove(_selectedNetwork);
                    NetworkPicker.ItemsSource = _networks;
                    if (NetworkPicker.Items.Count > 0)
                    {
                        // The removed entry's name is found again only if another entry shares
                        // that DisplayName, so usually the first remaining network is selected. If
                        // the list is now empty, the selected index is left as it was.
                        if (_selectedNetwork != null && NetworkPicker.Items.Contains(_selectedNetwork.DisplayName))
                        {
                            var index = NetworkPicker.Items.IndexOf(_selectedNetwork.DisplayName);
                            NetworkPicker.SelectedIndex = index;
                        }
                        else
                        {
                            NetworkPicker.SelectedIndex = 0;
                        }
                    }
                    // The home picker lists only infrastructure access points, in the same order
                    // as _networks.
                    HomeNetworkPicker.ItemsSource = _networks.Where(n => n.NetType == NetworkType.InfrastructureAP).ToList();
                    if (HomeNetworkPicker.Items.Count > 0)
                    {
                        // When no infrastructure networks remain, neither the home picker
                        // selection nor _homeNetwork is touched.
                        if (_homeNetwork != null && HomeNetworkPicker.Items.Contains(_homeNetwork.DisplayName))
                        {
                            var index = HomeNetworkPicker.Items.IndexOf(_homeNetwork.DisplayName);
                            HomeNetworkPicker.SelectedIndex = index;
                        }
                        else
                        {
                            HomeNetworkPicker.SelectedIndex = 0;
                            // Index 0 of the filtered list is the first infrastructure entry in
                            // _networks, so this keeps _homeNetwork in step with the picker.
                            _homeNetwork = _networks.First(n => n.NetType == NetworkType.InfrastructureAP);
                        }
                    }
                }, null);
        }

        /// <summary>
        /// Runs every check instead of stopping at the first failure. Each failing field turns red,
        /// and SettingsError keeps only the message of the last failing check. For example, SA3 =
        /// "ab" first sets "Invalid Number" and is then overwritten by the 192-or-10 message.
        /// </summary>
        public void OnSaveSettingsClicked(object sender, EventArgs e)
        {
            bool error = false;
            SettingsClearErrors();
            // The digit check passes an empty field, because Any over no characters is false. For
            // SA3, SA2 and LocoTimeout an empty field is still caught by the TryParse that
            // follows, but SA1, StartIP, EndIP and TapAmount have only this check.
            if (SA3.Text.ToCharArray().Any(c => !Char.IsDigit(c)))
            {
                error = true;
                SettingsError.Text = "Invalid Number";
                SA3.BackgroundColor = Color.Red;
            }
            int val3;
            // SA3 holds the first octet and must be exactly 192 or 10.
            if (!Int32.TryParse(SA3.Text, out val3) || (val3 != 192 && val3 != 10))
            {
                error = true;
                SettingsError.Text = "Subnet address must begin with 192 or 10";
                SA3.BackgroundColor = Color.Red;
            }
            if (SA2.Text.ToCharArray().Any(c => !Char.IsDigit(c)))
            {
                error = true;
                SettingsError.Text = "Invalid Number";
                SA2.BackgroundColor = Color.Red;
            }
            int val2;
            // The second octet must be 168 only when the first is not 10. For example, 10.5 passes
            // and 192.5 fails. Any parseable number is accepted after 10.
            if (!Int32.TryParse(SA2.Text, out val2) || (val3 != 10 && val2 != 168))
            {
                error = true;
                SettingsError.Text = "Subnet field must be 168";
                SA2.BackgroundColor = Color.Red;
            }
            if (SA1.Text.ToCharArray().Any(c => !Char.IsDigit(c)))
            {
                error = true;
                SettingsError.Text = "Invalid Number";
                SA1.BackgroundColor = Color.Red;
            }
            if (StartIP.Text.ToCharArray().Any(c => !Char.IsDigit(c)))
            {
                error = true;
                SettingsError.Text = "Invalid Number";
                StartIP.BackgroundColor = Color.Red;
            }
            if (EndIP.Text.ToCharArray().Any(c => !Char.IsDigit(c)))
            {
                error = true;
                SettingsError.Text = "Invalid Number";
                EndIP.BackgroundColor = Color.Red;
            }
            if (TapAmount.Text.ToCharArray().Any(c => !Char.IsDigit(c)))
            {
                error = true;
                SettingsError.Text = "Invalid Number";
                TapAmount.BackgroundColor = Color.Red;
            }
            if (LocoTimeout.Text.ToCharArray().Any(c => !Char.IsDigit(c)))
            {
                error = true;
                SettingsError.Text = "Invalid Number";
                LocoTimeout.BackgroundColor = Color.Red;
            }
            int val;
            // The timeout must lie in 500..10000 inclusive. "300" fails here, and "20000" fails
            // the next check. A field that doesn't parse fails both checks, so the upper-bound
            // message is the one left showing.
            if (!Int32.TryParse(LocoTimeout.Text, out val) || val < 500)
            {
                error = true;
                SettingsError.Text = "Timeout must be >= 500mS";
                LocoTimeout.BackgroundColor = Color.Red;
            }
            if (!Int32.TryParse(LocoTimeout.Text, out val) || val > 10000)
            {
                error = true;
                SettingsError.Text = "Timeout must be <= 10000mS";
                LocoTimeout.BackgroundColor = Color.Red;
            }
            if (!error)
            {
                // _privacyFlag is cleared only after Continue has completed the save. Cancel runs
                // an empty action and leaves the flag set, so the prompt appears again on the next
                // save.
                if (_privacyFlag)
                {
                    DisplayAlertOnMainThread(Properties.Resources.AT_SETTINGS_PRIVACY_TITLE, Properties.Resources.AT_SETTINGS_PRIVACY_TEXT, Properties.Resources.AT_GENERAL_CONTINUE, Properties.Resources.AT_GENERAL_CANCEL,
                        () =>
                        {
                            CompleteSaveSettings();
                            _privacyFlag = false;
                        },
                        () => { });
                    return;
                }
                else
                    CompleteSaveSettings();
            }
        }

        /// <summary>
        /// Stores the whole network list first, then the individual settings as DisplayName/value
        /// pairs, where the DisplayName strings act as the stored keys. A network that is null is
        /// saved with a null value. MilesKmPicker must have a selection, because its Id is read
        /// through a cast.
        /// </summary>
        private void SaveAllSettings()
        {
            _repository.UpdateLocoControllerNets(_networks);
            var settingsVM = new List<SettingVM>
            {
                new SettingVM { DisplayName = "Tap Amount", Value = TapAmount.Text },
                new SettingVM { DisplayName = "LocoTimeout", Value = LocoTimeout.Text },
                new SettingVM { DisplayName = "LengthUnits", Value = ((int)((MileKMOption)MilesKmPicker.SelectedItem).Id).ToString() },
                new SettingVM {DisplayName = "SelectedNetwork", Value = _selectedNetwork?.SSID },
                new SettingVM {DisplayName = "HomeNetwork", Value = _homeNetwork?.SSID },
                new SettingVM {DisplayName = "OperatingNetwork", Value = _operatingNetwork?.SSID }
            };
            _repository.UpdateSettings(settingsVM);
        }

        /// <summary>
        /// Saving comes first so that the reloading steps that follow work from the values just
        /// written. _lengthUnitsSetting is updated before ConfigureSpeedoSettings, which runs next.
        /// _unsavedData is reset before the view refresh. The confirmation alert's Task is not
        /// awaited.
        /// </summary>
        private void CompleteSaveSettings()
        {
            SaveAllSettings();
            _lengthUnitsSetting = ((MileKMOption)MilesKmPicker.SelectedItem).Id;
            LoadOperatingSettings();
            ConfigureSpeedoSettings();
            _unsavedData = false;
            UpdateSettingsView();
            this.DisplayAlert(Properties.Resources.AT_SETTINGS_SETTIINGSSAVED_TITLE, Properties.Resources.AT_SETTINGS_SETTIINGSSAVED_TEXT, Properties.Resources.AT_GENERAL_OK);
        }

        /// <summary>
        /// Puts back the state that the validation in OnSaveSettingsClicked may have changed: it
        /// clears the message and turns every checked field white.
        /// </summary>
        private void SettingsClearErrors()
        {
            SettingsError.Text = string.Empty;
            SA3.BackgroundColor = Color.White;
            SA2.BackgroundColor = Color.White;
            SA1.BackgroundColor = Color.White;
            StartIP.BackgroundColor = Color.White;
            EndIP.BackgroundColor = Color.White;
            TapAmount.BackgroundColor = Color.White;
            LocoTimeout.BackgroundColor = Color.White;
        }

        private void DoWiredLanNetScan(IWiredLanService wiredLanService, Action complete = null)
        {
            var controllerNets = wiredLanService.GetAdapters().Select(cn =>
                {
                    return new ControllerNetVM()
                    {
                        DisplayName = cn,
                        SSID = cn,
                        Subnet1 = 0,
                        Subnet2 = 168,
                        Subnet3 = 192,
                        StartIP = 1,
                        EndIP = 20,
                        NetType = NetworkType.WiredLAN
                    };
                }).ToArray();
            _repository.InsertNewLocoControllerNets(controllerNets);
        }

        /// <summary>
        /// Shows the scanning message in place of the settings detail, then asks for confirmation
        /// from a background task. On Continue, the scanned SSIDs become controller networks stored
        /// in _controllerNets and the repository. On either answer, NetScanCleared restores the
        /// view on the main thread.
        /// </summary>
        private void DoWifiNetScan(IWifiService2 wifiService, string adapter, Action complete = null)
        {
            NetUpdateMessage.IsVisible = true;
            SettingsDetail.IsVisible = false;
            Task.Run(() =>
            {
                DisplayAlertOnMainThread(Properties.Resources.AT_SETTINGS_NETSCAN_TITLE, Properties.Resources.AT_SETTINGS_NETSCAN_TEXT, Properties.Resources.AT_GENERAL_CONTINUE, Properties.Resources.AT_GENERAL_CANCEL, new Action(() =>
                {
                    // The results callback may run off the UI thread, so every UI effect below is
                    // posted through Device.BeginInvokeOnMainThread.
                    wifiService.GetNetworkSSIDs(networks =>
                    {
                        _controllerNets = networks.Select(cn =>
                        {
                            int subnetIndex = 0;
                            // Only "ESP_" gives third octet 4, but the checks below test "ESP"
                            // without the underscore. An SSID such as "ESPx" is therefore still a
                            // ControllerAP, with third octet 0.
                            if (cn.Ssid.StartsWith("ESP_"))
                            {
                                subnetIndex = 4;
                            }
                            else if (cn.Ssid.StartsWith("wftrx"))
                            {
                                // A "wftrx" SSID must split into exactly four '_' parts, and the
                                // last part is the third octet. For example,
                                // "wftrx_NetStatus_Controller_07" gives 192.168.7.1. Any other
                                // shape, or a last part that isn't a number, leaves it at 0.
                                var parts = cn.Ssid.Split('_');
                                if (parts.Length == 4 && !Int32.TryParse(parts[3], out subnetIndex))
                                {
                                    subnetIndex = 0;
                                }
                            }
                            return new ControllerNetVM()
                            {
                                DisplayName = cn.Ssid,
                                SSID = cn.Ssid,
                                Subnet1 = cn.Ssid.StartsWith("ESP") || cn.Ssid.StartsWith("wftrx") ? subnetIndex : 0,
                                Subnet2 = 168,
                                Subnet3 = 192,
                                StartIP = cn.Ssid.StartsWith("ESP") || cn.Ssid.StartsWith("wftrx") ? 1 : 2,
                                EndIP = cn.Ssid.StartsWith("ESP") || cn.Ssid.StartsWith("wftrx") ? 1 : 20,
                                NetType = cn.Ssid.StartsWith("ESP") || cn.Ssid.StartsWith("wftrx") ? NetworkType.ControllerAP : NetworkType.InfrastructureAP
                            };
                        }).ToArray();
                        _repository.InsertNewLocoControllerNets(_controllerNets);
                        // Both actions are queued in this order, so the caller's completion runs
                        // before the view is restored.
                        Device.BeginInvokeOnMainThread(() => complete?.Invoke());
                        Device.BeginInvokeOnMainThread(NetScanCleared);
                    }, null);
                }), new Action(() =>
                {
                    Device.BeginInvokeOnMainThread(NetScanCleared);
                }));
            });
        }

        /// <summary>
        /// Reverses the visibility changes made at the start of DoWifiNetScan.
        /// </summary>
        private void NetScanCleared()
        {
            NetUpdateMessage.IsVisible = false;
            SettingsDetail.IsVisible = true;
        }
        /// <summary>
        /// Refreshes the settings view first, then fills installer page 1 according to whether a
        /// home network exists. A home network whose DisplayName is "None" counts as absent. With a
        /// home network, the install-locomotives button replaces the skip button; without one, the
        /// reverse.
        /// </summary>
        private void UpdateInstallView()
        {
            UpdateSettingsView();
            var install = new InstallVM()
            {
                ControllerNets = _networks,
                HomeNet = _homeNetwork
            };
            // The label shows "None" whenever there is no home network.
            InstallP1HomeNetSsid.Text = install.HomeNet?.SSID ?? "None";
            if (install.HomeNet != null && install.HomeNet.DisplayName != "None")
            {
                InstallerP1Title2.Text = Properties.Resources.PT_INSTALL_P1_TITLE_HMNW;
                InstallerP1Explain1.Text = Properties.Resources.PT_INSTALL_P1_EXPLAIN1_HMNW;
                InstallerP1Explain2.Text = Properties.Resources.PT_INSTALL_P1_EXPLAIN2_HMNW;
                InstallP1SkipHmNetButton.Text = "No";
                InstallP1InstallLocosButton.Text = "No";
                InstallP1SetupHmNetButton.Text = "Yes";
                InstallP1SkipHmNetButton.IsVisible = false;
                InstallP1InstallLocosButton.IsVisible = true;
            }
            else
            {
                InstallerP1Title2.Text = Properties.Resources.PT_INSTALL_P1_TITLE_NOHMNW;
                InstallerP1Explain1.Text = Properties.Resources.PT_INSTALL_P1_EXPLAIN1_NOHMNW;
                InstallerP1Explain2.Text = Properties.Resources.PT_INSTALL_P1_EXPLAIN2_NOHMNW;
                InstallP1SkipHmNetButton.Text = "No";
                InstallP1SetupHmNetButton.Text = "Yes";
                InstallP1SkipHmNetButton.IsVisible = true;
                InstallP1InstallLocosButton.IsVisible = false;
            }
            // _unsavedData is cleared after UpdateSettingsView so that opening the installer
            // starts with no pending changes.
            _pageModel.Install = install;
            _unsavedData = false;
            ShowProgressReport(false);
        }

        private void OnInstallCancel(object sender, EventArgs e)
        {
            ShowSettingsTab();
        }

        /// <summary>
        /// Splits the install grid 80/20 star when the progress pane is shown and 100/0 when it is
        /// hidden. The report text is cleared either way.
        /// </summary>
        private void ShowProgressReport(bool isVisible)
        {
            ProgressReport.Text = string.Empty;
            ProgressReport.IsVisible = isVisible;
            InstallMain.Height = isVisible ? new GridLength(80, GridUnitType.Star) : new GridLength(100, GridUnitType.Star);
            InstallProgress.Height = isVisible ? new GridLength(20, GridUnitType.Star) : new GridLength(0, GridUnitType.Star);
        }

        /// <summary>
        /// Queries uninstalled capabilities on a background task using the home network's SSID and
        /// password, so _homeNetwork must be set. Each progress message is appended to
        /// ProgressReport as one line on the main thread.
        /// </summary>
        private void CheckUninstalledCapabilities()
        {
            ProgressReport.Text = string.Empty;
            Task.Run(() =>
            {
                var uninstalledCapabilities = _locoService1.GetUninstalledCapabilities(_homeNetwork.SSID, _homeNetwork.Password, null,
                    (progress) =>
                    {
                        Device.BeginInvokeOnMainThread(()=>
                        {
                            ProgressReport.Text += progress + "\n";
                        });
                    });
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The assignment inside the expression shows the "uninstalled" label when
                    // anything was found and the "none" label otherwise.
                    NoUninstalledControllersLabel.IsVisible = !(UninstalledControllersLabel.IsVisible = uninstalledCapabilities.Any());
                    InstallerP4CapabilityList.ItemsSource = uninstalledCapabilities;
                    InstallerP4CapabilityList.IsVisible = true;
                    // The first result is preselected, so Install is enabled only when at least
                    // one capability was found.
                    InstallerP4CapabilityList.SelectedItem = uninstalledCapabilities.FirstOrDefault();
                    InstallP4InstallButton.IsEnabled = InstallerP4CapabilityList.SelectedItem != null;
                    InstallP4CancelButton.IsEnabled = true;
                    InstallP4NextButton.IsEnabled = true;
                    InstallerP4Msg1.IsVisible = false;
                    InstallP4RecheckButton.IsEnabled = true;
                    // Install and Recheck swap visibility. Next then ends up enabled only when
                    // nothing was found, overriding the earlier true. For example, with two
                    // results Install is shown and Next is disabled; with none, Recheck is shown
                    // and Next is enabled.
                    InstallP4RecheckButton.IsVisible = !(InstallP4InstallButton.IsVisible = uninstalledCapabilities.Any());
                    InstallP4NextButton.IsEnabled = InstallP4RecheckButton.IsVisible;
                });
            });
        }

        private void OnInstallP1SetupHomeNet(object sender, EventArgs e)
        {
            //Setup Home Network
            InstallerP1.IsVisible = false;
            InstallerP2.IsVisible = true;
            // Only infrastructure networks can become the home network.
            InstallerP2NetworksList.ItemsSource = _networks.Where(nw => nw.NetType == NetworkType.InfrastructureAP).ToArray();
            // The current home network is looked up in all of _networks, so Next starts enabled
            // only when that match exists and is an infrastructure network.
            InstallerP2NetworksList.SelectedItem = _networks.FirstOrDefault(nw => nw.SSID == _homeNetwork?.SSID);
            var net = InstallerP2NetworksList.SelectedItem as ControllerNetVM;
            InstallP2NextButton.IsEnabled = net != null && net.NetType == NetworkType.InfrastructureAP;
            ShowProgressReport(false);
        }

        /// <summary>
        /// Skipping jumps straight to page 5. The operating network is set to _noneOperatingNetwork
        /// and saved at once, so the choice is stored even if the installer is left afterwards.
        /// </summary>
        private void OnInstallP1SkipHomeNet(object sender, EventArgs e)
        {
            //Skip home network
            InstallerP1.IsVisible = false;
            InstallerP2.IsVisible = false;
            InstallerP3.IsVisible = false;
            InstallerP4.IsVisible = false;
            InstallerP5.IsVisible = true;
            var count = _capabilities.Count();
            InstallP5NumberFound.Text = count.ToString();
            InstallP5LayoutsFound.Text = _layoutCapabilities.Count().ToString();
            InstallP5FinishButton.IsVisible = false;
            InstallP5CancelButton.IsVisible = true;
            // Drive is available only when at least one capability is already known.
            InstallP5DriveButton.IsEnabled = count > 0 ;
            _operatingNetwork = _noneOperatingNetwork;
            SaveAllSettings();
        }

        /// <summary>
        /// Locks the page-4 buttons and shows the progress pane. When no capabilities are known
        /// yet, it starts CheckUninstalledCapabilities, which re-enables the buttons once it
        /// finishes. Otherwise it offers Recheck and Next without scanning.
        /// </summary>
        private void OnInstallP1InstallLocos(object sender, EventArgs e)
        {
            //Install Locomotion Controllers
            InstallerP1.IsVisible = false;
            InstallerP4.IsVisible = true;
            ProgressReport.Text = string.Empty;
            UninstalledControllersLabel.IsVisible = NoUninstalledControllersLabel.IsVisible = false;
            InstallerP4CapabilityList.ItemsSource = null;
            InstallerP4CapabilityList.IsVisible = false;
            InstallP4InstallButton.IsEnabled = false;
            InstallP4CancelButton.IsEnabled = false;
            InstallP4NextButton.IsEnabled = false;
            ShowProgressReport(true);
            if (!_capabilities.Any())
            {
                InstallerP4Msg1.IsVisible = true;
                InstallP4InstallButton.IsVisible = true;
                InstallP4NextButton.IsEnabled = false;
                InstallP4RecheckButton.IsVisible = false;
                InstallerP4Explain2.IsVisible = false;
                CheckUninstalledCapabilities();
            }
            else
            {
                InstallerP4Msg1.IsVisible = false;
                InstallP4InstallButton.IsVisible = false;
                InstallP4NextButton.IsEnabled = true;
                InstallP4RecheckButton.IsVisible = true;
                InstallerP4Explain2.IsVisible = true;
            }
        }

        private void InstallerP2NetworkSelected(object sender, SelectedItemChangedEventArgs e)
        {
            InstallP2NextButton.IsEnabled = InstallerP2NetworksList.SelectedItem != null;
            var net = InstallerP2NetworksList.SelectedItem as ControllerNetVM;
            // The page counts as changed only when the picked SSID differs from the current home
            // network, so _homeNetwork must be non-null here.
            _unsavedData = net != null && net.SSID != _homeNetwork.SSID;
        }

        private void OnInstallerP2Continue(object sender, EventArgs e)
        {
            InstallerP2.IsVisible = false;
            InstallerP3.IsVisible = true;
            var net = InstallerP2NetworksList.SelectedItem as ControllerNetVM;
            // Filling the fields below raises their change events. The flag is saved here and
            // restored afterwards so that loading values does not by itself mark the page as
            // changed.
            bool unsavedData = _unsavedData;
            InstallP3HomeNetSsid.Text = net?.SSID;
            // Subnet3, Subnet2 and Subnet1 are the first, second and third octets. For example, a
            // default infrastructure entry shows 192, 168 and 0.
            InstallP3HomeNetSubnet3.Text = net?.Subnet3.ToString() ?? string.Empty;
            InstallP3HomeNetSubnet2.Text = net?.Subnet2.ToString() ?? string.Empty;
            InstallP3HomeNetSubnet1.Text = net?.Subnet1.ToString() ?? string.Empty;
            InstallP3HomeNetPassword.Text = net?.Password;
            InstallP3IPFirst.Text = net?.StartIP.ToString() ?? string.Empty;
            InstallP3IPLast.Text = net?.EndIP.ToString() ?? string.Empty;
            _unsavedData = unsavedData;
            // Leaving page 2 requires only a selection and the three subnet fields; the password
            // and the IP range are not checked until an edit is made.
            InstallP3NextButton.IsEnabled = (InstallerP2NetworksList.SelectedItem != null && !string.IsNullOrEmpty(InstallP3HomeNetSubnet3.Text) &&
                !string.IsNullOrEmpty(InstallP3HomeNetSubnet2.Text) && !string.IsNullOrEmpty(InstallP3HomeNetSubnet1.Text));
            // Runs after the fields are filled, so this label replaces any label set by change
            // events during filling.
            InstallP3NextButton.Text = _unsavedData ? "Save" : "Next";
        }

        /// <summary>
        /// Any edit marks the page as changed. Next then needs a selected network and all six
        /// fields to be non-empty, including the password and the first and last IP. Because the
        /// flag has just been set, the label is always "Save and Continue" here.
        /// </summary>
        private void OnInstallP3Changed(object sender, EventArgs e)
        {
            _unsavedData = true;
            InstallP3NextButton.IsEnabled = (InstallerP2NetworksList.SelectedItem != null && !string.IsNullOrEmpty(InstallP3HomeNetSubnet3.Text) &&
                !string.IsNullOrEmpty(InstallP3HomeNetSubnet2.Text) && !string.IsNullOrEmpty(InstallP3HomeNetSubnet1.Text) &&
                !string.IsNullOrEmpty(InstallP3IPFirst.Text) && !string.IsNullOrEmpty(InstallP3HomeNetPassword.Text) && !string.IsNullOrEmpty(InstallP3IPLast.Text));
            InstallP3NextButton.Text = _unsavedData ? "Save and Continue" : "Next";
        }
    }
}
