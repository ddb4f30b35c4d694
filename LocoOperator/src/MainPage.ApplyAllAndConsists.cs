/*
 * Handles two areas of the main page: the tuning panel and the consist editor. OnApplyAll reads
 * every filled-in tuning field and, only when all of them parse, sends those values to
 * _locoService1. OnMakePermanent and OnRestoreFactory run service actions after a Yes on a
 * confirmation prompt. For consists, UpdateConsistsView rebuilds the consist list, which cascades
 * into UpdateConsistDetails, UpdateConsistLocoDetails and UpdateAvailableLocosDetails. The
 * selected consist, member loco and available loco are remembered by id in _currentEditConsistId,
 * _currentEditConsistDrivableId and _selectedConsistAvailableLocoId, so a refresh reselects them
 * while they still exist and otherwise falls back to the first entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Newtonsoft.Json;

using Contract;
using Contract.Enums;

namespace LocoOperator
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Works in two passes: the first parses every non-empty field into mgr and collects
        /// failures in err, and the second sends the parsed values to the service only when no
        /// field failed. A single bad field therefore blocks every update in mgr, even the valid
        /// ones.
        /// </summary>
        public void OnApplyAll(object sender, EventArgs e)
        {
            // Clears error state from the previous attempt before any field is checked, so only
            // this attempt's failures are shown.
            TuningClearErrors();
            // err is passed by reference to each GetIntegerTuning and GetStringTuning call, so any
            // one field can flag a failure for the whole apply.
            bool err = false;
            // mgr starts from _tuningsVM, so a field left empty keeps its current value in
            // mgr.settings rather than being cleared.
            ManualTuningsVM mgr = new ManualTuningsVM(_tuningsVM);
            // An empty text box means "leave unchanged": the field is neither parsed nor, in the
            // second pass, sent.
            if (LowPropNew.Text.Length > 0)
                mgr.settings.loPropTerm = GetIntegerTuning(LowPropNew, ref err);
            if (LowPropThreshNew.Text.Length > 0)
                mgr.settings.loThrsh = GetIntegerTuning(LowPropThreshNew, ref err);
            if (MidPropNew.Text.Length > 0)
                mgr.settings.mdPropTerm = GetIntegerTuning(MidPropNew, ref err);
            if (MidPropThreshNew.Text.Length > 0)
                mgr.settings.mdThrsh = GetIntegerTuning(MidPropThreshNew, ref err);
            if (HighPropNew.Text.Length > 0)
                mgr.settings.propTerm = GetIntegerTuning(HighPropNew, ref err);
            if (DerivTermNew.Text.Length > 0)
                mgr.settings.diffTerm = GetIntegerTuning(DerivTermNew, ref err);
            if (IntegTermNew.Text.Length > 0)
                mgr.settings.intTerm = GetIntegerTuning(IntegTermNew, ref err);
            if (MinSpeedNew.Text.Length > 0)
                mgr.settings.mnSpd = GetIntegerTuning(MinSpeedNew, ref err);
            if (IdleStopNew.Text.Length > 0)
                mgr.settings.idleStop = GetIntegerTuning(IdleStopNew, ref err);
            if (MomentumNew.Text.Length > 0)
                mgr.settings.mass = GetIntegerTuning(MomentumNew, ref err);
            if (CurrentLimNew.Text.Length > 0)
                mgr.settings.currentLimit = GetIntegerTuning(CurrentLimNew, ref err);
            if (OverCurrentTimeNew.Text.Length > 0)
                mgr.settings.overCurrTime = GetIntegerTuning(OverCurrentTimeNew, ref err);
            if (ReversedNew.Text.Length > 0)
                mgr.settings.dirRvsd = GetIntegerTuning(ReversedNew, ref err);
            if (LghtsReversedNew.Text.Length > 0)
                mgr.settings.lghtRvsd = GetIntegerTuning(LghtsReversedNew, ref err);
         
            // The two name fields go through GetStringTuning and pass 31 as its second argument;
            // all other fields are parsed as integers.
            if (LocoNameNew.Text.Length > 0)
                mgr.settings.name = GetStringTuning(LocoNameNew, 31, ref err);
            if (DccAddrNew.Text.Length > 0)
                mgr.settings.dcAddr = GetIntegerTuning(DccAddrNew, ref err);
            if (DccEnChanNew.Text.Length > 0)
                mgr.settings.dcEnabChan = GetIntegerTuning(DccEnChanNew, ref err);
            if (ModuleNameNew.Text.Length > 0)
                mgr.settings.mdName = GetStringTuning(ModuleNameNew, 31, ref err);
            if (WifiChanNew.Text.Length > 0)
                mgr.settings.wiChan = GetIntegerTuning(WifiChanNew, ref err);
            if (NetNumNew.Text.Length > 0)
                mgr.settings.netNum = GetIntegerTuning(NetNumNew, ref err);
            if (CABAddr1New.Text.Length > 0)
                mgr.settings.cb1Addr = GetIntegerTuning(CABAddr1New, ref err);
            if (CABAddr2New.Text.Length > 0)
                mgr.settings.cb2Addr = GetIntegerTuning(CABAddr2New, ref err);

            // Speed calibration only applies to non-DCC drivables. These values are written
            // straight into the calibration view model, not into the copy above, so they are kept
            // even when another field fails and the error branch is taken. The second pass sends
            // the whole calibration when any point was filled in.
            if (!_currentDrivable1.IsDCC)
            { 
                if (SpeedCal0New.Text.Length > 0)
                    _speedCalibVM.spd0Calib = GetIntegerTuning(SpeedCal0New, ref err);
                if (SpeedCal1New.Text.Length > 0)
                    _speedCalibVM.spd1Calib = GetIntegerTuning(SpeedCal1New, ref err);
                if (SpeedCal2New.Text.Length > 0)
                    _speedCalibVM.spd2Calib = GetIntegerTuning(SpeedCal2New, ref err);
                if (SpeedCal3New.Text.Length > 0)
                    _speedCalibVM.spd3Calib = GetIntegerTuning(SpeedCal3New, ref err);
                if (SpeedCal4New.Text.Length > 0)
                    _speedCalibVM.spd4Calib = GetIntegerTuning(SpeedCal4New, ref err);
                if (SpeedCal5New.Text.Length > 0)
                    _speedCalibVM.spd5Calib = GetIntegerTuning(SpeedCal5New, ref err);
                if (SpeedCal6New.Text.Length > 0)
                    _speedCalibVM.spd6Calib = GetIntegerTuning(SpeedCal6New, ref err);
                if (SpeedCal7New.Text.Length > 0)
                    _speedCalibVM.spd7Calib = GetIntegerTuning(SpeedCal7New, ref err);
                if (SpeedCal8New.Text.Length > 0)
                    _speedCalibVM.spd8Calib = GetIntegerTuning(SpeedCal8New, ref err);
                if (SpeedCal9New.Text.Length > 0)
                    _speedCalibVM.spd9Calib = GetIntegerTuning(SpeedCal9New, ref err);
                if (SpeedCal10New.Text.Length > 0)
                    _speedCalibVM.spd10Calib = GetIntegerTuning(SpeedCal10New, ref err);
                if (SpeedCal11New.Text.Length > 0)
                    _speedCalibVM.spd11Calib = GetIntegerTuning(SpeedCal11New, ref err);
                if (SpeedCal12New.Text.Length > 0)
                    _speedCalibVM.spd12Calib = GetIntegerTuning(SpeedCal12New, ref err);
                if (SpeedCal13New.Text.Length > 0)
                    _speedCalibVM.spd13Calib = GetIntegerTuning(SpeedCal13New, ref err);
                if (SpeedCal14New.Text.Length > 0)
                    _speedCalibVM.spd14Calib = GetIntegerTuning(SpeedCal14New, ref err);
            }
            // On failure only the message is set; no setter on _locoService1 is called, and the
            // entered text stays in the boxes so the user can correct it.
            if (err)
                TuningError.Text = "There are errors!";
            else
            {
                // Marks that the device now holds values that have not been made permanent; only
                // OnMakePermanent clears this flag.
                _tuningsNotSavedToFlash = true;
                //update this app locoservice from the textfields
                if (LowPropNew.Text.Length > 0)
                    _locoService1.SetLowProp(mgr.settings.loPropTerm);
                if (LowPropThreshNew.Text.Length > 0)
                    _locoService1.SetLowPropThresh(mgr.settings.loThrsh);
                if (MidPropNew.Text.Length > 0)
                    _locoService1.SetMidProp(mgr.settings.mdPropTerm);
                if (MidPropThreshNew.Text.Length > 0)
                    _locoService1.SetMidPropThresh(mgr.settings.mdThrsh);
                if (HighPropNew.Text.Length > 0)
                    _locoService1.SetHighProp(mgr.settings.propTerm);
                if (DerivTermNew.Text.Length > 0)
                    _locoService1.SetDerivTerm(mgr.settings.diffTerm);
                if (IntegTermNew.Text.Length > 0)
                    _locoService1.SetIntegTerm(mgr.settings.intTerm);
                if (MinSpeedNew.Text.Length > 0)
                    _locoService1.SetMinSpeed(mgr.settings.mnSpd);
                if (IdleStopNew.Text.Length > 0)
                    _locoService1.SetIdleStop(mgr.settings.idleStop);
                if (MomentumNew.Text.Length > 0)
                    _locoService1.SetMass(mgr.settings.mass);
                if (CurrentLimNew.Text.Length > 0)
                    _locoService1.SetCurrentLim(mgr.settings.currentLimit);
                if (OverCurrentTimeNew.Text.Length > 0)
                    _locoService1.SetOverCurrentTime(mgr.settings.overCurrTime);
                if (ReversedNew.Text.Length > 0)
                    _locoService1.SetReversed(mgr.settings.dirRvsd);
                if (LghtsReversedNew.Text.Length > 0)
                    _locoService1.SetLghtsReversed(mgr.settings.lghtRvsd);

                if (LocoNameNew.Text.Length > 0)
                    _locoService1.SetLocoName(mgr.settings.name);
                // dcAddr is cast to uint here, because SetDccAddr is the only setter in this list
                // called with a cast.
                if (DccAddrNew.Text.Length > 0)
                    _locoService1.SetDccAddr((uint)mgr.settings.dcAddr);
                if (DccEnChanNew.Text.Length > 0)
                    _locoService1.SetDccEnChan(mgr.settings.dcEnabChan);
                if (ModuleNameNew.Text.Length > 0)
                    _locoService1.SetModuleName(mgr.settings.mdName);
                if (WifiChanNew.Text.Length > 0)
                    _locoService1.SetWiFiChan(mgr.settings.wiChan);
                if (NetNumNew.Text.Length > 0)
                    _locoService1.SetNetNum(mgr.settings.netNum);
                if (CABAddr1New.Text.Length > 0)
                    _locoService1.SetOtherCabAddr1(mgr.settings.cb1Addr);
                if (CABAddr2New.Text.Length > 0)
                    _locoService1.SetOtherCabAddr2(mgr.settings.cb2Addr);
                // The list of calibration boxes is rebuilt here and tested with Any, so a single
                // filled point, such as SpeedCal3New alone, still sends all fifteen values from
                // _speedCalibVM, including points that were not edited.
                if (!_currentDrivable1.IsDCC && new[] { SpeedCal0New, SpeedCal1New, SpeedCal2New, SpeedCal3New, SpeedCal4New, SpeedCal5New, SpeedCal6New, SpeedCal7New,
                    SpeedCal8New, SpeedCal9New, SpeedCal10New, SpeedCal11New, SpeedCal12New, SpeedCal13New, SpeedCal14New }.Any(entry => entry.Text.Length > 0))
                    _locoService1.SetAllSpeedCalib(_speedCalibVM);

                // Refreshes the tuning panel only after every setter has run, so it reflects the
                // values just sent.
                UpdateTuningView(true);
            }
        }

        /// <summary>
        /// Shows a confirmation prompt and, on Yes, commits the current tuning to permanent storage
        /// on the device.
        /// </summary>
        public void OnMakePermanent(object sender, System.EventArgs e)
        {
            // The prompt is started from a worker task through DisplayAlertOnMainThread. The
            // lambda holds the work to run on Yes, and null is passed for the other choice.
            System.Threading.Tasks.Task.Run(() =>
                DisplayAlertOnMainThread("Make Tuning Permanent", "Your updates to the tuning configuration variables will be made permanent and delete previous values. Do you want to continue?", "Yes", "No",
                    () =>
                    {
                        _locoService1.MakePermanent();
                        // The flag is cleared only after MakePermanent returns, so a failure
                        // inside that call leaves the not-saved state set.
                        _tuningsNotSavedToFlash = false;
                        UpdateTuningView(true);
                    }, null));
        }

        /// <summary>
        /// Shows a confirmation prompt and, on Yes, asks the service to restore factory tuning
        /// values and then refreshes the panel.
        /// </summary>
        public void OnRestoreFactory(object sender, System.EventArgs e)
        {
            System.Threading.Tasks.Task.Run(() =>
                DisplayAlertOnMainThread("Restore Factory Settings", "Your updates to the tuning configuration variables will be permanently deleted and the default factory values restored. Do you want to continue?", "Yes", "No",
                    () =>
                    {
                    // Unlike OnMakePermanent, this callback leaves _tuningsNotSavedToFlash
                    // unchanged.
                    _locoService1.RestoreFactorySettings();
                    UpdateTuningView(true);
                }, null));
        }

        /// <summary>
        /// Consists are shown only on an InfrastructureAP or WiredLAN network. With no operating
        /// network, or any other network type, the panel shows the unavailable message and stops
        /// before the repository is queried.
        /// </summary>
        void UpdateConsistsView()
        {
            if ((_operatingNetwork == null) || (((_operatingNetwork.NetType != NetworkType.InfrastructureAP) &&
               (_operatingNetwork.NetType != NetworkType.WiredLAN))))
            {
                ConsistsUnavailable.IsVisible = true;
                ConsistsDetail.IsVisible = false;
                return;
            }

            // _unsavedData is reset both here and again after the detail refreshes below, so
            // nothing that sets it during those calls outlasts a full rebuild.
            _unsavedData = false; 
            ConsistsUnavailable.IsVisible = false;
            ConsistsDetail.IsVisible = true;
            // Every later step works from this one result: the count test, the list source and the
            // reselection all read the same consists.
            IEnumerable<ConsistVM> consists = _repository.GetConsists();

            // With no consists the list is hidden and the empty message is shown instead; the code
            // below still runs and clears the selection.
            if (consists.Count() == 0)
            {
                ConsistsList.IsVisible = false;
                ConsistNoneMessage.IsVisible = true;
            }
            else
            {
                ConsistsList.IsVisible = true;
                ConsistNoneMessage.IsVisible = false;
            }

            ConsistsList.ItemsSource = consists;
            // Keeps the consist that was being edited. If its id is no longer listed, the first
            // consist is used instead. With an empty list both lookups give null and
            // _currentEditConsistId becomes null.
            ConsistVM selectConsist = consists.FirstOrDefault(cl => cl.DrivableId == _currentEditConsistId);
            if (selectConsist == null)
            {
                selectConsist = consists.FirstOrDefault();
                _currentEditConsistId = selectConsist?.DrivableId;
            }

            // Setting SelectedItem here is what UpdateConsistDetails reads, so it must come before
            // that call.
            ConsistsList.SelectedItem = selectConsist;
            // Any earlier consist error text is cleared on every successful rebuild.
            ConsistsError.Text = string.Empty;
            UpdateConsistDetails();
            // A null id, when there are no consists, makes UpdateAvailableLocosDetails clear the
            // available-loco list and disable AddLoco.
            UpdateAvailableLocosDetails(selectConsist?.DrivableId);
            _unsavedData = false;
            // Adding locos and creating or deleting consists are only allowed while no drivable is
            // in use. This runs after UpdateAvailableLocosDetails, so AddLoco also keeps the state
            // set there, which disables it when no loco is available.
            bool enabled = ((_currentDrivable1 == null) && (_currentDrivable2 == null));
            NewConsist.IsEnabled = DeleteConsist.IsEnabled = enabled;
            AddLoco.IsEnabled &= enabled;
        }
        /// <summary>
        /// This and the following long-press handlers only show a tooltip looked up by the string
        /// key passed. The keys are plain strings, so a typo is not caught by the compiler.
        /// </summary>
        public void OnConsistLocoCoupledButtonLongPressed(object sender, System.EventArgs e)
        {
            DisplayToolTipAlert("ConsistLocoCoupled");
        }
        public void OnConsistLocoDirectionButtonLongPressed(object sender, System.EventArgs e)
        {
            DisplayToolTipAlert("ConsistLocoDirection");
        }
        public void OnConsistLocoRemoveButtonLongPressed(object sender, System.EventArgs e)
        {
            DisplayToolTipAlert("ConsistLocoRemove");
        }
        public void OnConsistLocoForwardButtonLongPressed(object sender, System.EventArgs e)
        {
            DisplayToolTipAlert("ConsistLocoForward");
        }
        public void OnConsistLocoBackwardButtonLongPressed(object sender, System.EventArgs e)
        {
            DisplayToolTipAlert("ConsistLocoBackward");
        }

        public void OnConsistLocoRange1DeltaUpButtonLongPressed(object sender, System.EventArgs e)
        {
            DisplayToolTipAlert("ConsistLocoRange1DeltaUp");
        }

        public void OnConsistLocoRange1DeltaDnButtonLongPressed(object sender, System.EventArgs e)
        {
            DisplayToolTipAlert("ConsistLocoRange1DeltaDn");
        }
        public void OnConsistLocoRange2DeltaUpButtonLongPressed(object sender, System.EventArgs e)
        {
            DisplayToolTipAlert("ConsistLocoRange2DeltaUp");
        }

        public void OnConsistLocoRange2DeltaDnButtonLongPressed(object sender, System.EventArgs e)
        {
            DisplayToolTipAlert("ConsistLocoRange2DeltaDn");
        }
        public void OnConsistLocoRange3DeltaUpButtonLongPressed(object sender, System.EventArgs e)
        {
            DisplayToolTipAlert("ConsistLocoRange3DeltaUp");
        }

        public void OnConsistLocoRange3DeltaDnButtonLongPressed(object sender, System.EventArgs e)
        {
            DisplayToolTipAlert("ConsistLocoRange3DeltaDn");
        }
        public void OnConsistLocoRange4DeltaUpButtonLongPressed(object sender, System.EventArgs e)
        {
            DisplayToolTipAlert("ConsistLocoRange4DeltaUp");
        }

        public void OnConsistLocoRange4DeltaDnButtonLongPressed(object sender, System.EventArgs e)
        {
            DisplayToolTipAlert("ConsistLocoRange4DeltaDn");
        }
        public void OnConsistLocoRange5DeltaUpButtonLongPressed(object sender, System.EventArgs e)
        {
            DisplayToolTipAlert("ConsistLocoRange5DeltaUp");
        }

        public void OnConsistLocoRange5DeltaDnButtonLongPressed(object sender, System.EventArgs e)
        {
            DisplayToolTipAlert("ConsistLocoRange5DeltaDn");
        }

        public void OnConsistAddLocoButtonLongPressed(object sender, System.EventArgs e)
        {
            DisplayToolTipAlert("AddLoco");
        }
        public void OnCreateConsistButtonLongPressed(object sender, System.EventArgs e)
        {
            DisplayToolTipAlert("NewConsist");
        }
        public void OnDeleteConsistButtonLongPressed(object sender, System.EventArgs e)
        {
            DisplayToolTipAlert("DeleteConsist");
        }


        public void OnConsistUpdateNameLongPressed(object sender, System.EventArgs e)
        {
            DisplayToolTipAlert("UpdateConsistName");
        }

        /// <summary>
        /// Reads the selection from ConsistsList itself rather than the event args, then stores its
        /// id so the next UpdateConsistsView reselects the same consist.
        /// </summary>
        public void OnConsistSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ConsistVM selectedConsist = ConsistsList.SelectedItem as ConsistVM;
            _currentEditConsistId = selectedConsist?.DrivableId;
            UpdateConsistDetails();
            UpdateAvailableLocosDetails(selectedConsist?.DrivableId);
        }

        /// <summary>
        /// Stores the member id so UpdateConsistDetails can reselect this loco after the member
        /// list is reloaded; a cleared selection stores null.
        /// </summary>
        public void OnConsistLocoSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ConsistMemberLocoVM selectedLoco = ConsistLocos.SelectedItem as ConsistMemberLocoVM;
            _currentEditConsistDrivableId = selectedLoco?.DrivableId;
            UpdateConsistLocoDetails(selectedLoco);
        }

        public void OnConsistAvailableLocoSelected(object sender, SelectedItemChangedEventArgs e)
        {
            //nothing to do
        }

        /// <summary>
        /// Shows the members of the consist selected in ConsistsList and picks the member to show
        /// in detail, then hands that member to UpdateConsistLocoDetails.
        /// </summary>
        void UpdateConsistDetails()
        {
            ConsistVM selectedConsist = ConsistsList.SelectedItem as ConsistVM;

            if (selectedConsist != null)
            {
                ConsistDetails.IsVisible = true;
                // The members are fetched by the consist's DrivableId, so the consist id and the
                // drivable id are the same value here.
                IEnumerable<ConsistMemberLocoVM> locoMembers = _repository.GetConsistMembersByConsistId(selectedConsist.DrivableId);
                ConsistName.Text = selectedConsist.DisplayName;
                ConsistLocos.ItemsSource = locoMembers;
                if (locoMembers.Count() != 0)
                {
                    ConsistLocosFrame.IsVisible = true;
                    ConsistNoLocosMessage.IsVisible = false;
                }
                else
                {
                    ConsistLocosFrame.IsVisible = false;
                    ConsistNoLocosMessage.IsVisible = true;
                }

                // Same fallback as for consists: the remembered member is kept if still present,
                // otherwise the first member is used. When there are no members, the id becomes
                // null and the loco detail panel is hidden.
                ConsistMemberLocoVM selectMemberLoco = locoMembers.FirstOrDefault(cl => cl.DrivableId == _currentEditConsistDrivableId);
                if (selectMemberLoco == null)
                {
                    selectMemberLoco = locoMembers.FirstOrDefault();
                    _currentEditConsistDrivableId = selectMemberLoco?.DrivableId;
                }

                ConsistLocos.SelectedItem = selectMemberLoco;
                UpdateConsistLocoDetails(selectMemberLoco);
            }
            else
            {
                // With no consist selected, both the consist panel and the member-loco panel are
                // hidden, and the name and member list are emptied.
                ConsistDetails.IsVisible = ConsistLocoDetails.IsVisible = false;

                ConsistName.Text = String.Empty;
                ConsistLocos.ItemsSource = null;
            }
            // Runs in both branches, so the rename button always starts disabled after a refresh,
            // whatever its earlier state.
            UpdateName.IsEnabled = false;
        }
        /// <summary>
        /// Fills the member-loco panel from one ConsistMemberLocoVM, or hides it when given null.
        /// </summary>
        void UpdateConsistLocoDetails(ConsistMemberLocoVM selectedLoco)
        {
            if (selectedLoco != null)
            {
                ConsistLocoDetails.IsVisible = true;
                ConsistLocoName.Text = selectedLoco.DisplayName;
                // StateId 0 shows forward and 1 backward; for ConsistLocoCoupled, 0 shows coupled
                // and 1 uncoupled.
                ConsistLocoDirection.StateId = selectedLoco.Forward ? 0 : 1;
                ConsistLocoCoupled.StateId = selectedLoco.Coupled ? 0 : 1;
                ConsistLocoRange1Delta.Text = (selectedLoco.Range1DeltaSpeed).ToString();
                ConsistLocoRange2Delta.Text = (selectedLoco.Range2DeltaSpeed).ToString();
                ConsistLocoRange3Delta.Text = (selectedLoco.Range3DeltaSpeed).ToString();
                ConsistLocoRange4Delta.Text = (selectedLoco.Range4DeltaSpeed).ToString();
                ConsistLocoRange5Delta.Text = (selectedLoco.Range5DeltaSpeed).ToString();
                // Every control's CommandParameter is set to the member itself, so the command
                // behind each button receives the loco it acts on.
                ConsistLocoDirection.CommandParameter =
                    ConsistLocoRemove.CommandParameter =
                    ConsistLocoCoupled.CommandParameter =
                    ConsistLocoForward.CommandParameter =
                    ConsistLocoBackward.CommandParameter =
                    ConsistLocoRange1DeltaUp.CommandParameter =
                    ConsistLocoRange1DeltaDn.CommandParameter =
                    ConsistLocoRange2DeltaUp.CommandParameter =
                    ConsistLocoRange2DeltaDn.CommandParameter =
                    ConsistLocoRange3DeltaUp.CommandParameter =
                    ConsistLocoRange3DeltaDn.CommandParameter =
                    ConsistLocoRange4DeltaUp.CommandParameter =
                    ConsistLocoRange4DeltaDn.CommandParameter =
                    ConsistLocoRange5DeltaUp.CommandParameter =
                    ConsistLocoRange5DeltaDn.CommandParameter = selectedLoco;
                // All buttons are enabled first, and the five structural buttons are then set
                // again below by the drivable check. The ten range-delta buttons therefore stay
                // enabled even while a drivable is in use.
                ConsistLocoDirection.IsEnabled =
                    ConsistLocoRemove.IsEnabled =
                ConsistLocoCoupled.IsEnabled =
                ConsistLocoForward.IsEnabled =
                ConsistLocoBackward.IsEnabled =
                ConsistLocoRange1DeltaUp.IsEnabled =
                ConsistLocoRange1DeltaDn.IsEnabled =
                ConsistLocoRange2DeltaUp.IsEnabled =
                ConsistLocoRange2DeltaDn.IsEnabled =
                ConsistLocoRange3DeltaUp.IsEnabled =
                ConsistLocoRange3DeltaDn.IsEnabled =
                ConsistLocoRange4DeltaUp.IsEnabled =
                ConsistLocoRange4DeltaDn.IsEnabled =
                ConsistLocoRange5DeltaUp.IsEnabled =
                ConsistLocoRange5DeltaDn.IsEnabled = true;

                // All five backgrounds are reset first, so at most one range is highlighted after
                // this method runs.
                Range1DeltaBackground.Color = Range2DeltaBackground.Color =
                Range3DeltaBackground.Color = Range4DeltaBackground.Color =
                Range5DeltaBackground.Color = Color.Transparent;
                // Highlights a range only when the member's consist is the drivable currently in
                // use, and chooses it from the service's TranslatedDemand. For example, 850
                // highlights range 4, exactly 900 also gives range 4, and 100 or below gives range
                // 1.
                if ((_currentDrivable1 != null) && (_currentDrivable1.DrivableId == selectedLoco.ConsistId))
                {
                    if (_locoService1.TranslatedDemand > 900)
                        Range5DeltaBackground.Color = Color.Orange;
                    else if (_locoService1.TranslatedDemand > 800)
                        Range4DeltaBackground.Color = Color.Orange;
                    else if (_locoService1.TranslatedDemand > 400)
                        Range3DeltaBackground.Color = Color.Orange;
                    else if (_locoService1.TranslatedDemand > 100)
                        Range2DeltaBackground.Color = Color.Orange;
                    else
                        Range1DeltaBackground.Color = Color.Orange;
                }

                // Direction, coupling, removal and the forward and backward buttons can only
                // change while neither drivable is in use, the same rule UpdateConsistsView
                // applies to creating and deleting.
                bool enabled = ((_currentDrivable1 == null) && (_currentDrivable2 == null));

                if (enabled)
                {
                    ConsistLocoForward.IsEnabled =
                    ConsistLocoBackward.IsEnabled =
                    ConsistLocoDirection.IsEnabled =
                    ConsistLocoRemove.IsEnabled =
                    ConsistLocoCoupled.IsEnabled = true;
                }
                else {
                    ConsistLocoForward.IsEnabled =
                    ConsistLocoBackward.IsEnabled =
                    ConsistLocoDirection.IsEnabled =
                    ConsistLocoRemove.IsEnabled =
                    ConsistLocoCoupled.IsEnabled = false;
                }
            }
            else
            {
                // With no member selected, only the direction, remove and coupled buttons are
                // disabled here; forward, backward and the range buttons keep their earlier state.
                ConsistLocoDetails.IsVisible = false;
                ConsistLocoDirection.IsEnabled =
                ConsistLocoRemove.IsEnabled =
                ConsistLocoCoupled.IsEnabled = false;
            }
        }

        /// <summary>
        /// Fills the list of locos that can still be added to the given consist and sets whether
        /// AddLoco can be used.
        /// </summary>
        void UpdateAvailableLocosDetails(int? consistId)
        {
            if (consistId != null)
            {
                // Reads _operatingNetwork.SSID, so a non-null consistId requires an operating
                // network. UpdateConsistsView only reaches this call after its network check.
                IEnumerable<CapabilityVM> locoControllers = _repository.GetConsistAvailableLocoControllers(_operatingNetwork.SSID, consistId.Value);
                LocosList.ItemsSource = locoControllers;
                // The loco chosen before is kept if the repository still offers it, otherwise the
                // first one is chosen. For example, if loco 7 was chosen but is no longer offered,
                // the first entry is selected instead.
                CapabilityVM selectedLoco = locoControllers.FirstOrDefault(l => l.DrivableId == _selectedConsistAvailableLocoId)
                                            ?? locoControllers.FirstOrDefault();
                // An empty list disables AddLoco, which is why OnConsistAddLoco can use the
                // selected loco without its own check.
                if (selectedLoco == null)
                {
                    _selectedConsistAvailableLocoId = null;
                    AddLoco.IsEnabled = false;
                }
                else
                {
                    AddLoco.IsEnabled = true;
                    _selectedConsistAvailableLocoId = selectedLoco.DrivableId;
                }

                LocosList.SelectedItem = selectedLoco;
            }
            else
            {
                // With no consist there is nothing to add to, so the list, the remembered id and
                // the button are all cleared.
                _selectedConsistAvailableLocoId = null;
                LocosList.ItemsSource = null;
                AddLoco.IsEnabled = false;
            }
        }

        /// <summary>
        /// Clears only the consist name and member list; visibility and button states are left as
        /// they are.
        /// </summary>
        void ClearConsistDetails()
        {
            ConsistName.Text = string.Empty;
            ConsistLocos.ItemsSource = null;
        }

        /// <summary>
        /// Stores a consist with fixed starting values and then rebuilds the whole view. The
        /// previous selection is kept by id, so the new consist is selected only when no consist
        /// was selected before.
        /// </summary>
        public void OnConsistCreate(object sender, System.EventArgs e)
        {
            ConsistVM newConsist = new ConsistVM { DisplayName = "New Consist", DrivingMode = 1, 
                                                   Forward = 1, FLights = 2, RLights = 2};
            _repository.CreateConsist(newConsist);
            UpdateConsistsView();
        }

        public void OnConsistAddLoco(object sender, System.EventArgs e)
        {
            // The handler accepts only an ImageButton as sender and throws on anything else.
            if (!(sender is LocoOperator.Controls.ImageButton))
                throw new Exception("Internal Error");

            CapabilityVM availableLoco = LocosList.SelectedItem as CapabilityVM;
            ConsistVM consist = ConsistsList.SelectedItem as ConsistVM;
            if (consist == null)
                throw new Exception("Internal Error");

            // The new member goes to the end of the order. For example, with two members shown, it
            // gets SequenceNumber 3.
            int numMembers = (ConsistLocos.ItemsSource as IEnumerable<object>).Count();
            // A new member always starts facing forward and not coupled; these can be changed with
            // the member buttons afterwards.
            ConsistMemberVM newMember = new ConsistMemberVM { ConsistId = consist.DrivableId, DrivableId = availableLoco.DrivableId,
                Forward = true, Coupled = false, SequenceNumber = numMembers + 1
            };
            _repository.AddConsistMember(newMember);
            // The member list is refreshed first, and then the available list, so the added loco
            // shows in the consist. If the repository no longer offers it, the available selection
            // falls back to the first loco.
            UpdateConsistDetails();
            UpdateAvailableLocosDetails(consist.DrivableId);
        }
    }
}
