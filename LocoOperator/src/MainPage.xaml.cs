/*
 * Code-behind for a Xamarin.Forms page that drives up to two locos at once, with layout and sound
 * controls. The constructor creates one LocoService per driver slot, plus the layout, sound and
 * DCC config services and the repository. It then reads saved settings into fields and into the
 * loco services. Those settings decide the speedometer units, whether the settings tab opens, and
 * whether the controller buttons row is shown. UpdateLocoControllersPicker builds one shared list
 * of drivables, and each slot's picker shows that list minus what the other slot holds.
 * Initialize1 and Initialize2 push a chosen drivable's state into the buttons and the service and
 * start its heartbeat, and long-presses show help text looked up by name in the string resources.
 */
using Contract;
using Contract.Enums;
using Contract.Model;
using DataAccess;
using DccConfigService;
using LocoOperator.Controls;
using LocoOperator.Models;
using LocoOperator.Service;
using SoundPackService;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Timer = System.Timers.Timer;

namespace LocoOperator
{
    public partial class MainPage : ContentPage
    {
        private bool _moreLayoutCapabilities = true;
        /// <summary>
        /// LoadOperatingSettings uses this network when the saved OperatingNetwork value is None
        /// and no stored network has that SSID. Its type None keeps SetControllerButtons from
        /// showing the controller buttons row.
        /// </summary>
        private ControllerNetVM _noneOperatingNetwork = new ControllerNetVM { NetType = NetworkType.None, DisplayName = "None", Id = -1, SSID = "None", Subnet3 = 192, Subnet2 = 168, Subnet1 = 4, StartIP = 1, EndIP = 1 };
        private Dictionary<Guid, SpecialButtonState> _specialButtonsStates = new Dictionary<Guid, SpecialButtonState>();
        private Dictionary<Guid, SpecialButtonState> _specialButtonsStates2 = new Dictionary<Guid, SpecialButtonState>();
        private Dictionary<Guid, SpecialButtonState> _soundButtonsStates = new Dictionary<Guid, SpecialButtonState>();
        private int _dccAddrs = 1;
        private int _dccAcAddrs = 1;
        private const string Loco1SoundChan = "Loco1";
        private const string Loco2SoundChan = "Loco2";
        /// <summary>
        /// Dial maximum used whenever the units setting is anything other than KPH.
        /// </summary>
        private const int SpeedometerMaxMph = 100;
        private const double MilesToKilometers = 1.609344;
        private LocoService _locoService1, _locoService2, _dccLocoService;
        private LayoutService _layoutService;
        private LocalSoundService _localSoundService;
        private RemoteSoundService _remoteSoundService1, _remoteSoundService2, _remoteSoundService3;
        private ConfigFileManager _configFileManager;
        private Repository _repository;
        private PageModel _pageModel;
        private ControllerNetVM _selectedNetwork, _operatingNetwork, _homeNetwork;
        /// <summary>
        /// Both come from saved settings and are copied into both loco services when they parse as
        /// integers.
        /// </summary>
        private int _tapDelta, _locoTimeout;
        private SpeedUnit _lengthUnitsSetting;
        /// <summary>
        /// Last width that triggered a layout rebuild. It is 0 until the first size allocation, and
        /// OnSizeAllocated treats 0 as needing the portrait layout.
        /// </summary>
        private double _widthScreen;
        /// <summary>
        /// Row and column positions for the auxiliary buttons and label, chosen per orientation by
        /// OnSizeAllocated.
        /// </summary>
        private int _auxButtonRow, _auxButtonStartColumn, _auxLabelColumn;
        /// <summary>
        /// Entry 0 is always a header item with DrivableId -1 whose text carries the count of
        /// selectable items; both loco pickers filter this one list.
        /// </summary>
        private List<DrivableVM> _allDrivables;
        /// <summary>
        /// Set while the matching picker is being refilled, so a nested call made during the refill
        /// returns without doing anything.
        /// </summary>
        private bool reentryPrevent1, reentryPrevent2;
        /// <summary>
        /// What each driver slot currently holds; each slot's picker hides the drivable held by the
        /// other slot.
        /// </summary>
        private DrivableVM _currentDrivable1, _currentDrivable2;
        private bool _unsavedData, _tuningsNotSavedToFlash, _tuningsNotSavedNoWarn;
        private string _drivable1SoundScheduleId, _drivable2SoundScheduleId;
        private int _maxKAV;
        /// <summary>
        /// When _controlModeAuto is true, the tap amount setting goes only to the services and not
        /// to the Speed1 and Speed2 controls.
        /// </summary>
        private bool _dualMode, _telemetryOn, _controlModeAuto;
        private ScanDoneDelegate scanDone;
        private bool tap1InProgress, tap2InProgress;
        private bool _layoutVisible;
        private SoundCapabilityListVM _soundCapabilities;
        private LayoutCapabilityListVM _layoutCapabilities;
        private Button MoreLessButton;
        private List<LayoutCapabilityCategoryM> _layoutCapabilityCategories;
        private int _selectedCapabilityCategoryId;
        private ControllableLayoutCapabilityVM _editCapability;
        private bool _editingLayout, _soundVisible;
        private ManualScheduledSoundListVM _manualScheduledSounds;
        private DccMode _dCCMode;
        private AddrsData _dccAdrData;
        private int _dccData;
        private TuningsVM _tuningsVM;
        private SpeedCalibVM _speedCalibVM;
        private int? _currentEditConsistId, _currentEditConsistDrivableId, _selectedConsistAvailableLocoId;
        private CababilityListVM _capabilities = new CababilityListVM();
        private IEnumerable<ControllerNetVM> _controllerNets;
        private int capabilityCount;
        private string _subnet;
        private int _startIp, _endIp;
        private List<ControllerNetVM> _networks;
        private bool _loading, _defaultScanDone, _privacyFlag;
        private LocoOperatingParameters _locoOperatingParameters;
        private HeartbeatVM _heartbeat1VM, _heartbeat2VM;
        private int _heartbeatFailStopCount1, _heartbeatFailStopCount2;
        private List<OnlineCapabilityVM> _newCapabilities;
        private List<OnlineLayoutCapabilityVM> _newLayoutCapabilities;
        private List<OnlineSoundCapabilityVM> _newSoundCapabilities;

