/*
 * Tears down and rebuilds the per-channel driving controls of a two-channel locomotive page. The
 * Release methods stop a channel's loco service, heartbeat and sound schedule, and return its
 * picker and shutters to the no-loco state; the StopLocoService methods do only the service
 * teardown. ConfigureSpecialButtons and its column variant fill a layout with two kinds of button:
 * sound-initiator buttons, whose CommandParameter is a Guid keyed into a per-channel state
 * dictionary, and DCC function buttons, whose CommandParameter is the function number as a string.
 * Press and release handlers parse that string and send the function through the channel's loco
 * service, while click handlers toggle a sound state and forward it to the remote and local sound
 * services.
 */
using System;
using System.Linq;
using System.Timers;
using Contract;
using LocoOperator.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SoundPackService.Contract;
using Xamarin.Forms;
using Common;
using LocoService = LocoOperator.Service.LocoService;

namespace LocoOperator
{
    public partial class MainPage
    {
        /// <summary>
        /// Fully frees channel 1. The loco is stopped and its speed zeroed before the heartbeat and
        /// drivable are dropped. The UI then goes back to the no-loco state: picker on its first
        /// entry, driving buttons disabled and shutter shown.
        /// </summary>
        private void Release1()
        {
            _locoService1.StopWithoutUpdate();
            Speed1.Value = 0;
            // The second argument is true only when channel 2 has nothing selected. Releasing
            // channel 1 while channel 2 still drives therefore passes false.
            _locoService1.StopHeartbeat(_operatingNetwork, _currentDrivable2 == null);
            _currentDrivable1 = null;
            _locoService1.IpAddress = null;
            _locoService1.Drivable = null;
            LocoPicker1.SelectedIndex = 0;
            Control1Label.Text = string.Empty;
            _maxKAV = 0;
            SetDrivingButtons1Enabled(false);
            DrivingShutter1.IsVisible = true;
            // The speedo shutter is covered only in dual mode, while the driving shutter above is
            // always shown.
            if(_dualMode)
                SpeedoShutter1.IsVisible = true;
            DrivingShutterMessage1.Text = Properties.Resources.AT_DRIVE_NOLOCOSELECTED_TEXT;
            SpeedoShutterMessage1.Text = Properties.Resources.AT_DRIVE_NO_SPEED;
            _localSoundService.StopSoundSchedule(Loco1SoundChan);
            SpecialButtons1.Children.Clear();
            ShowDCCPanel(false);
            Dcc1.IsEnabled = Dcc1.IsVisible = false;
            SpecialButtonsScroll1.IsVisible = false;
            
            //implicit exit from DCC view
            ExitDccView();
        }
        
        /// <summary>
        /// Does the same service teardown as Release1 but leaves the picker, labels, shutters and
        /// DCC view untouched. It passes true to StopHeartbeat whatever channel 2 is doing.
        /// </summary>
        private void StopLocoService1()
        {
            _locoService1.StopWithoutUpdate();
            Speed1.Value = 0;
            _locoService1.StopHeartbeat(_operatingNetwork, true);
            _currentDrivable1 = null;
            _locoService1.IpAddress = null;
            _locoService1.Drivable = null;
            _localSoundService.StopSoundSchedule(Loco1SoundChan);
            SpecialButtons1.Children.Clear();
            ShowDCCPanel(false);
            Dcc1.IsEnabled = Dcc1.IsVisible = false;
        }

