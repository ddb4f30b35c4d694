/*
 * Builds and runs the main page's flyout panels: the capability buttons and grid, the manual sound
 * list and the DCC function keypad. Category buttons set _selectedCapabilityCategoryId, pass it to
 * _layoutService and rebuild the grid through ConfigureCapabilityGrid. That method stores each
 * row's Entry and Label on its view model, so the edit handlers can find and toggle them later.
 * The Focused handlers set _editCapability, and the Unfocused handlers then save and send it, so a
 * focus must come before its unfocus. Sounds load on a background thread and their buttons are
 * built on the main thread.
 */
using Contract;
using Contract.Model;
using System;
using System.Linq;
using Xamarin.Forms;

namespace LocoOperator
{
	public partial class MainPage
	{
		void ConfigureCapabilityButtons()
		{
			// Children are cleared so repeated calls do not stack buttons, but ColumnDefinitions
			// are kept, so columns added below for categories stay and are reused next time.
			CapabilityButtonsGrid.Children.Clear();
			var btnEdit = new Button { Text = "Edit", Margin = 0 };
			// The binding's Source is the BindingContext at the moment of this call, so font sizes
			// follow SmallFontSize on that object only.
			btnEdit.SetBinding(Button.FontSizeProperty, new Binding { Source = BindingContext, Path = "SmallFontSize", Mode = BindingMode.OneWay });
			btnEdit.SetValue(Grid.ColumnProperty, 0);
			btnEdit.SetValue(Grid.RowProperty, 0);
			btnEdit.Clicked += EditAllButton_Clicked;
			CapabilityButtonsGrid.Children.Add(btnEdit);

			var btnMoreLess = new Button { Text = "Less", Margin = 0 };
			btnMoreLess.SetBinding(Button.FontSizeProperty, new Binding { Source = BindingContext, Path = "SmallFontSize", Mode = BindingMode.OneWay });
			btnMoreLess.SetValue(Grid.ColumnProperty, 1);
			btnMoreLess.SetValue(Grid.RowProperty, 0);
			btnMoreLess.Clicked += MoreLessButton_Clicked;
			// Kept in a field so the button can be reached outside this method.
			MoreLessButton = btnMoreLess;
			CapabilityButtonsGrid.Children.Add(btnMoreLess);

			var btnClear = new Button { Text = "Clear", Margin = 0 };
			btnClear.SetBinding(Button.FontSizeProperty, new Binding { Source = BindingContext, Path = "SmallFontSize", Mode = BindingMode.OneWay });
			btnClear.SetValue(Grid.ColumnProperty, 2);
			btnClear.SetValue(Grid.RowProperty, 0);
			btnClear.Clicked += ClearButton_Clicked;
			CapabilityButtonsGrid.Children.Add(btnClear);

			var btnShowLabel = new Label { Text = "Show", Margin = 0, HorizontalOptions = LayoutOptions.Center , VerticalOptions = LayoutOptions.Center };
			btnShowLabel.SetBinding(Label.FontSizeProperty, new Binding { Source = BindingContext, Path = "MediumFontSize", Mode = BindingMode.OneWay });
			// The Show label and the All button share _auxButtonRow, in _auxLabelColumn and the
			// column after it.
			btnShowLabel.SetValue(Grid.ColumnProperty, _auxLabelColumn);
			btnShowLabel.SetValue(Grid.RowProperty, _auxButtonRow);
			CapabilityButtonsGrid.Children.Add(btnShowLabel);

			var btnShowAll = new Button { Text = "All", Margin = 0 };
			btnShowAll.SetBinding(Button.FontSizeProperty, new Binding { Source = BindingContext, Path = "SmallFontSize", Mode = BindingMode.OneWay });
			btnShowAll.SetValue(Grid.ColumnProperty, _auxLabelColumn + 1);
			btnShowAll.SetValue(Grid.RowProperty, _auxButtonRow);
			btnShowAll.Clicked += OnShowAll_Clicked;
			CapabilityButtonsGrid.Children.Add(btnShowAll);

			_layoutCapabilityCategories = _repository.GetCapabilityCategories();
			// Category buttons start at _auxButtonStartColumn and take one column each. A star
			// column is appended whenever col reaches the column count. For example, with 5
			// columns, a start of 3 and 4 categories, columns 3 and 4 already exist and columns 5
			// and 6 are added.
			int col = _auxButtonStartColumn;
			foreach (var lcc in _layoutCapabilityCategories)
			{
				if (col >= CapabilityButtonsGrid.ColumnDefinitions.Count())
				{
					CapabilityButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				}
				var btnCat = new Button { Text = lcc.CapabilityCategoryName, Margin = 0 };
				btnCat.SetBinding(Button.FontSizeProperty, new Binding { Source = BindingContext, Path = "SmallFontSize", Mode = BindingMode.OneWay });
				btnCat.SetValue(Grid.ColumnProperty, col);
				btnCat.SetValue(Grid.RowProperty, _auxButtonRow);
				// The category id carried here is cast back to int in
				// CapabilityCategoryButton_Clicked.
				btnCat.CommandParameter = lcc.CapabilityCategoryId;
				btnCat.Clicked += CapabilityCategoryButton_Clicked;
				CapabilityButtonsGrid.Children.Add(btnCat);
				col += 1;
			}
		}