        public MainPage()
        {

            InitializeComponent();

            // Only slot 1's service receives the local IP; slot 2's loco service and the layout
            // service are created with null.
            var localIP = DependencyService.Get<IInfoService>().GetIPAddress();

            _locoService1 = new LocoService(localIP, HeartBeatDelegate1);
            _locoService2 = new LocoService(null, HeartBeatDelegate2);
            _layoutService = new LayoutService(null, LayoutHeartBeatDelegate);
            _localSoundService = new LocalSoundService();
            _remoteSoundService1 = new RemoteSoundService();
            _remoteSoundService2 = new RemoteSoundService();
            _remoteSoundService3 = new RemoteSoundService();
            _configFileManager = new ConfigFileManager();

            // Both report entries drop focus as soon as they get it, so they work as read-only
            // text displays.
            ScanProgressReport.Focused += (sender, e) => { ScanProgressReport.Unfocus(); };
            ProgressReport.Focused += (sender, e) => { ProgressReport.Unfocus(); };

            _repository = new DataAccess.Repository();
            _pageModel = new PageModel();
            // Standard capability data is refreshed before binding, so anything bound to the page
            // model sees the current schema.
            UpdateConfigurationData(_repository);
            BindingContext = _pageModel;

            // Order matters here. The services must exist before LoadOperatingSettings writes
            // DemandIncrement and LocoTimeout into them. Settings must be loaded before
            // ConfigureSpeedoSettings reads the units and before _operatingNetwork is tested
            // below.
            LoadOperatingSettings();
            ConfigureSpeedoSettings();

            ConfigureSingleDualModeDisplay();
            _localSoundService.LoadAllPacks();   //  Load local Sounds
            // The Locos tab's pack picker lists None, then the loaded packs' schedules.
            LocoSoundPack.ItemsSource = new[] { new SoundScheduleM { Name = Properties.Resources.MT_SELECT_NONE } }.Concat(_localSoundService.SoundSchedules).ToList();
            _configFileManager.LoadAllConfigs();   //  Load local config files used for std DCC function decoding.
            // Slot 1 is initialized only when the platform reported a local IP; otherwise Release1
            // is called instead.
            if (localIP != null)
            {
                Initialize1(_currentDrivable1);
            }
            else
            {
                Release1();
            }

            // If no operating network came out of the saved settings, the user is sent to the
            // settings tab and nothing is loaded from controllers.
            if (_operatingNetwork == null)
            {
                ShowSettingsTab();
            }
            else
            {
                LoadLayoutCapabilities();
                LoadSoundCapabilities();
                LoadControllers();
            }


            // Runs last so it sees the operating and home networks chosen by
            // LoadOperatingSettings.
            SetControllerButtons();

        }