        /// <summary>
        /// Channel 2 counterpart of Release1. Both shutters are shown only in dual mode. It leaves
        /// _maxKAV, the Dcc1 controls and the DCC view as they are.
        /// </summary>
        private void Release2()
        {
            _locoService2.StopWithoutUpdate();
            Speed2.Value = 0;
            _locoService2.StopHeartbeat(_operatingNetwork, _currentDrivable1 == null);
            _currentDrivable2 = null;
            _locoService2.IpAddress = null;
            _locoService2.Drivable = null;
            LocoPicker2.SelectedIndex = 0;
            Control2Label.Text = string.Empty;
            SetDrivingButtons2Enabled(false);
            if (_dualMode)
            {
                DrivingShutter2.IsVisible = true;
                SpeedoShutter2.IsVisible = true;
            }
            DrivingShutterMessage2.Text = Properties.Resources.AT_DRIVE_NOLOCOSELECTED_TEXT;
            SpeedoShutterMessage2.Text = Properties.Resources.AT_DRIVE_NO_SPEED;
            _localSoundService.StopSoundSchedule(Loco2SoundChan);
            SpecialButtons2.Children.Clear();
            ShowDCCPanel(false);
            SpecialButtonsScroll2.IsVisible = false;
        }
        /// <summary>
        /// Channel 2 counterpart of StopLocoService1; it also passes true to StopHeartbeat
        /// unconditionally.
        /// </summary>
        private void StopLocoService2()
        {
            _locoService2.StopWithoutUpdate();
            Speed2.Value = 0;
            _locoService2.StopHeartbeat(_operatingNetwork, true);
            _currentDrivable2 = null;
            _locoService2.IpAddress = null;
            _locoService2.Drivable = null;
            _localSoundService.StopSoundSchedule(Loco2SoundChan);
            SpecialButtons2.Children.Clear();
            ShowDCCPanel(false);
        }
        /// <summary>
        /// Lays buttons into the grid column by column. rowIdx and colIdx carry over from the sound
        /// loop into the DCC loop, so DCC buttons continue where the sound buttons stopped. Example
        /// with 4 rows: 2 sound buttons take rows 0–1 of column 0, and the DCC buttons go on at
        /// rows 2–3 and then wrap to column 1.
        /// </summary>
        private void ConfigureSpecialButtons(DrivableVM drivable, Grid holder, int currentDriveChan, LocoService locoService)
        {
            int rowIdx = 0;
            int colIdx = 0;
            // Each channel keeps its own sound button states and remote sound service.
            var buttonsStates = currentDriveChan == 2 ? _specialButtonsStates2 : _specialButtonsStates;
            var remoteSoundService = currentDriveChan == 2 ? _remoteSoundService2 : _remoteSoundService1;
            // The grid is emptied first, so calling this again for another drivable replaces the
            // old buttons instead of stacking them.
            holder.Children.Clear();
            if (drivable.SoundScheduleUId != null)
            {
                // Configuring a channel's sound buttons discards that channel's earlier states,
                // and Add throws on a duplicate Guid from the same schedule.
                buttonsStates.Clear();
                foreach (ManualScheduledSoundInitiator initiator in
                    _localSoundService.GetManualInitiators(drivable.SoundScheduleUId))
                {
                    // special case
                    // add a special sound button
                    var button = new Button
                    {
                        Text = initiator.InitiatorName,
                        CommandParameter = initiator.RefVariableGuid0,
                        BindingContext = BindingContext
                    };
                    // The cast gives the conditional a delegate type, because two bare method
                    // groups have none on their own.
                    button.Clicked += currentDriveChan == 2 ? (EventHandler)OnInitiator2ButtonClicked : OnInitiator1ButtonClicked;
                    button.SetBinding(Button.FontSizeProperty, new Binding { Path = "SmallFontSize" });
                    // Sound buttons fill the rows first, as the DCC buttons below do.
                    if (rowIdx >= holder.RowDefinitions.Count)
                    {
                        colIdx++;
                        rowIdx = 0;
                    }
                    // The post-increment places the button at the current row and advances to the
                    // next one.
                    button.SetValue(Grid.RowProperty, rowIdx++);
                    button.SetValue(Grid.ColumnProperty, colIdx);

                    holder.Children.Add(button);
                    buttonsStates.Add(initiator.RefVariableGuid0, new SpecialButtonState{ManualInitiator = initiator, State = false});
                    // Each initiator is announced to the remote service as off. This matches the
                    // State = false just stored, so the first click toggles it on.
                    remoteSoundService.ManualInitiate(initiator.RefVariableGuid0, false);
                }
            }

            // Guid.Empty marks a drivable with no DCC configuration; such a drivable gets sound
            // buttons only.
            if (drivable.DccConfigGuid != Guid.Empty)
            {
                // Special buttons - DCC
                foreach (var dccConfig in _configFileManager.GetManualInitiators(drivable.DccConfigGuid))
                {
                    // begin handling multicolumn grids
                    if (rowIdx >= holder.RowDefinitions.Count)
                    {
                        colIdx++;
                        rowIdx = 0;
                    }

                    // exit if outside column count
                    if (colIdx >= holder.ColumnDefinitions.Count-1)
                        return;

                    // The initial text colour shows the function's current value from the loco
                    // service: red when on, black when off.
                    bool funcIsOn = locoService.GetDccFuncVal(dccConfig.DccFunction);
                    var button = new Button
                    {
                        Text = dccConfig.DisplayName,
                        CommandParameter = dccConfig.DccFunction.ToString(),
                        Margin = new Thickness(0),
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        TextColor = funcIsOn ? Color.Red : Color.Black
                    };

                    button.BindingContext = BindingContext;
                    button.SetBinding(Button.FontSizeProperty, new Binding {Path = "SmallFontSize"});
                    button.SetValue(Grid.RowProperty, rowIdx);
                    button.SetValue(Grid.ColumnProperty, colIdx);
                    // Channel numbers other than 1 and 2 leave the DCC button with no press or
                    // release handler.
                    switch (currentDriveChan)
                    {
                        case 1:
                            button.Pressed += Button_Pressed1;
                            button.Released += Button_Released1;
                            break;
                        case 2:
                            button.Pressed += Button_Pressed2;
                            button.Released += Button_Released2;
                            break;
                    }
                    holder.Children.Add(button);

                    // increment row for next iteration
                    rowIdx++;
                }
            }
        }

