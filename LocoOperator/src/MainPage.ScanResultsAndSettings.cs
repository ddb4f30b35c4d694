/*
 * Handles the end of a controller scan, the loco controller details page, the links out to buy
 * controllers or get support files, and the network settings page. When a scan ends, the new loco,
 * layout and sound capabilities are shown; OnScanDone stores them in the repository, reloads the
 * lists and reads scheduled sounds in the background. The settings handlers write edits straight
 * into the selected ControllerNetVM and set _unsavedData. _loading is raised while code fills
 * fields, so those handlers ignore the changes it makes. On first use with no stored networks,
 * UpdateSettingsView builds networks from a wired LAN scan and the visible WiFi SSIDs, then runs
 * again on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Timers;
using Contract;
using Contract.Enums;
using Contract.Interface;
using Contract.Model;
using Contract.ServiceModel;
using LocoOperator.Controls;
using LocoOperator.Properties;
using LocoOperator.Service;
using Xamarin.Forms;

namespace LocoOperator
{
	public partial class MainPage : ContentPage
	{
		/// <summary>
		/// Shows the scan results: it refreshes layout capabilities and the controller views, then
		/// swaps Cancel for Continue.
		/// </summary>
		private void ScanComplete()
		{
			LoadLayoutCapabilities();
			UpdateControllerView();

			UpdateLocoControllersPicker();
			ScanDone.IsEnabled = true;

			ScanCancel.IsVisible = false;
			ScanContinue.IsVisible = true;
			// Retry is offered only when the scan found no new loco controllers.
			ScanRetry.IsVisible = !_newCapabilities.Any();
			// The inner assignment shows the scroll list when there are results and returns that
			// value, so the "none" message gets the opposite.
			NewControllersNoneMsg.IsVisible = !(NewControllersScroll.IsVisible = _newCapabilities.Any());
			NewControllersList.ItemsSource = _newCapabilities;
		}

		/// <summary>
		/// Commits the scan results to the repository, then reloads the capability and controller
		/// lists that are built from it.
		/// </summary>
		public void OnScanDone(object sender, EventArgs e)
		{
			ScanRetry.IsVisible = false;
			ScanCancel.IsVisible = true;
			ScanContinue.IsVisible = false;

			_repository.UpdateLocoControllers(_newCapabilities);
			// Layout capabilities are grouped by MAC address, so a controller that reported
			// several entries (for example three channels) is stored as one controller. That
			// record takes its name, product, IP and SSIDs from the first entry in its group.
			_repository.UpdateLayoutControllers(_newLayoutCapabilities.GroupBy(c => c.MacAddress).Select(g => new LayoutControllerM { DisplayName = g.First().DisplayName, Product = g.First().Product, IPAddress = g.First().IPAddress, MacAddress = g.Key, SSid = g.First().SSid, APSSID = g.First().APSSID }));
			// Every capability is stored, not just one per controller.
			_repository.UpdateLayoutCapabilities(_newLayoutCapabilities.ToArray());
			LoadLayoutCapabilities();
			// Sound controllers are collapsed by MAC address in the same way as layout
			// controllers.
			_repository.UpdateSoundControllers(_newSoundCapabilities.GroupBy(c => c.MacAddress).Select(g => new SoundControllerM { DisplayName = g.First().DisplayName, Product = g.First().Product, IPAddress = g.First().IPAddress, MacAddress = g.Key, SSid = g.First().SSid, APSSID = g.First().APSSID }));
			_repository.UpdateSoundCapabilities(_newSoundCapabilities.ToArray());
			// The stored sound capabilities are re-read per network and matched to the scan by MAC
			// and channel. The repository entries then supply the ControllerId and CapabilityId
			// copied onto each scheduled sound, so this must come after UpdateSoundCapabilities.
			StoreManualScheduledSounds(_newSoundCapabilities.SelectMany(n => _repository.GetSoundCapabilities(n.APSSID).Where(sc => sc.MacAddress == n.MacAddress && sc.ControllerChannel == n.ControllerChannel)).ToList());
			LoadSoundCapabilities();
			LoadControllers();

			scanDone();
		}

		/// <summary>
		/// Reads each stored sound capability's scheduled sounds from its controller and stores
		/// them for the sound flyout, which reloads them when next opened. The reads block, so
		/// they run off the UI thread.
		/// </summary>
		private void StoreManualScheduledSounds(List<SoundCapabilityVM> soundCapabilities)
		{
			Task.Run(() =>
			{
				foreach (var soundCapability in soundCapabilities)
				{
					// Each capability gets its own list. The per-sound callback fills it, and the
					// completion callback stores it.
					var manualScheduledSounds = new List<DeviceScheduledSoundVM>();
					_locoService1.GetScheduledSounds(soundCapability.IPAddress, soundCapability.ControllerChannel, scheduledSound =>
					{
						// Each sound is tagged with the owning capability's ids, channel, MAC and
						// network names before it is stored.
						scheduledSound.ControllerId = soundCapability.ControllerId;
						scheduledSound.CapabilityId = soundCapability.CapabilityId;
						scheduledSound.ControllerChannel = soundCapability.ControllerChannel;
						scheduledSound.MacAddress = soundCapability.MacAddress;
						scheduledSound.SSid = soundCapability.SSid;
						scheduledSound.APSSID = soundCapability.APSSID;
						manualScheduledSounds.Add(scheduledSound);
					}, () => _repository.UpdateManualScheduledSounds(manualScheduledSounds));
				}
				_manualScheduledSounds = null;
			});
		}

		public void OnScanCancel(object sender, EventArgs e)
		{
			// The null-conditional call makes Cancel do nothing when no service exists.
			_locoService1?.CancelFindLocoControllers();
		}

		public void OnScanContinue(object sender, EventArgs e)
		{
			ScanProgressGrid.IsVisible = false;
			ScanCompleteGrid.IsVisible = true;
		}

		/// <summary>
		/// Starts a new scan with the same network, subnet and IP range as the last one, and puts
		/// the buttons and grids back in their in-progress state.
		/// </summary>
		public void OnScanRetry(object sender, EventArgs e)
		{
			ScanContinue.IsVisible = false;
			ScanCancel.IsVisible = true;
			ScanRetry.IsVisible = false;

			ScanTask(_operatingNetwork, _subnet, _startIp, _endIp);

			ScanProgressGrid.IsVisible = true;
			ScanCompleteGrid.IsVisible = false;
		}

		/// <summary>
		/// Leaves scan mode by hiding the popup and both scan grids. It then re-enables the tabs
		/// and page buttons and shows the controller list again.
		/// </summary>
		private void ScanCleared()
		{
			PopupMessage.IsVisible =
				ScanProgressGrid.IsVisible = ScanCompleteGrid.IsVisible = false;
			NetLocosFrame.IsVisible = NetworkLocoDetails.IsVisible = NetLocosTitle.IsVisible = ControllersList.IsVisible = true;
			EnableTabs(true);

			Refresh.IsEnabled = LocoScan.IsEnabled = ClearLocos.IsEnabled =
				GetSupportFilesButton.IsEnabled = BuyControllersButton.IsEnabled = true;

			ShowLocoSelectorAvailable(true);
		}

		#region Capabilities Page
		/// <summary>
		/// When a selection is cleared, SelectedItem is null, and PopulateLocoControllerDetails
		/// then empties the details panel.
		/// </summary>
		public void OnLocoControllerSelected(object sender, EventArgs e)
		{
			var listView = sender as ListView;
			var item = listView.SelectedItem;

			var selectedLocoController = item as CapabilityVM;

			PopulateLocoControllerDetails(selectedLocoController);
		}

		/// <summary>
		/// Stores the chosen sound capability on the controller selected in ControllersList.
		/// Nothing is saved when no controller is selected.
		/// </summary>
		private void OnLocoSoundCapabilityChanged(object sender, EventArgs e)
		{
			var picker = sender as Picker;
			var item = picker.SelectedItem;

			var newSelection = item as SoundCapabilityVM;
			var selectedLocoController = ControllersList.SelectedItem as CapabilityVM;
			if (selectedLocoController != null)
			{
				selectedLocoController.SoundCapabilityId = newSelection.CapabilityId;
				_repository.UpdateDrivable(selectedLocoController);
			}
		}

		/// <summary>
		/// Stores the chosen DCC configuration on the selected controller in the same way.
		/// </summary>
		private void OnLocoDccConfigChanged(object sender, EventArgs e)
		{
			var picker = sender as Picker;
			var item = picker.SelectedItem;

			var newSelection = item as DccConfigM;
			var selectedLocoController = ControllersList.SelectedItem as CapabilityVM;
			if (selectedLocoController != null)
			{
				selectedLocoController.DccConfigGuid = newSelection.DccConfigGuid;
				_repository.UpdateDrivable(selectedLocoController);
			}
		}

		private void OnLocoSoundPackChanged(object sender, EventArgs e)
		{
			var picker = sender as Picker;
			var item = picker.SelectedItem;

			// The None entry has no SbUuid, so choosing it stores null.
			var newSelection = item as SoundScheduleM;
			var selectedLocoController = ControllersList.SelectedItem as CapabilityVM;
			if (selectedLocoController != null)
			{
				selectedLocoController.SoundScheduleUId = newSelection.SbUuid;
				_repository.UpdateDrivableSoundSchedule(selectedLocoController);
			}
		}

		/// <summary>
		/// Fills the details panel for one controller, or clears it when given null.
		/// </summary>
		private void PopulateLocoControllerDetails(CapabilityVM selectedLocoController)
		{
			if (selectedLocoController != null)
			{
				var prod = selectedLocoController.Product;
				// A missing product is treated as empty, so the Contains checks below do not throw
				// and the controller counts as non-DCC.
				if (prod == null)
					prod = String.Empty;

				bool isDcc = prod.Contains("WDMI") || prod.Contains("WFD");

				// The details panel follows the list frame's visibility, so it stays hidden while
				// the frame is hidden.
				NetworkLocoDetails.IsVisible = NetLocosFrame.IsVisible;
				LocoProduct.Text = selectedLocoController.Product;
				LocoMACAddrs.Text = selectedLocoController.MacAddress;
				LocoIPAddrs.Text = selectedLocoController.IPAddress;
				LocoSSiD.Text = selectedLocoController.SSid;
				// The Remove button carries the controller, and OnRemoveFromNetClicked reads it
				// back.
				Remove.CommandParameter = selectedLocoController;
				Remove.IsEnabled = true;

				// Picks the controller's sound capability, or the first one if its id is not
				// found. Both steps give null while _soundCapabilities is null.
				LocoSoundCapability.SelectedItem = _soundCapabilities?.FirstOrDefault(
					sc => sc.CapabilityId == selectedLocoController.SoundCapabilityId)
				?? _soundCapabilities?.FirstOrDefault();

				// An unknown sound schedule selects None.
				var soundSchedules = (IList<SoundScheduleM>)LocoSoundPack.ItemsSource;
				// First requires the sound pack list to hold at least one entry.
				LocoSoundPack.SelectedItem = soundSchedules.FirstOrDefault(ss => ss.SbUuid == selectedLocoController.SoundScheduleUId) ?? soundSchedules.First();

				if (isDcc)
				{
					LocoDccConfig.IsVisible = true;
					// The DCC config picker is shown only for products whose name contains either
					// marker. It falls back to the first configuration when the stored id is not
					// found.
					LocoDccConfig.SelectedItem = _configFileManager.DccConfigs.FirstOrDefault(dc => dc.DccConfigGuid == selectedLocoController.DccConfigGuid)
						?? _configFileManager.DccConfigs.FirstOrDefault();
				}
				else
				{
					LocoDccConfig.IsVisible = false;
				}
			}
			else
			{
				NetworkLocoDetails.IsVisible = false;
				LocoMACAddrs.Text = String.Empty;
				LocoIPAddrs.Text = String.Empty;
				LocoSSiD.Text = String.Empty;
				Remove.IsEnabled = false;
				LocoSoundCapability.SelectedItem = _soundCapabilities?.FirstOrDefault();
			}
		}

		public void OnLocoNetSelected(object sender, EventArgs e)
		{
			var listView = sender as ListView;
			var item = listView.SelectedItem;

			var selectedLocoControllerNet = item as ControllerNetVM;

			PopulateLocoNetDetails(selectedLocoControllerNet);
		}

		private void PopulateLocoNetDetails(ControllerNetVM selectedLocoControllerNet)
		{
		}

		/// <summary>
		/// Pings up to retryCount times and stops at the first success. For example, with
		/// retryCount 3, a failed ping followed by a successful one returns true after two pings. A
		/// retryCount of zero or less returns false without pinging.
		/// </summary>
		private bool DetermineConnection(string iPAddress, int retryCount)
		{
			var pingSuccessful = false;
			for (var i = retryCount; i > 0 && !pingSuccessful; i--)
			{
				var pingComplete = false;
				_locoService1.PingLocoController(_operatingNetwork, iPAddress, 0, capability =>
				{
					var availability = capability == null
						? ControllerAvailability.Unavailable : ControllerAvailability.Available;
					pingComplete = true;
					pingSuccessful = availability == ControllerAvailability.Available;
				});
				// Blocks the calling thread and checks once a second until the ping callback sets
				// pingComplete.
				while (!pingComplete)
				{
					Task.Delay(1000).Wait();
				}
			}

			return pingSuccessful;
		}

		/// <summary>
		/// Asks for confirmation. On OK, it deletes the controller's drivable record and rebuilds
		/// _capabilities for the operating network.
		/// </summary>
		public void OnRemoveFromNetClicked(object sender, EventArgs e)
		{
			Task.Run(() =>
			{
				DisplayAlertOnMainThread(Properties.Resources.AT_LOCOS_REMOVE_TITLE, Properties.Resources.AT_LOCOS_REMOVE_TEXT,
					Properties.Resources.AT_GENERAL_OK, Properties.Resources.AT_GENERAL_CANCEL, () =>
					{
						var button = sender as LocoOperator.Controls.ImageButton;
						var controller = button.CommandParameter as CapabilityVM;
						_repository.DeleteLocoControllerById(controller.DrivableId);

						_capabilities = new CababilityListVM();
						foreach (var cap in _repository.GetLocoControllers(_operatingNetwork.SSID)
							.Select(lc => new OnlineCapabilityVM(lc)).Where(c => c.MacAddress != controller.MacAddress))
						{
							_capabilities.Add(cap);
						}
						Device.BeginInvokeOnMainThread(LoadControllers);
					}, null);
			});
		}
		#endregion 
		#region Order/ Buy Page
		/// <summary>
		/// Both handlers open a URL held in the resources.
		/// </summary>
		public void OnBuyOpenOnline(object sender, EventArgs e)
		{
			Device.OpenUri(new Uri(Properties.Resources.PT_BUYCONTROLLERS_URL));
		}
		public void OnFilesOpenOnline(object sender, EventArgs e)
		{
			Device.OpenUri(new Uri(Properties.Resources.PT_GETSUPPORTFILES_URL));
		}
		#endregion
		#region Settings Page
		/// <summary>
		/// Rebuilds every settings control from the repository. It ends by clearing _unsavedData,
		/// so the page starts out matching what is stored.
		/// </summary>
		private void UpdateSettingsView()
		{
			_networks = _repository.GetLocoControllerNets().ToList();
			// Seeding runs once: only when nothing is stored and _defaultScanDone is unset.
			if (_networks.Count == 0 && !_defaultScanDone)
			{
				SettingsPage1.IsVisible = false;
				SettingsPage2.IsVisible = true;
				var wiredLanService = DependencyService.Get<IWiredLanService>();
				if (wiredLanService != null)
				{
					DoWiredLanNetScan(wiredLanService);
				}

				var wifiService2 = DependencyService.Get<IWifiService2>();
				wifiService2?.GetNetworkSSIDs(networks =>
				{
					_controllerNets = networks.Select(cn =>
					{
						int subnetIndex = 0;
						if (cn.Ssid.StartsWith("ESP_"))
						{
							//ESP subnetwork index
							subnetIndex = 4;
						}
						else if (cn.Ssid.StartsWith("wftrx"))
						{
							//for sofware controller ... pull the subnet index from the end of the SSID
							//	e.g. wftrx_NetStatus_Controller_00
							var parts = cn.Ssid.Split('_');
							if (parts.Length == 4)
							{
								// A wftrx SSID with a non-numeric last part, or without exactly
								// four parts, keeps index 0.
								if (!Int32.TryParse(parts[3], out subnetIndex))
									subnetIndex = 0;
							}
						}

						return new ControllerNetVM
						{
							DisplayName = cn.Ssid,
							SSID = cn.Ssid,
							Subnet1 = (cn.Ssid.StartsWith("ESP") || cn.Ssid.StartsWith("wftrx") ? subnetIndex : 0),
							Subnet2 = 168,
							Subnet3 = 192,
							StartIP = (cn.Ssid.StartsWith("ESP") || cn.Ssid.StartsWith("wftrx") ? 1 : 2),
							EndIP = (cn.Ssid.StartsWith("ESP") || cn.Ssid.StartsWith("wftrx") ? 1 : 20),
							NetType = (cn.Ssid.StartsWith("ESP") || cn.Ssid.StartsWith("wftrx")
								? NetworkType.ControllerAP : NetworkType.InfrastructureAP)
						};
					}).ToArray();
					// After storing, the view is rebuilt on the main thread. That run finds stored
					// networks and skips seeding.
					_repository.InsertNewLocoControllerNets(_controllerNets);
					Device.BeginInvokeOnMainThread(() => UpdateSettingsView());
				});

				// This is set right away rather than in the callback, so a call before the SSID
				// list arrives does not seed again.
				_defaultScanDone = true;
				ShowInstallTab();
			}
			
			// The none entry is added only to the in-memory list, not to the repository.
			_networks.Insert(0, _noneOperatingNetwork);
			var settings = _repository.GetSettings();
			NetworkPicker.ItemsSource = _networks.Where(n => n.NetType != NetworkType.Unknown).ToList();
			_loading = true;
			// Picker indexes follow the order of the enum names. OnSelectedNetworkChanged relies
			// on this by using (int)NetType as the index.
			NetworkTypePicker.ItemsSource = System.Enum.GetNames(typeof(NetworkType));
			_loading = false;
			if (NetworkPicker.Items.Count > 0)
			{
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

			var sourceUnits = new[]
			{
				new MileKMOption { DisplayName = "MPH", Id = SpeedUnit.MPH },
				new MileKMOption { DisplayName = "KPH", Id = SpeedUnit.KPH }
			};
			MilesKmPicker.ItemsSource = sourceUnits;

			foreach (var setting in settings)
			{
				switch (setting.DisplayName)
				{
					case "HomeNetwork":
						_homeNetwork = _networks.FirstOrDefault(n => n.SSID == setting.Value);
						break;
					case "Tap Amount":
						TapAmount.Text = setting.Value;
						break;
					case "LengthUnits":
						// int.Parse throws if the stored value is not numeric. The matching unit
						// is found by its enum value.
						MilesKmPicker.SelectedItem = sourceUnits.FirstOrDefault(i => (int)i.Id == int.Parse(setting.Value));
						break;
					case "LocoTimeout":
						LocoTimeout.Text = setting.Value;
						break;

				}
			}

			HomeNetworkPicker.ItemsSource = _networks.Where(n => n.NetType == NetworkType.InfrastructureAP || n.NetType == NetworkType.InfrastructureAP).ToList();
			if (HomeNetworkPicker.Items.Count > 0)
			{
				if (_homeNetwork != null && HomeNetworkPicker.Items.Contains(_homeNetwork.DisplayName))
				{
					var index = HomeNetworkPicker.Items.IndexOf(_homeNetwork.DisplayName);
					HomeNetworkPicker.SelectedIndex = index;
				}
				else
				{
					HomeNetworkPicker.SelectedIndex = 0;
					// The picker has at least one entry and uses the same filter, so First finds a
					// network here.
					_homeNetwork = _networks.First(n => n.NetType == NetworkType.InfrastructureAP || n.NetType == NetworkType.InfrastructureAP);
				}
			}

			OperatingNetworkPicker.ItemsSource = _networks.Where(n => n.NetType == NetworkType.InfrastructureAP || n.NetType == NetworkType.InfrastructureAP || n.NetType == NetworkType.InfrastructureAP || n.NetType == NetworkType.ControllerAP)
				.ToList();
			if (OperatingNetworkPicker.Items.Count > 0)
			{
				if (_operatingNetwork != null && OperatingNetworkPicker.Items.Contains(_operatingNetwork.DisplayName))
				{
					var index = OperatingNetworkPicker.Items.IndexOf(_operatingNetwork.DisplayName);
					// The index is set only when it differs, so OnOperatingNetworkChanged is not
					// raised for no change.
					if (OperatingNetworkPicker.SelectedIndex != index)
					{
						OperatingNetworkPicker.SelectedIndex = index;
					}
				}
				else
				{
					if (OperatingNetworkPicker.SelectedIndex != 0)
					{
						OperatingNetworkPicker.SelectedIndex = 0;
					}
					// This fallback is null when the list holds only controller access points.
					_operatingNetwork = _networks.FirstOrDefault(n => n.NetType == NetworkType.InfrastructureAP || n.NetType == NetworkType.InfrastructureAP || n.NetType == NetworkType.InfrastructureAP);
				}
			}

			// Network settings are locked while either loco slot has a drivable.
			if (_currentDrivable1 != null || _currentDrivable2 != null)
			{
				OperatingNetworkPicker.IsEnabled =
					HomeNetworkPicker.IsEnabled =
						NetworkTypePicker.IsEnabled =
							SA3.IsEnabled =
								SA2.IsEnabled =
									SA1.IsEnabled =
										StartIP.IsEnabled =
											EndIP.IsEnabled = WifiSSID.IsEnabled =
												WifiPassword.IsEnabled =
													NetScan.IsEnabled =
														ForgetNetwork.IsEnabled = false;
			}
			else
			{
				OperatingNetworkPicker.IsEnabled =
					HomeNetworkPicker.IsEnabled =
						NetworkTypePicker.IsEnabled =
							SA3.IsEnabled =
								SA2.IsEnabled =
									SA1.IsEnabled =
										StartIP.IsEnabled =
											EndIP.IsEnabled = WifiSSID.IsEnabled =
												WifiPassword.IsEnabled =
													NetScan.IsEnabled =
														ForgetNetwork.IsEnabled = true;
			}

			SettingsError.Text = String.Empty;
			_unsavedData = false;
		}

		private void OnSettingsPage1(object sender, EventArgs e)
		{
			SettingsPage1.IsVisible = true;
			SettingsPage2.IsVisible = false;
		}

		private void OnSettingsPage2(object sender, EventArgs e)
		{
			SettingsPage1.IsVisible = false;
			SettingsPage2.IsVisible = true;
		}

		private void OnSelectedNetworkChanged(object sender, EventArgs e)
		{
			if (NetworkPicker.SelectedItem != null)
			{
				_selectedNetwork = NetworkPicker.SelectedItem as ControllerNetVM;
				// _loading keeps the entry and picker handlers from marking the page unsaved or
				// writing the values back.
				_loading = true;
				WifiSSID.Text = _selectedNetwork.SSID;
				NetworkTypePicker.SelectedIndex = (int)_selectedNetwork.NetType;
				SA3.Text = _selectedNetwork.Subnet3.ToString();
				SA2.Text = _selectedNetwork.Subnet2.ToString();
				SA1.Text = _selectedNetwork.Subnet1.ToString();
				StartIP.Text = _selectedNetwork.StartIP.ToString();
				EndIP.Text = _selectedNetwork.EndIP.ToString();
				WifiPassword.Text = _selectedNetwork.Password;
				_loading = false;
			}
		}

		private void OnOperatingNetworkChanged(object sender, EventArgs e)
		{
			if (OperatingNetworkPicker.SelectedItem != null)
			{
				var controllerNetVm = OperatingNetworkPicker.SelectedItem as ControllerNetVM;

				// Only a real SSID change resets both loco pickers to their first entry and
				// reloads the controllers. The controller buttons are refreshed either way.
				if ((_operatingNetwork == null) || (_operatingNetwork.SSID != controllerNetVm.SSID))
				{
					_operatingNetwork = controllerNetVm;

					_unsavedData = true;
					LocoPicker1.SelectedIndex = 0;
					LocoPicker2.SelectedIndex = 0;
					LoadControllers();
				}
			}

			SetControllerButtons();
		}

		private void OnHomeNetworkChanged(object sender, EventArgs e)
		{
			if (HomeNetworkPicker.SelectedItem != null)
			{
				_homeNetwork = HomeNetworkPicker.SelectedItem as ControllerNetVM;
				_unsavedData = true;
			}
		}

		private void OnTapAmountChanged(object sender, EventArgs e)
		{
			_unsavedData = true;
		}

		private void OnSpeedUnitsChanged(object sender, EventArgs e)
		{
			_unsavedData = true;
		}

		private void OnSelectedNetworkTypeChanged(object sender, EventArgs e)
		{
			if (!_loading)
			{
				_unsavedData = true;
				// The picker index is cast straight to NetworkType, which depends on the enum
				// order noted above.
				_selectedNetwork.NetType = (NetworkType) NetworkTypePicker.SelectedIndex;
			}
		}

		/// <summary>
		/// Edits go straight into the ControllerNetVM in the picker list. Text that is not a number
		/// is ignored, but the page is still marked unsaved.
		/// </summary>
		private void OnStartIPChanged(object sender, EventArgs e)
		{
			if (!_loading)
			{
				_unsavedData = true;
				var entry = sender as Entry;
				var networkVm = NetworkPicker.SelectedItem as ControllerNetVM;
				int i;
				if (Int32.TryParse(entry.Text, out i))
				{
					networkVm.StartIP = i;
				}
			}
		}

		private void OnEndIPChanged(object sender, EventArgs e)
		{
			if (!_loading)
			{
				_unsavedData = true;
				var entry = sender as Entry;
				var networkVm = NetworkPicker.SelectedItem as ControllerNetVM;
				int i;
				if (Int32.TryParse(entry.Text, out i))
				{
					networkVm.EndIP = i;
				}
			}
		}

		private void OnSA1Changed(object sender, EventArgs e)
		{
			if (!_loading)
			{
				_unsavedData = true;
				var entry = sender as Entry;
				var networkVm = NetworkPicker.SelectedItem as ControllerNetVM;
				int i;
				if (Int32.TryParse(entry.Text, out i))
				{
					networkVm.Subnet1 = i;
				}
			}
		}

		private void OnSA2Changed(object sender, EventArgs e)
		{
			if (!_loading)
			{
				_unsavedData = true;
				var entry = sender as Entry;
				var networkVm = NetworkPicker.SelectedItem as ControllerNetVM;
				int i;
				if (Int32.TryParse(entry.Text, out i))
				{
					networkVm.Subnet2 = i;
				}
			}
		}

		private void OnSA3Changed(object sender, EventArgs e)
		{
			if (!_loading)
			{
				_unsavedData = true;
				var entry = sender as Entry;
				var networkVm = NetworkPicker.SelectedItem as ControllerNetVM;
				int i;
				if (Int32.TryParse(entry.Text, out i))
				{
					networkVm.Subnet3 = i;
				}
			}
		}

		private void OnPasswordChanged(object sender, EventArgs e)
		{
			if (!_loading)
			{
				var entry = sender as Entry;
				var networkVm = NetworkPicker.SelectedItem as ControllerNetVM;
				// The password is stored trimmed, and _privacyFlag is set as well as _unsavedData.
				networkVm.Password = entry.Text.Trim();
				_unsavedData = true;
				_privacyFlag = true;
			}
		}
	}
	#endregion
}