        /// <summary>
        /// The controller buttons row is 120 high only when the operating network is an
        /// InfrastructureAP, with the home SSID and password filled in when a home network is
        /// known. For any other type, or no network, the row collapses to height 0.
        /// </summary>
        private void SetControllerButtons()
        {
            if (_operatingNetwork != null && _operatingNetwork.NetType == NetworkType.InfrastructureAP)
            {
                ControllerButtonsRow.Height = new GridLength(120);
                if (_homeNetwork != null)
                {
                    HomeSSID.Text = _homeNetwork.SSID;
                    HomePassword.Text = _homeNetwork.Password;
                }
            }
            else
            {
                ControllerButtonsRow.Height = new GridLength(0);
            }
        }

        /// <summary>
        /// Reseeds the standard capability categories, types, attributes and attribute states only
        /// when a stored version exists and differs from CurrentDBVersion, and records the new
        /// version first. A null stored version skips the update entirely.
        /// </summary>
        public void UpdateConfigurationData(Repository repository)
        {
            var installversion = repository.GetInstallationVersion();
            if (installversion != null && installversion != DeviceTypesVM.CurrentDBVersion)
            {
                repository.UpdateInstallationVersion(DeviceTypesVM.CurrentDBVersion);
                repository.CreateCapabilityCategories(DeviceTypesVM.StandardCapabilityCategories);
                repository.CreateCapabilityTypes(DeviceTypesVM.StandardCapabilitiesTypes);
                repository.CreateCapabilityTypeAttributes(DeviceTypesVM.StandardCapabilityTypeAttributes);
                repository.CreateCapabilityTypeAttributeStates(DeviceTypesVM.StandardCapabilityTypeAttributeStates);
            }
        }