        /// <summary>
        /// Recolours existing DCC buttons from the loco service's current function values without
        /// rebuilding the grid.
        /// </summary>
        private void SetSpecialButtonsColors(Grid holder, LocoService locoService)
        {
            foreach (View child in holder.Children)
            {
                // Sound buttons carry a Guid, so the as-string cast yields null and TryParse
                // fails. Only DCC buttons, whose parameter is a numeric string, are recoloured.
                if (child is Button button && int.TryParse(button.CommandParameter as string, out int func))
                {
                    button.TextColor = locoService.GetDccFuncVal(func) ? Color.Red : Color.Black;
                }   
            }
        }

        /// <summary>
        /// Stack-layout variant of ConfigureSpecialButtons. Buttons are simply appended, so there
        /// is no row, column or capacity limit.
        /// </summary>
        private void ConfigureSpecialButtonsInColumn(DrivableVM drivable, StackLayout holder, int currentDriveChan)
        {
            holder.Children.Clear();
            if (drivable.SoundScheduleUId != null)
            {
                // The sound part here always uses channel 1's state dictionary, remote sound
                // service and click handler, whatever currentDriveChan is.
                _specialButtonsStates.Clear();
                foreach (ManualScheduledSoundInitiator initiator in
                    _localSoundService.GetManualInitiators(drivable.SoundScheduleUId))
                {
                    // special case
                    // add a special sound button
                    var button = new Button
                    {
                        Text = initiator.InitiatorName, 
                        CommandParameter = initiator.RefVariableGuid0, 
                        BindingContext = BindingContext
                    };
                    button.Clicked += OnInitiator1ButtonClicked;
                    button.SetBinding(Button.FontSizeProperty, new Binding { Path = "SmallFontSize" });

                    holder.Children.Add(button);
                    _specialButtonsStates.Add(initiator.RefVariableGuid0, new SpecialButtonState{ManualInitiator = initiator, State = false});
                    _remoteSoundService1.ManualInitiate(initiator.RefVariableGuid0, false);
                }
            }

            if (drivable.DccConfigGuid != Guid.Empty)
            {
                // Special buttons - DCC
                foreach (var dccConfig in _configFileManager.GetManualInitiators(drivable.DccConfigGuid))
                {
                    var button = new Button
                    {
                        Text = dccConfig.DisplayName, 
                        CommandParameter = dccConfig.DccFunction.ToString(), 
                        Margin = new Thickness(0)
                    };

                    button.BindingContext = BindingContext;
                    button.SetBinding(Button.FontSizeProperty, new Binding {Path = "SmallFontSize"});
                    switch (currentDriveChan)
                    {
                        case 1:
                            button.Pressed += Button_Pressed1;
                            button.Released += Button_Released1;
                            break;
                        case 2:
                            button.Pressed += Button_Pressed2;
                            button.Released += Button_Released2;
                            break;
                    }
                    holder.Children.Add(button);
                }
            }
            // The channel 1 scroll is shown only when at least one button was added, and this
            // holds whichever channel was passed in.
            SpecialButtonsScroll1.IsVisible = holder.Children.Any();
        }
        
        /// <summary>
        /// Turns the button red at once, before checking the parameter. Only the strings "0" to
        /// "29" reach SendDccFunc; any other value just leaves the button red.
        /// </summary>
        private void Button_Pressed1(object sender, EventArgs e)
        {
            (sender as Button).TextColor = Color.Red;
            string funcNbStr = (sender as Button).CommandParameter as string;
            switch (funcNbStr)
            {
                case "0":
                case "1":
                case "2":
                case "3":
                case "4":
                case "5":
                case "6":
                case "7":
                case "8":
                case "9":
                case "10":
                case "11":
                case "12":
                case "13":
                case "14":
                case "15":
                case "16":
                case "17":
                case "18":
                case "19":
                case "20":
                case "21":
                case "22":
                case "23":
                case "24":
                case "25":
                case "26":
                case "27":
                case "28":
                case "29":
                    // For a consist the command carries its lead loco; for a single drivable it
                    // carries null.
                    if(int.TryParse(funcNbStr, out int funcNb))
                        _locoService1?.SendDccFunc(funcNb, true, _currentDrivable1 is ConsistVM vm ? vm.LeadLoco : null);
                    break;
            }
        }
        