		void ConfigureCapabilityGrid()
		{
			LayoutControlGrid.Children.Clear();
			// Rows and children are rebuilt on each call, while the column definitions stay as
			// they are.
			LayoutControlGrid.RowDefinitions.Clear();
			int row = 0;
			// A selected id of 0 disables the filter, so every capability is shown.
			foreach(var lc in _layoutCapabilities.Where(lcb => lcb.CapabilityCategoryId == _selectedCapabilityCategoryId || _selectedCapabilityCategoryId == 0))
			{
				var rowDef = new RowDefinition { Height = new GridLength( 40, GridUnitType.Absolute) };
				LayoutControlGrid.RowDefinitions.Add(rowDef);
				// The Entry starts hidden and shares column 0 with the Label. Edit mode swaps
				// their visibility.
				var nameEntry = new Entry { Text = lc.CapabilityName, IsVisible = false, VerticalOptions = LayoutOptions.Center, Margin = 0 };
				nameEntry.SetValue(Grid.RowProperty, row);
				nameEntry.SetValue(Grid.ColumnProperty, 0);
				nameEntry.SetBinding(Entry.FontSizeProperty, new Binding { Source = BindingContext, Path = "SmallFontSize", Mode = BindingMode.OneWay });
				nameEntry.Focused += NameEntry_Focused;
				nameEntry.Unfocused += NameEntry_Unfocused;
				// Storing the Entry lets NameEntry_Focused find this capability by comparing
				// references.
				lc.EditEntry = nameEntry;
				LayoutControlGrid.Children.Add(nameEntry);

				var label = new Label { Text = lc.CapabilityName, IsVisible = true, VerticalOptions = LayoutOptions.Center, Margin = 0 };
				label.SetValue(Grid.RowProperty, row);
				label.SetBinding(Label.FontSizeProperty, new Binding { Source = BindingContext, Path = "SmallFontSize", Mode = BindingMode.OneWay });
				label.SetValue(Grid.ColumnProperty, 0);
				lc.EditLabel = label;
				LayoutControlGrid.Children.Add(label);

				int col = 1;
				foreach(var att in lc.Attributes)
				{
					var btnAtt = new Button { Text = att.RawValue, Margin = 0};
					// RawValue is only the starting text, since this binding replaces it with
					// ValueState.
					btnAtt.SetBinding(Button.TextProperty, new Binding { Source = att, Path = "ValueState", Mode = BindingMode.OneWay });
					// Button_Clicked sets IsAvailable to false, which disables the button through
					// this binding.
					btnAtt.SetBinding(IsEnabledProperty, new Binding { Source = att, Path = "IsAvailable", Mode = BindingMode.OneWay });
					btnAtt.SetBinding(Button.FontSizeProperty, new Binding { Source = BindingContext, Path = "SmallFontSize", Mode = BindingMode.OneWay });
					btnAtt.SetValue(Grid.RowProperty, row);
					btnAtt.SetValue(Grid.ColumnProperty, col);
					// The attribute rides on the button so Button_Clicked can reach its states and
					// its capability.
					btnAtt.CommandParameter = att;
					btnAtt.Clicked += Button_Clicked;
					LayoutControlGrid.Children.Add(btnAtt);
					col++;
				}
				row++;
			}
			// The service gets the same list instance after every rebuild.
			_layoutService.LayoutCapabilities = _layoutCapabilities;
			CapabilitiesView.IsVisible = true;
			LoadingCapabilities.IsVisible = false;
		}