        /// <summary>
        /// Settings are matched by DisplayName. If their count differs from the defaults, the
        /// defaults are written and then re-read, so the lookups below see a full set. A missing
        /// setting, or a value that is not an integer, leaves the current field and service value
        /// unchanged.
        /// </summary>
        void LoadOperatingSettings()
        {
            IEnumerable<SettingVM> settingList = _repository.GetSettings();
            if (settingList.Count() != _defaultSettings.Count())
            {
                _repository.UpdateSettings(_defaultSettings);
                settingList = _repository.GetSettings();
            }

            var selectedNetworkSSID = settingList.FirstOrDefault(s => s.DisplayName == "SelectedNetwork");
            if (selectedNetworkSSID != null)
                _selectedNetwork = _repository.GetLocoControllerNets().FirstOrDefault(ln => ln.SSID == selectedNetworkSSID.Value);

            var operatingNetworkSSID = settingList.FirstOrDefault(s => s.DisplayName == "OperatingNetwork");
            if (operatingNetworkSSID != null)
            {
                _operatingNetwork = _repository.GetLocoControllerNets().FirstOrDefault(ln => ln.SSID == operatingNetworkSSID.Value);
                // A saved value of None with no stored network of that SSID maps to the built-in
                // None network. Any other unmatched SSID leaves _operatingNetwork null, which
                // sends the constructor to the settings tab.
                if (_operatingNetwork == null && operatingNetworkSSID.Value == "None")
                {
                    _operatingNetwork = _noneOperatingNetwork;
                }
            }

            var homeNetworkSSID = settingList.FirstOrDefault(s => s.DisplayName == "HomeNetwork");
            if (homeNetworkSSID != null)
                _homeNetwork = _repository.GetLocoControllerNets().FirstOrDefault(ln => ln.SSID == homeNetworkSSID.Value);

            var tapAmount = settingList.FirstOrDefault(s => s.DisplayName == "Tap Amount");
            if (tapAmount != null)
            {
                int parseOut;
                if (int.TryParse(tapAmount.Value, out parseOut))
                {
                    // One parsed value becomes the tap step for both loco services and for this
                    // page. For example, a saved "5" makes each tap change demand by 5.
                    _locoService1.DemandIncrement = _locoService2.DemandIncrement = _tapDelta = parseOut;
                    if (!_controlModeAuto)
                    {
                        Speed1.TapDelta = Speed2.TapDelta = parseOut;
                    }
                }
            }

            var lengthUnits = settingList.FirstOrDefault(s => s.DisplayName == "LengthUnits");
            if (lengthUnits != null)
            {
                int parseOut;
                if (int.TryParse(lengthUnits.Value, out parseOut))
                {
                    // The integer is cast straight to SpeedUnit, and ConfigureSpeedoSettings later
                    // reads it to pick the dial units and maximum.
                    _lengthUnitsSetting = (SpeedUnit)Int32.Parse(lengthUnits.Value);
                }
            }

            var locoTimeout = settingList.FirstOrDefault(s => s.DisplayName == "LocoTimeout");
            if (locoTimeout != null)
            {
                int parseOut;
                if (int.TryParse(locoTimeout.Value, out parseOut))
                {
                    // The same timeout value is given to both loco services.
                    _locoService1.LocoTimeout = _locoService2.LocoTimeout = _locoTimeout = parseOut;
                }
            }

            LoadLayoutCapabilities();
        }

        /// <summary>
        /// Widths above 600 use the WIDE font size set, anything else the NARROW set. Each resource
        /// string must hold an integer, or Int32.Parse throws.
        /// </summary>
        private void SetFontSize(int width)
        {
            if (width > 600)
            {
                _pageModel.SmallFontSize = Int32.Parse(Properties.Resources.PT_FONTSIZE_WIDE_SMALL);
                _pageModel.MediumFontSize = Int32.Parse(Properties.Resources.PT_FONTSIZE_WIDE_MEDIUM);
                _pageModel.LargeFontSize = Int32.Parse(Properties.Resources.PT_FONTSIZE_WIDE_LARGE);
                _pageModel.HugeFontSize = Int32.Parse(Properties.Resources.PT_FONTSIZE_WIDE_HUGE);
                _pageModel.JumboFontSize = Int32.Parse(Properties.Resources.PT_FONTSIZE_WIDE_JUMBO);
            }
            else
            {
                _pageModel.SmallFontSize = Int32.Parse(Properties.Resources.PT_FONTSIZE_NARROW_SMALL);
                _pageModel.MediumFontSize = Int32.Parse(Properties.Resources.PT_FONTSIZE_NARROW_MEDIUM);
                _pageModel.LargeFontSize = Int32.Parse(Properties.Resources.PT_FONTSIZE_NARROW_LARGE);
                _pageModel.HugeFontSize = Int32.Parse(Properties.Resources.PT_FONTSIZE_NARROW_HUGE);
                _pageModel.JumboFontSize = Int32.Parse(Properties.Resources.PT_FONTSIZE_NARROW_JUMBO);
            }
        }


