/*
 * Presents the Sberbank pinpad settings screen: the constructor resolves a
 * SberbankSettingsViewModel from the account context, loading binds labels and subscriptions and
 * starts the view model, and unloading disposes the bindings and stops it. Each picker row opens a
 * RadioDialog inside MainContainerGrid, tagged with one of the tag constants, and
 * OnRadioDialogResult routes the chosen index back to the matching view-model property by that
 * tag. The copy switch is bound two-way to PrintBankCheckCopy, and it decides together with the
 * checks count whether the cut-method row is shown. Confirm dialogs and the close request come
 * from the view model as observable streams.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Fiscal.Atol10.Windows;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Helpers.PreviewTextBox;

namespace Cydevel.Wpf.Features.Settings
{
	public partial class SberbankPreferencesControl : UserControl, 
		RadioDialog.IOnRadioDialogResultListener, 
		ConfirmDialog.IOnConfirmDialogResultListener
	{
		/// <summary>
		/// Holds every subscription made in BindViewModel, and OnUnloaded disposes it.
		/// </summary>
		private readonly Cydevel.Core.Helpers.Mvvm.Disposable _binds = new Cydevel.Core.Helpers.Mvvm.Disposable();
		private SberbankSettingsViewModel _viewModel;
		/// <summary>
		/// Matches any run of non-digit characters, so a match means the text is not purely
		/// numeric.
		/// </summary>
		private Regex _regexForNumbers;
		/// <summary>
		/// OnRadioDialogResult switches on these tag values, so each of the four must stay
		/// distinct.
		/// </summary>
		private const string _singleChoiseComPortDialogTag = "_singleChoiseComPortDialogTag";
		private const string _singleChoiseBaudRateDialogTag = "_singleChoiseBaudRateDialogTag";
		private const string _singleChoiseChecksCountDialogTag = "_singleChoiseChecksCountDialogTag";
		private const string _singleChoiseWayToCutCheckDialogTag = "_singleChoiseWayToCutCheckDialogTag";

		/// <summary>
		/// Raised when the view model emits CloseRequested; the owner of the control is expected to
		/// subscribe to it.
		/// </summary>
		public Action SberbankSettingsControlClosed;
		
		public SberbankPreferencesControl (AccountContext accountContext)
		{
			// The view model command lifecycle runs in order: CreateCommand here, StartCommand on
			// load, StopCommand on unload.
			_viewModel = accountContext.Resolver.Resolve<SberbankSettingsViewModel>();
			InitializeComponent();
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
			_viewModel.CreateCommand();
			_regexForNumbers = new Regex("[^0-9]+");
		}
		
		private void OnLoaded (object sender, RoutedEventArgs e)
		{
			// Binding runs before StartCommand, so the subscriptions already exist when the view
			// model starts.
			BindViewModel();
			ShowScreensEditText.PreviewTextChanged += OnNumberFieldTextChanged;
			NewProtocolEditText.PreviewTextChanged += OnNumberFieldTextChanged;
			_viewModel.StartCommand();
		}

		private void BindViewModel ()
		{
			ToolBarTitle.Content = CommonResources.sberbank_preferences_title;
			ComPortTitle.Text = _viewModel.SelectComPortTitle;
			SpeedTitle.Text = _viewModel.SelectBaudRateTitle;
			PinpadCheckCountTitle.Text = _viewModel.ChecksCountTitle;
			WayToCutChecksTitle.Text = _viewModel.WayToCutChecksTitle;
			PrintCheckCopyTitle.Text = CommonResources.sberbank_print_copy;

			// Each ReadOnlyProperty handler range-checks its selected index against its list and
			// shows empty text when the index is out of range; for example, a SelectedComPort of
			// -1, or one equal to ComPortsDevicesNames.Length, yields an empty subtitle. The copy
			// switch feeds PrintBankCheckCopy from both its Checked and its Unchecked events,
			// merged into one stream.
			Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
				.ReadOnlyProperty(nameof(_viewModel.SelectedComPort), _ =>
					ComPortSubtitle.Text = _viewModel.SelectedComPort >= 0 && _viewModel.SelectedComPort < _viewModel.ComPortsDevicesNames.Length
						? _viewModel.ComPortsDevicesNames[_viewModel.SelectedComPort]
						: string.Empty)
				.ReadOnlyProperty(nameof(_viewModel.SelectedBaudRate), _ =>
					SpeedSubtitle.Text = _viewModel.SelectedBaudRate >= 0 && _viewModel.SelectedBaudRate < _viewModel.BaudRates.Length
						? _viewModel.BaudRates[_viewModel.SelectedBaudRate].ToString()
						: string.Empty)
				.ReadOnlyProperty(nameof(_viewModel.SelectedPinpadChecksCount), _ =>
				{
					PinpadCheckCountSubtitle.Text = _viewModel.SelectedPinpadChecksCount >= 0 && _viewModel.SelectedPinpadChecksCount < _viewModel.PinpadChecksCounts.Length
						? _viewModel.PinpadChecksCounts[_viewModel.SelectedPinpadChecksCount]
						: string.Empty;
					// Same rule as a click on the copy switch: the cut-method row shows for two checks,
					// or for one check with its copy printed.
					WayToCutChecksGrid.Visibility = _viewModel.SelectedPinpadChecksCount == (int)SberbankPinpadChecksCount.Two || (_viewModel.SelectedPinpadChecksCount == (int)SberbankPinpadChecksCount.One && PrintCheckCopyToggleButton.IsChecked == true)
						? Visibility.Visible
						: Visibility.Collapsed;
				})
				.ReadOnlyProperty(nameof(_viewModel.SelectedWayToCutCheckCopyIndex), _ =>
					WayToCutChecksSubtitle.Text = _viewModel.SelectedWayToCutCheckCopyIndex >= 0 && _viewModel.SelectedWayToCutCheckCopyIndex < _viewModel.WaysToCutCheckCopy.Length
						? _viewModel.WaysToCutCheckCopy[_viewModel.SelectedWayToCutCheckCopyIndex]
						: string.Empty)
				.TwoWay(nameof(_viewModel.PrintBankCheckCopy),
					_ => PrintCheckCopyToggleButton.IsChecked = _viewModel.PrintBankCheckCopy,
					(RoutedEventArgs _) => _viewModel.PrintBankCheckCopy = PrintCheckCopyToggleButton.IsChecked == true,
					Observable.Merge(
							Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
								h => PrintCheckCopyToggleButton.Checked += h,
								h => PrintCheckCopyToggleButton.Checked -= h),
							Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
								h => PrintCheckCopyToggleButton.Unchecked += h,
								h => PrintCheckCopyToggleButton.Unchecked -= h))
						.Select(pattern => pattern.EventArgs))
				.Subscribe(_viewModel.ConfirmDialogRequested, ViewModelOnConfirmDialogRequested)
				.Subscribe(_viewModel.CloseRequested, ViewModelOnCloseRequested);
		}

		/// <summary>
		/// The dialog lives as a child of MainContainerGrid until OnDialogResult removes it.
		/// </summary>
		private void ViewModelOnConfirmDialogRequested(ConfirmDialogRequestedArgs args)
		{
			ConfirmDialog confirmDialog = new ConfirmDialog(args, this);
			MainContainerGrid.Children.Add(confirmDialog);
		}

		private void ViewModelOnCloseRequested()
		{
			// If nothing has subscribed, the close request is dropped silently.
			SberbankSettingsControlClosed?.Invoke();	
		}
		
		private void OnUnloaded (object sender, RoutedEventArgs e)
		{
			// Disposing the bindings first stops view-model updates from reaching controls that
			// are being torn down.
			_binds.Dispose();
			ShowScreensEditText.PreviewTextChanged -= OnNumberFieldTextChanged;
			NewProtocolEditText.PreviewTextChanged -= OnNumberFieldTextChanged;
			_viewModel.StopCommand();
		}

		private void OnNumberFieldTextChanged (object sender, PreviewTextChangedEventArgs e)
		{
			// Empty text is never flagged, so clearing the field is not treated as non-numeric
			// input.
			if (string.IsNullOrEmpty(e.Text))
			{
				e.Handled = false;
				return;
			}

			// Handled becomes true only when the text contains a non-digit: "12a" matches and sets
			// it, while "123" does not match and leaves it false.
			e.Handled = _regexForNumbers.IsMatch(e.Text);
		}
		
		private void BackButtonOnClick (object sender, RoutedEventArgs e)
		{
			_viewModel.CloseCommand();
		}

		private void SelectComPortOnClicked (object sender, RoutedEventArgs e)
		{
			// With no COM ports available, no dialog opens.
			if (_viewModel.ComPorts.Length == 0) return;

			SingleChoiseRequestedArgs requestedArgs = new SingleChoiseRequestedArgs
			(
				_singleChoiseComPortDialogTag,
				_viewModel.ComPortsDevicesNames, 
				_viewModel.SelectedComPort,
				_viewModel.SelectComPortTitle
			);

			// CloseOnClickAway lets a click outside the dialog dismiss it.
			RadioDialog radioDialog = new RadioDialog(requestedArgs, this){Dialog = {CloseOnClickAway = true}};
			MainContainerGrid.Children.Add(radioDialog);
		}
		
		private void SpeedOnClicked (object sender, RoutedEventArgs e)
		{
			// Baud rates are numbers, so they are turned into strings for display. The selected
			// index is passed on unchanged. Unlike the other pickers, this one opens without
			// checking for an empty list.
			SingleChoiseRequestedArgs requestedArgs = new SingleChoiseRequestedArgs
			(
				_singleChoiseBaudRateDialogTag,
				_viewModel.BaudRates.Select(x => x.ToString()).ToArray(), 
				_viewModel.SelectedBaudRate,
				_viewModel.SelectBaudRateTitle
			);

			RadioDialog radioDialog = new RadioDialog(requestedArgs, this){Dialog = {CloseOnClickAway = true}};
			MainContainerGrid.Children.Add(radioDialog);
		}
		
		public void OnRadioDialogResult(RadioDialog dialog, int which, string tag)
		{
			// The chosen index is stored as given in `which`. An unknown tag changes nothing, but
			// the dialog is still removed below.
			switch (tag)
			{
				case _singleChoiseBaudRateDialogTag:
					_viewModel.SelectedBaudRate = which;
					break;
				case _singleChoiseComPortDialogTag:
					_viewModel.SelectedComPort = which;
					break;
				case _singleChoiseChecksCountDialogTag:
					_viewModel.SelectedPinpadChecksCount = which;
					break;
				case _singleChoiseWayToCutCheckDialogTag:
					_viewModel.SelectedWayToCutCheckCopyIndex = which;
					break;
			}
			
			MainContainerGrid.Children.Remove(dialog);
		}
		
		private void ApplyButtonOnClick (object sender, RoutedEventArgs e)
		{
			_viewModel.ApplySettings();
		}

		/// <summary>
		/// The tag and the pressed button are ignored; every result just closes the dialog.
		/// </summary>
		public void OnDialogResult (ConfirmDialog dialog, string tag, DialogButton button)
		{
			MainContainerGrid.Children.Remove(dialog);
		}
		
		private void KeyboardButtonOnClick (object sender, RoutedEventArgs e)
		{
			// Opens the on-screen keyboard through the Atol Windows configurator.
			WindowsAtolConfigurator.StartKeyboard();
		}

		private void ChecksCountOnClicked (object sender, RoutedEventArgs e)
		{
			// An empty list of check counts means no dialog opens.
			if (_viewModel.PinpadChecksCounts.Length == 0) return;

			SingleChoiseRequestedArgs requestedArgs = new SingleChoiseRequestedArgs
			(
				_singleChoiseChecksCountDialogTag,
				_viewModel.PinpadChecksCounts, 
				_viewModel.SelectedPinpadChecksCount,
				_viewModel.ChecksCountTitle
			);

			RadioDialog radioDialog = new RadioDialog(requestedArgs, this){Dialog = {CloseOnClickAway = true}};
			MainContainerGrid.Children.Add(radioDialog);
		}
		
		private void PrintCheckCopyOnClicked (object sender, RoutedEventArgs e)
		{
			// Setting IsChecked raises Checked or Unchecked, which the two-way binding turns into
			// a new PrintBankCheckCopy value. Because IsChecked is nullable, a null value stays
			// null after negation.
			PrintCheckCopyToggleButton.IsChecked = !PrintCheckCopyToggleButton.IsChecked;
			// The cut-method row shows when the selected checks count is Two, or when it is One
			// and the copy switch is on.
			WayToCutChecksGrid.Visibility =  _viewModel.SelectedPinpadChecksCount == (int)SberbankPinpadChecksCount.Two || (_viewModel.SelectedPinpadChecksCount == (int)SberbankPinpadChecksCount.One && PrintCheckCopyToggleButton.IsChecked == true)
				? Visibility.Visible
				: Visibility.Collapsed;
		}
		
		private void PrintCheckCopyToggleButtonOnClicked (object sender, RoutedEventArgs e)
		{
			// Marks the routed click as handled so it stops travelling further up the element
			// tree. Visibility here uses the state the toggle already has after its own click. For
			// example, a count of One with the copy off collapses the row, while Two shows it
			// whatever the switch says.
			e.Handled = true;
			WayToCutChecksGrid.Visibility =  _viewModel.SelectedPinpadChecksCount == (int)SberbankPinpadChecksCount.Two || (_viewModel.SelectedPinpadChecksCount == (int)SberbankPinpadChecksCount.One && PrintCheckCopyToggleButton.IsChecked == true)
				? Visibility.Visible
				: Visibility.Collapsed;
		}
		
		private void WayToCutChecksOnClicked (object sender, RoutedEventArgs e)
		{
			// With no cut methods defined, no dialog opens.
			if (_viewModel.WaysToCutCheckCopy.Length == 0) return;

			SingleChoiseRequestedArgs requestedArgs = new SingleChoiseRequestedArgs
			(
				_singleChoiseWayToCutCheckDialogTag,
				_viewModel.WaysToCutCheckCopy, 
				_viewModel.SelectedWayToCutCheckCopyIndex,
				_viewModel.WayToCutChecksTitle
			);

			RadioDialog radioDialog = new RadioDialog(requestedArgs, this){Dialog = {CloseOnClickAway = true}};
			MainContainerGrid.Children.Add(radioDialog);
		}
	}
}