		void CapabilityCategoryButton_Clicked(object sender, EventArgs e)
		{
			var btn = sender as Button;
			_selectedCapabilityCategoryId = (int)btn.CommandParameter;
			_layoutService.CapabilityCategory = _selectedCapabilityCategoryId;
			ConfigureCapabilityGrid();
		}

		void OnShowAll_Clicked(object sender, EventArgs e)
		{
			_selectedCapabilityCategoryId = 0;
			_layoutService.CapabilityCategory = _selectedCapabilityCategoryId;
			ConfigureCapabilityGrid();
		}

		void NameEntry_Focused(object sender, Xamarin.Forms.FocusEventArgs e)
		{
			var entry = sender as Entry;
			// The sender must be an Entry created by ConfigureCapabilityGrid, because First needs
			// a matching EditEntry.
			_editCapability = _layoutCapabilities.First(lc => lc.EditEntry == entry);
		}

		void DccAddrEntry_Focused(object sender, Xamarin.Forms.FocusEventArgs e)
		{
			var entry = sender as Entry;
			_editCapability = _layoutCapabilities.First(lc => lc.EditDccAddrEntry == entry);
		}

		void EditButton_Clicked(object sender, EventArgs e)
		{
			// The button's CommandParameter must hold a ControllableLayoutCapabilityVM that
			// already has EditEntry and EditLabel set.
			var lc = (sender as Button).CommandParameter as ControllableLayoutCapabilityVM;
			var entry = lc.EditEntry as Entry;
			var label = lc.EditLabel;
			entry.IsVisible = true;
			label.IsVisible = false;
			_editCapability = lc;
		}

		void EditAllButton_Clicked(object sender, EventArgs e)
		{
			var btn = sender as Button;
			// One button toggles edit mode on and off, and its text shows the action the next
			// press will take.
			_editingLayout = !_editingLayout;
			btn.Text = _editingLayout ? "Done" : "Edit";
			foreach(var lc in _layoutCapabilities)
			{
				var entry = lc.EditEntry as Entry;
				var label = lc.EditLabel;
				entry.IsVisible = _editingLayout;
				label.IsVisible = !_editingLayout;
				// DCC address controls are switched only for capabilities whose Product contains
				// "WFD", and only when both controls exist.
				if( lc.Product.Contains("WFD"))
				{
					var dccEntry = lc.EditDccAddrEntry;
					var dccLabel = lc.EditDccAddrLabel;
					if (dccEntry != null && dccLabel != null)
					{
						dccEntry.IsVisible = _editingLayout;
						dccLabel.IsVisible = !_editingLayout;
					}
				}
			}
		}

		void NameEntry_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e)
		{
			var entry = sender as Entry;
			// One chained assignment writes the entry text into CapabilityName and into the label
			// before saving and sending.
			_editCapability.EditLabel.Text = _editCapability.CapabilityName = entry.Text;
			_repository.SaveLayoutCapability(_editCapability);
			_layoutService.SendName(_editCapability);
		}