        /// <summary>
        /// Fonts are recomputed on every allocation, but the grids are rebuilt only when the width
        /// crosses 500. For example, a first call at 400 gives the portrait layout with 3×2
        /// capability buttons; a later 800 switches to the landscape layout with 6×1; a further 820
        /// changes nothing, because _widthScreen is already 800.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            //  Configure the font size.
            SetFontSize((int)width);

            if (width > 500)
            {
                // landscape scrren
                if (_widthScreen <= 500)
                {
                    // _widthScreen is updated only on a crossing, so a later width of 500 or below
                    // is detected against the last landscape width.
                    _widthScreen = width;
                    _auxButtonRow = 0;
                    _auxButtonStartColumn = 5;
                    _auxLabelColumn = 3;

                    FlyoutColumn.SetValue(ColumnDefinition.WidthProperty, new GridLength(80));
                    FlyoutColumn2.SetValue(ColumnDefinition.WidthProperty, new GridLength(80));
                    RightFlyoutColumn.SetValue(ColumnDefinition.WidthProperty, new GridLength(80));
                    RightFlyoutColumn2.SetValue(ColumnDefinition.WidthProperty, new GridLength(80));

                    CapabilityButtonsRow.SetValue(RowDefinition.HeightProperty, new GridLength(40));
                    // Landscape uses six equal columns in a single row, with a 40-high button row
                    // and 80-wide flyouts.
                    CapabilityButtonsGrid.ColumnDefinitions.Clear();
                    CapabilityButtonsGrid.RowDefinitions.Clear();
                    CapabilityButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                    CapabilityButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                    CapabilityButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                    CapabilityButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                    CapabilityButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                    CapabilityButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                    CapabilityButtonsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                    ConfigureCapabilityButtons();
                }
            }
            else if (_widthScreen > 500 || _widthScreen == 0)
            {
                // portait
                _widthScreen = width;
                // Portrait uses three equal columns over two rows, with an 80-high button row and
                // 40-wide flyouts; ConfigureCapabilityButtons then places buttons into this grid.
                CapabilityButtonsGrid.ColumnDefinitions.Clear();
                CapabilityButtonsGrid.RowDefinitions.Clear();
                _auxButtonRow = 1;
                _auxButtonStartColumn = 2;
                _auxLabelColumn = 0;

                CapabilityButtonsRow.SetValue(RowDefinition.HeightProperty, new GridLength(80));
                FlyoutColumn.SetValue(ColumnDefinition.WidthProperty, new GridLength(40));
                FlyoutColumn2.SetValue(ColumnDefinition.WidthProperty, new GridLength(40));
                RightFlyoutColumn.SetValue(ColumnDefinition.WidthProperty, new GridLength(40));
                RightFlyoutColumn2.SetValue(ColumnDefinition.WidthProperty, new GridLength(40));

                CapabilityButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                CapabilityButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                CapabilityButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                CapabilityButtonsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                CapabilityButtonsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                ConfigureCapabilityButtons();
            }

            // Called after the grids change so the base layout pass works with the new row and
            // column sizes.
            base.OnSizeAllocated(width, height);
        }

        void ConfigureSpeedoSettings()
        {
            // The unit label is the enum name of the saved setting.
            Speedometer1.UnitsText = Speedometer2.UnitsText = _lengthUnitsSetting.ToString();

            if (_lengthUnitsSetting == SpeedUnit.KPH)
            {
                // 161 is about 100 × 1.609344 = 160.93, so the KPH dial covers the same range as
                // the 100 mph dial.
                Speedometer1.Maximum = Speedometer2.Maximum = 161;
            }
            else   //  We must be in Mph.
            {
                Speedometer1.Maximum = Speedometer2.Maximum = SpeedometerMaxMph;
            }
        }

        public void OnSleep()
        {
        }