        /// <summary>
        /// On release, the function is sent with false. The button's colour comes from
        /// SendDccFunc's returned bool, so a function reported as still on stays red. A null
        /// service gives false, which paints the button black.
        /// </summary>
        private void Button_Released1(object sender, EventArgs e)
        {
            var b = sender as Button;
            string funcNbStr = b.CommandParameter as string;
            switch (funcNbStr)
            {
                case "0":
                case "1":
                case "2":
                case "3":
                case "4":
                case "5":
                case "6":
                case "7":
                case "8":
                case "9":
                case "10":
                case "11":
                case "12":
                case "13":
                case "14":
                case "15":
                case "16":
                case "17":
                case "18":
                case "19":
                case "20":
                case "21":
                case "22":
                case "23":
                case "24":
                case "25":
                case "26":
                case "27":
                case "28":
                case "29":
                    if (int.TryParse(funcNbStr, out int funcNb))
                    {
                        bool funcStatus = _locoService1?.SendDccFunc(funcNb, false, _currentDrivable1 is ConsistVM vm ? vm.LeadLoco : null) ?? false;
                        b.TextColor = funcStatus ? Color.Red : Color.Black;
                    }
                    break;
            }
        }
        /// <summary>
        /// Unlike Button_Pressed1, the colour is not changed on press; the button's colour is set
        /// only by Button_Released2.
        /// </summary>
        private void Button_Pressed2(object sender, EventArgs e)
        {
            var funcNbStr = (sender as Button).CommandParameter as string;
            switch (funcNbStr)
            {
                case "0":
                case "1":
                case "2":
                case "3":
                case "4":
                case "5":
                case "6":
                case "7":
                case "8":
                case "9":
                case "10":
                case "11":
                case "12":
                case "13":
                case "14":
                case "15":
                case "16":
                case "17":
                case "18":
                case "19":
                case "20":
                case "21":
                case "22":
                case "23":
                case "24":
                case "25":
                case "26":
                case "27":
                case "28":
                case "29":
                    if (int.TryParse(funcNbStr, out int funcNb))
                        _locoService2?.SendDccFunc(funcNb, true, _currentDrivable2 is ConsistVM vm ? vm.LeadLoco : null);
                    break;
            }
        }
        
        /// <summary>
        /// Channel 2 counterpart of Button_Released1, using _locoService2 and _currentDrivable2.
        /// </summary>
        private void Button_Released2(object sender, EventArgs e)
        {
            var b = sender as Button;
            string funcNbStr = b.CommandParameter as string; //function number
            switch (funcNbStr)
            {
                case "0":
                case "1":
                case "2":
                case "3":
                case "4":
                case "5":
                case "6":
                case "7":
                case "8":
                case "9":
                case "10":
                case "11":
                case "12":
                case "13":
                case "14":
                case "15":
                case "16":
                case "17":
                case "18":
                case "19":
                case "20":
                case "21":
                case "22":
                case "23":
                case "24":
                case "25":
                case "26":
                case "27":
                case "28":
                case "29":
                    if (int.TryParse(funcNbStr, out int funcNb))
                    {
                        bool funcStatus = _locoService2?.SendDccFunc(funcNb, false, _currentDrivable2 is ConsistVM vm ? vm.LeadLoco : null) ?? false;
                        b.TextColor = funcStatus ? Color.Red : Color.Black;
                    }
                    break;
            }
        }

        // we look for the corresponding child by its GUID for the clicked Initiator
        private void OnInitiator1ButtonClicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            // The indexer throws KeyNotFoundException when the Guid is missing.
            // ConfigureSpecialButtons or the column variant must therefore have filled the
            // dictionary from the same schedule.
            SpecialButtonState state = _specialButtonsStates[(Guid) button.CommandParameter];
            // A PlayOnce initiator always sends true. Any other initiator toggles: State false
            // sends true and stores true, and the next click sends false and stores false.
            bool instantPlay = state.ManualInitiator.PlayOnce || !state.State;

            _remoteSoundService1.ManualInitiate((Guid) button.CommandParameter, instantPlay);
            state.State = instantPlay;
            
            // The local sound service is addressed by channel 1's stored schedule id and the
            // initiator's name, not by the Guid.
            _localSoundService.ManualInitiate(_drivable1SoundScheduleId, state.ManualInitiator.InitiatorName);
        }

        // As OnInitiator1ButtonClicked, for the sound buttons of channel 2.
        private void OnInitiator2ButtonClicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            // Looks up the channel 2 state dictionary, which ConfigureSpecialButtons fills for
            // channel 2.
            SpecialButtonState state = _specialButtonsStates2[(Guid) button.CommandParameter];
            bool instantPlay = state.ManualInitiator.PlayOnce || !state.State;

            _remoteSoundService2.ManualInitiate((Guid) button.CommandParameter, instantPlay);
            state.State = instantPlay;

            // Sound for channel 2 is keyed by _drivable2SoundScheduleId instead of channel 1's
            // schedule id.
            _localSoundService.ManualInitiate(_drivable2SoundScheduleId, state.ManualInitiator.InitiatorName);
        }
    }
}