		void DccAddrEntry_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e)
		{
			var entry = sender as Entry;
			var label = _editCapability.EditDccAddrLabel;
			int dccAddr = 0;
			// If the text is not an integer, DccAddr, the label, the repository and the service
			// are all left as they were.
			if (int.TryParse(entry.Text, out dccAddr))
			{
				_editCapability.DccAddr = dccAddr;
				label.Text = dccAddr.ToString();
				_repository.SaveLayoutCapability(_editCapability);
				_layoutService.SendDccAddr(_editCapability);
			}
		}

		void Button_Clicked(object sender, EventArgs e)
		{
			var btn = sender as Button;
			var attribute = btn.CommandParameter as LayoutCapabilityAttributeVM;
			// Every attribute button of the same capability is disabled through its IsAvailable
			// binding before the new value is sent.
			foreach(var att in attribute.LayoutCapability.Attributes)
			{
				att.IsAvailable = false;
			}
			// Attribute states form a chain. The current RawValue picks a state, and that state's
			// next-state id picks the new value. For example, RawValue "A" matches a state with
			// next id 2, and state 2's raw value "B" becomes RawValue and is sent. If either
			// lookup fails, nothing is sent.
			var state = attribute.States.FirstOrDefault(st => st.AttributeRawValue == attribute.RawValue);
			if (state != null)
			{
				int nextStateId = state.CapabilityTypeAttributeNextStateId;
				var nextState = attribute.States.FirstOrDefault(st => st.CapabilityTypeAttributeStateId == nextStateId);
				if (nextState != null)
				{
					attribute.RawValue = nextState.AttributeRawValue;
					_layoutService.SendAttribute(attribute);
				}
			}
		}
		#region sounds

		void ToggleSoundVisibility(object sender, EventArgs e)
		{
			_soundVisible = !_soundVisible;
			if (_soundVisible)
			{
				FlyoutControlGrid.IsVisible = false;
				SoundGrid.IsVisible = true;
				SoundControlScroll.IsVisible = true;
				SoundGrid.InputTransparent = false;
				SoundButtonsGrid.InputTransparent = false;
				FlyoutContentGrid.InputTransparent = true;
				// The sound grid spans 5 rows when _moreLayoutCapabilities is true, otherwise 2.
				SoundGrid.SetValue( Grid.RowSpanProperty,  (_moreLayoutCapabilities ? 5 : 2 ));

				// A null list means the sounds have not been loaded yet. The loading indicator
				// shows while a pool thread loads them.
				if (_manualScheduledSounds == null)
				{
					SoundView.IsVisible = false;
					LoadingSoundCapabilities.IsVisible = true;
					System.Threading.Tasks.Task.Run(() => { LoadManualScheduledSounds(); });
				}

			}
			else
			{
				FlyoutControlGrid.IsVisible = true;
				SoundGrid.IsVisible = false;
				SoundControlScroll.IsVisible = false;
				SoundGrid.InputTransparent = true;
				SoundButtonsGrid.InputTransparent = true;
			}

		}

		void LoadManualScheduledSounds()
		{
			// The list is assigned first, so toggling again during a load does not start a second
			// load.
			_manualScheduledSounds = new ManualScheduledSoundListVM();
			// Without an operating network the list stays empty, but the button grid is still
			// built.
			if (_operatingNetwork != null)
			{
				_manualScheduledSounds.Clear();	
				foreach (var mss in this._repository.GetManualScheduledSounds(_operatingNetwork.SSID))
				{
					this._manualScheduledSounds.Add(mss);
					// Each loaded sound starts with State false, and the service is given that
					// false state.
					mss.State = false;
					this._remoteSoundService3.ManualInitiate(mss, false);
				}
			}

			// The grid is built through the main thread because this method runs on a pool thread.
			Device.BeginInvokeOnMainThread(() =>
			{
				ConfigureSoundButtonsGrid();
			});
		}

		void ConfigureSoundButtonsGrid()
		{
			SoundButtonsGrid.Children.Clear();
			SoundButtonsGrid.RowDefinitions.Clear();
			int row = 0;
			foreach (var sound in _manualScheduledSounds)
			{
				var rowDef = new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) };
				SoundButtonsGrid.RowDefinitions.Add(rowDef);
				var btnSound = new Button { Text = sound.ManualSoundName, CommandParameter = sound, IsEnabled = true};
				// The post-increment gives each button its own row, starting at 0.
				btnSound.SetValue(Grid.RowProperty, row++);
				btnSound.Clicked += OnManualSoundButtonClicked;
				SoundButtonsGrid.Children.Add(btnSound);
			}
			SoundView.IsVisible = true;
			LoadingSoundCapabilities.IsVisible = false;
		}

		void OnManualSoundButtonClicked(object sender, EventArgs e)
		{
			var sound = (sender as Button)?.CommandParameter as ManualScheduledSoundVM;
			// PlayOnce sounds always send true. Other sounds flip between true and false on each
			// press.
			sound.State = sound.PlayOnce || !sound.State;
			this._remoteSoundService3.ManualInitiate(sound, sound.State);
		}
		#endregion

		void OnDcc1Clicked(object sender, EventArgs e)
		{
			// Dcc1 toggles the panel: it uses _locoService1 when opening and clears the service
			// when closing.
			_dccLocoService = !DccView.IsVisible ? this._locoService1 : null;
			ShowDCCPanel( !DccView.IsVisible);
			SetSpecialButtonsColors(SpecialButtons1, _locoService1);
		}

		void OnDcc2Clicked(object sender, EventArgs e)
		{
			// Dcc2 always opens the panel, using _locoService2.
			_dccLocoService = this._locoService2;
			ShowDCCPanel(true);
		}

		void OnDccViewExit(object sender, EventArgs e)
		{
			ExitDccView();
		}

		void ExitDccView()
		{
			_dccLocoService = null;
			ShowDCCPanel(false);
			SetSpecialButtonsColors(SpecialButtons1, _locoService1);
		}

		void ShowDCCPanel(bool dccVisible)
		{
			SpeedoView.IsVisible = !dccVisible;
			Dcc1.Text = dccVisible ? "Exit" : "Keys";
			DccView.IsVisible = dccVisible;
			// Every show or hide resets the mode to Normal, _dccAddrs to 1, both number fields,
			// and _dccAdrData.
			this._dCCMode = DccMode.Normal;
			SetDCCColors();
			this._dccAddrs = 1;
			DccNumber1.Text = DccNumber2.Text = string.Empty;
			_dccAdrData = MainPage.AddrsData.Addrs;
		}

		void OnDccFuncPressed(object sender, EventArgs e)
		{
			var cmd = (sender as Button).CommandParameter as string;
			switch (cmd)
			{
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
					int Fn;
					// Only the digit cases reach here, so parsing always succeeds.
					if (int.TryParse(cmd, out Fn))
					{
						// The mode adds an offset to the key: key 3 sends function 3 in Normal, 13
						// in F10 and 23 in F20. With no service selected, nothing is sent.
						if (_dCCMode == DccMode.Normal) { _dccLocoService?.SendDccFunc(Fn, true, null); }
						if (_dCCMode == DccMode.F10) { _dccLocoService?.SendDccFunc(Fn + 10, true, null); }
						if (_dCCMode == DccMode.F20) { _dccLocoService?.SendDccFunc(Fn + 20, true, null); }
					}
					break;
			}
		}

		void OnDccFuncReleased(object sender, EventArgs e)
		{
			var cmd = (sender as Button).CommandParameter as string;
			switch (cmd)
			{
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
					int Fn;
					if (int.TryParse(cmd, out Fn))
					{
						// A release sends false only in Normal mode. In F10 and F20 modes only the
						// colors are refreshed.
						if (_dCCMode == DccMode.Normal) { _dccLocoService?.SendDccFunc(Fn, false, null); }
					}
					SetDCCColors();
					break;
			}
		}

	}
}