        /// <summary>
        /// Builds _allDrivables from the consists in the repository and the capabilities whose
        /// Availability is Available, then refills both pickers. For example, with capabilities A,
        /// B and C available and one consist holding B and C coupled, the list gets A plus that
        /// consist, and the header reads with a count of 2.
        /// </summary>
        void UpdateLocoControllersPicker()
        {

            var consists = _repository.GetConsists();

            //  find all coupled locos
            var coupledLocos = consists.SelectMany(cs => cs.Locos.Where(lc => lc.Coupled).Select(lc => lc.DrivableId));

            IEnumerable<OnlineCapabilityVM> availableItems;
            IEnumerable<ConsistVM> availableConsists;
            if (_capabilities != null)
            {
                //  The available locos are really the available capabilities.
                var allAvailableLocos = _capabilities.Where(cb => cb.Availability == ControllerAvailability.Available);
                availableItems = allAvailableLocos.Where(cb => !coupledLocos.Contains(cb.DrivableId));
                var available = _capabilities.Where(cb => cb.Availability == ControllerAvailability.Available && !coupledLocos.Contains(cb.DrivableId));
                var availableDrivableIds = allAvailableLocos.Select(lc => lc.DrivableId);
                // A consist is offered only if it has at least one loco and every loco in it is
                // Available; coupled locos themselves are left out of the single-loco list.
                availableConsists = consists.Where(cs => cs.Locos.Any() && cs.Locos.All(lc => availableDrivableIds.Contains(lc.DrivableId)));
            }
            else
            {
                // With no capability list, nothing is selectable and the header shows a count of
                // 0.
                availableItems = new OnlineCapabilityVM[0];
                availableConsists = new ConsistVM[0];
            }

            var itemCount = availableItems.Count() + availableConsists.Count();
            var selectTitle= Properties.Resources.MT_DRIVING_LOCOSNOTSELECTED_TEXT1 + itemCount + Properties.Resources.MT_DRIVING_LOCOSNOTSELECTED_TEXT2;

            // The header item is placed first, so a picker with no current drivable falls back to
            // it.
            _allDrivables = new List<DrivableVM>(new DrivableVM[]{  new DrivableVM { DisplayName = selectTitle , DrivableId = -1 } }
                                                     .Union(availableItems.ToArray()).Union(availableConsists.ToArray()));
            PopulateLocoPicker1();
            PopulateLocoPicker2();
            // Hides the popup once the pickers hold the new list.
            PopupMessage.IsVisible = false;
        }


        /// <summary>
        /// Refills slot 1's picker from _allDrivables, leaving out what slot 2 holds. For example,
        /// on a network of type None with slot 2 driving a capability, another capability with the
        /// same APSSID stays listed, while one with a different APSSID is listed only if it has no
        /// IP addresses. InfrastructureAP and WiredLAN networks apply no APSSID check, so only slot
        /// 2's own entry is hidden.
        /// </summary>
        void PopulateLocoPicker1()
        {
            if (!reentryPrevent1)
            {
                reentryPrevent1 = true;
                //  Do not include the two selected capabilities
 
                var available = new List<DrivableVM>(_allDrivables.Where(d =>
                {
                    if (_currentDrivable2 != null)
                    {
                        // While driver 2 holds a drivable, its own entry is hidden, and on
                        // networks other than InfrastructureAP or WiredLAN so is every entry
                        // without a matching APSSID, except those with no IP addresses.
                        if (d.DrivableId == _currentDrivable2.DrivableId
                            || (_operatingNetwork.NetType != NetworkType.InfrastructureAP
                                && _operatingNetwork.NetType != NetworkType.WiredLAN
                                && (!(_currentDrivable2 is CapabilityVM)
                                    || !(d is CapabilityVM)
                                    || (_currentDrivable2 as CapabilityVM).APSSID != (d as CapabilityVM).APSSID)))
                            return d.IPAddresses.Count() == 0;
                    }
                    return true;
                }));

                // The handler is detached while the items and selection are set, so these changes
                // do not run OnDriveLoco1Changed.
                LocoPicker1.SelectedIndexChanged -= OnDriveLoco1Changed;
                LocoPicker1.ItemsSource = available;

                if (_currentDrivable1 != null)
                {
                    // If slot 1's drivable is no longer in the filtered list, the selection
                    // becomes null.
                    var selection = available.FirstOrDefault(i => i.DrivableId == _currentDrivable1.DrivableId);
                    LocoPicker1.SelectedItem = selection;
                }
                else
                {
                    // With nothing held in slot 1, the first entry is selected, which is the
                    // header item unless the filter removed it.
                    LocoPicker1.SelectedItem = available.FirstOrDefault();
                }
                LocoPicker1.SelectedIndexChanged += OnDriveLoco1Changed;

                reentryPrevent1 = false;
            }
        }

        /// <summary>
        /// Does for slot 2 what PopulateLocoPicker1 does for slot 1, with the two slots swapped in
        /// the filter.
        /// </summary>
        void PopulateLocoPicker2()
        {
            if (!reentryPrevent2)
            {
                reentryPrevent2 = true;
                //  Do not include the two selected locos

                var available = new List<DrivableVM>(_allDrivables.Where(d =>
                {
                    if (_currentDrivable1 != null)
                    {
                        if (d.DrivableId == _currentDrivable1.DrivableId
                            || (_operatingNetwork.NetType != NetworkType.InfrastructureAP
                                && _operatingNetwork.NetType != NetworkType.WiredLAN
                                && (!(_currentDrivable1 is CapabilityVM)
                                    || !(d is CapabilityVM)
                                    || (_currentDrivable1 as CapabilityVM).APSSID != (d as CapabilityVM).APSSID)))
                            return d.IPAddresses.Count() == 0;
                    }
                    return true;
                }));

                LocoPicker2.SelectedIndexChanged -= OnLocoDrive2Changed;
                LocoPicker2.ItemsSource = available;
                // Here the handler is re-attached before the selection is set, so assigning
                // SelectedItem below can raise OnLocoDrive2Changed while reentryPrevent2 is still
                // true.
                LocoPicker2.SelectedIndexChanged += OnLocoDrive2Changed;

                if (_currentDrivable2 != null)
                {
                    var selection = available.FirstOrDefault(i => i.DrivableId == _currentDrivable2.DrivableId);
                    LocoPicker2.SelectedItem = selection;
                }
                else
                {
                    LocoPicker2.SelectedItem = available.FirstOrDefault();
                }

                reentryPrevent2 = false;
            }
        }

        /// <summary>
        /// Runs only when slot 1 holds a drivable. It hands the drivable to the service, and then
        /// each button's state and the matching service setting are set from the drivable's stored
        /// values.
        /// </summary>
        void Initialize1(DrivableVM drivable)
        {
            if(_currentDrivable1 != null)
            {
                _locoService1.Drivable = drivable;

                // Forward == 1 maps to button state 0 and any other value to state 1; the raw
                // Forward value is what goes to the service.
                DirectionBt1.StateId = drivable.Forward == 1 ? 0 : 1;    //  Assumes Forward is 0, rev is 1
                _locoService1.SetDirection(drivable.Forward);
                HeadLightBt1.StateId = drivable.FLights;
                _locoService1.SetFLghts(drivable.FLights);
                RearLightBt1.StateId = drivable.RLights;
                _locoService1.SetRLghts(drivable.RLights);
                DriveModeBt1.StateId = drivable.DrivingMode;
                // Any DrivingMode value other than Switching is treated as MainLine.
                _locoService1.SetDrivingMode(drivable.DrivingMode == (int)LocoService.DrivingMode.Switching ? LocoService.DrivingMode.Switching : LocoService.DrivingMode.MainLine);
                // The capability callback may arrive off the UI thread, so the detail refresh is
                // marshalled to the main thread.
                _locoService1.GetCapability((CapabilityVM data) => {
                    Device.BeginInvokeOnMainThread(UpdateControllerDetails);
                });
                // The second argument is true only when slot 2 has no drivable. The DCC config is
                // updated before all DCC functions are sent.
                _locoService1.StartHeartbeat(_operatingNetwork, _locoService2.Drivable == null);
                _locoService1.UpdateDccConfig();
                _locoService1.SendAllDccFuncs();
            }
        }

        /// <summary>
        /// Slot 2's version of Initialize1, using slot 2's buttons and service. The heartbeat flag
        /// depends on whether slot 1 holds a drivable.
        /// </summary>
        void Initialize2(DrivableVM drivable)
        {
            if (_currentDrivable2 != null)
            {
                _locoService2.Drivable = drivable;

                DirectionBt2.StateId = drivable.Forward == 1 ? 0 : 1;    //  Assumes Forward is 0, rev is 1
                _locoService2.SetDirection(drivable.Forward);
                HeadLightBt2.StateId = drivable.FLights;
                _locoService2.SetFLghts(drivable.FLights);
                RearLightBt2.StateId = drivable.RLights;
                _locoService2.SetRLghts(drivable.RLights);
                DriveModeBt2.StateId = drivable.DrivingMode;
                _locoService2.SetDrivingMode(drivable.DrivingMode == (int)LocoService.DrivingMode.Switching ? LocoService.DrivingMode.Switching : LocoService.DrivingMode.MainLine);
                _locoService2.GetCapability((CapabilityVM data) => {
                    Device.BeginInvokeOnMainThread(UpdateControllerDetails);
                });
                _locoService2.StartHeartbeat(_operatingNetwork, _locoService1.Drivable == null);
                _locoService2.SendAllDccFuncs();
            }
        }


        /// <summary>
        /// Any sender other than an ImageControl throws. The control's CommandParameter string
        /// becomes the help key, and a null key makes DisplayToolTipAlert throw at ToUpper, before
        /// its try block.
        /// </summary>
        public void OnImageButtonLongPressed(object sender, EventArgs e)
        {
            if (!(sender is ImageControl vwSender))
            {
                throw new Exception($"Internal Error");
            }

            var objectKey = vwSender.CommandParameter as string;
            DisplayToolTipAlert(objectKey);
        }

        public void OnLocoImageButtonLongPressed(object sender, EventArgs e)
        {
            // The loco image button always shows the help entry keyed Remove.
            string objectKey = "Remove";
            DisplayToolTipAlert(objectKey);
        }

        public void OnLocoNetImageButtonLongPressed(object sender, EventArgs e)
        {
            // The loco network image button always shows the help entry keyed Add.
            string objectKey = "Add";
            DisplayToolTipAlert(objectKey);
        }


        /// <summary>
        /// Looks up three static string properties on the resources class by name. For example, the
        /// key "Remove" reads TT_REMOVE_TITLE, TT_REMOVE_TEXT and TT_GENERAL_OK. If any property is
        /// absent, GetDeclaredProperty returns null, the following GetValue throws, and the catch
        /// shows a plain fallback alert naming the key.
        /// </summary>
        void DisplayToolTipAlert(string objectKey)
        {
            string titleName = "TT_" + objectKey.ToUpper() + "_TITLE";
            string textName = "TT_" + objectKey.ToUpper() + "_TEXT";
            string okName = "TT_GENERAL_OK";

            TypeInfo resourcesType = typeof(Properties.Resources).GetTypeInfo();
            try
            {
                string title = resourcesType.GetDeclaredProperty(titleName).GetValue(null) as string;
                string text = resourcesType.GetDeclaredProperty(textName).GetValue(null) as string;
                string ok = resourcesType.GetDeclaredProperty(okName).GetValue(null) as string;
                DisplayAlert(title, text, ok);
            }
            catch (Exception)
            {
                DisplayAlert(objectKey, ("Help for " + objectKey + " Not available!"), "OK");
            }
        }
    }   // MainPage
}    // LocoOperator
