/*
 * Edits UCS pinpad settings: the COM port, the number of pinpad checks, whether a bank check copy
 * is printed and how the copy is cut. The view model is created in the constructor, started on
 * Loaded after binding, and stopped on Unloaded after the bindings are disposed. Each selectable
 * row opens a RadioDialog tagged with a constant, and OnRadioDialogResult routes the picked index
 * back to the matching view-model property, whose binding refreshes the subtitle. Confirm dialogs
 * requested by the view model are shown in MainContainerGrid and removed on any result, and
 * CloseRequested is forwarded as UcsSettingsControlClosed.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using MaterialDesignThemes.Wpf;

namespace Cydevel.Wpf.Features.Settings
{
    public partial class UcsPreferencesControl : RadioDialog.IOnRadioDialogResultListener, ConfirmDialog.IOnConfirmDialogResultListener
    {
        /// <summary>
        /// Raised only from the view model's CloseRequested subscription, so the Back button
        /// reaches the host through the view model.
        /// </summary>
        public Action UcsSettingsControlClosed;

        private readonly Disposable _binds = new Disposable();
        private UcsSettingsViewModel _viewModel;

        /// <summary>
        /// These tags tell OnRadioDialogResult which dialog answered. They must stay distinct and
        /// constant because they serve as switch case labels.
        /// </summary>
        private const string _singleChoiseComPortDialogTag = "_singleChoiseComPortDialogTag";
        private const string _singleChoiseChecksCountDialogTag = "_singleChoiseChecksCountDialogTag";
        private const string _singleChoiseWayToCutCheckDialogTag = "_singleChoiseWayToCutCheckDialogTag";
        
        #region Конструктор

        public UcsPreferencesControl(AccountContext accountContext)
        {
            _viewModel = accountContext.Resolver.Resolve<UcsSettingsViewModel>();
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // CreateCommand runs once per control instance, while StartCommand and StopCommand
            // pair with each Loaded and Unloaded.
            _viewModel.CreateCommand();
        }

        #endregion


        #region Lifecycle

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            BindViewModel();
            _viewModel.StartCommand();
        }

        private void BindViewModel()
        {
            ToolBarTitle.Content = CommonResources.ucs_preferences_title;
            // Titles are set once here, not bound, so later title changes in the view model do not
            // reach the view.
            ComPortTitle.Text = _viewModel.SelectComPortTitle;
            PinpadCheckCountTitle.Text = _viewModel.ChecksCountTitle;
            PrintCheckCopyTitle.Text = CommonResources.ucs_check_copy;
            WayToCutChecksTitle.Text = _viewModel.WayToCutChecksTitle;

            // Each ReadOnlyProperty maps a selected index to its display text. An index inside the
            // array picks that entry, and anything else, such as -1, shows an empty string. For
            // example, SelectedComPort 2 with three device names shows the third name.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.SelectedComPort), _ =>
                    ComPortSubtitle.Text = _viewModel.SelectedComPort >= 0 && _viewModel.SelectedComPort < _viewModel.ComPortsDevicesNames.Length
                        ? _viewModel.ComPortsDevicesNames[_viewModel.SelectedComPort]
                        : string.Empty)
                .ReadOnlyProperty(nameof(_viewModel.SelectedPinpadChecksCount), _ =>
                {
                    PinpadCheckCountSubtitle.Text = _viewModel.SelectedPinpadChecksCount >= 0 && _viewModel.SelectedPinpadChecksCount < _viewModel.PinpadChecksCounts.Length
                        ? _viewModel.PinpadChecksCounts[_viewModel.SelectedPinpadChecksCount]
                        : string.Empty;
                    // Reads the toggle state directly, so this runs only on count changes; toggle
                    // clicks recompute the same rule in PrintCheckCopyOnClicked.
                    WayToCutChecksGrid.Visibility = _viewModel.SelectedPinpadChecksCount == (int)UcsPinpadChecksCount.Two || (_viewModel.SelectedPinpadChecksCount == (int)UcsPinpadChecksCount.One && PrintCheckCopyToggleButton.IsChecked == true)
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

        private void ViewModelOnCloseRequested()
        {
            UcsSettingsControlClosed?.Invoke();
        }

        /// <summary>
        /// The dialog reports back through OnDialogResult, which takes it out of the grid again.
        /// </summary>
        private void ViewModelOnConfirmDialogRequested(ConfirmDialogRequestedArgs args)
        {
            ConfirmDialog dialog = new ConfirmDialog(args, this);
            MainContainerGrid.Children.Add(dialog);
        }


        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _binds.Dispose();
            _viewModel.StopCommand();
        }

        #endregion

        #region Click обработчики

        private void BackButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Closing is left to the view model; this control reacts only when CloseRequested
            // fires.
            _viewModel.CloseCommand();
        }

        private void ApplyButtonOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.ApplySettings();
        }

        private void KeyboardButtonOnClick(object sender, RoutedEventArgs e)
        {
             // global:: makes Fiscal resolve from the root namespace rather than from a Fiscal
             // namespace nested under Cydevel.
             global::Fiscal.Atol10.Windows.WindowsAtolConfigurator.StartKeyboard();
        }

        private void SelectComPortOnClicked(object sender, RoutedEventArgs e)
        {
            // With no ports there is nothing to pick, so no dialog opens. Otherwise the dialog
            // gets ComPortsDevicesNames and the current index as its selection.
            if (_viewModel.ComPorts.Length == 0)
            {
                return;
            }

            var dialogArgs = new SingleChoiseRequestedArgs(
                _singleChoiseComPortDialogTag,
                _viewModel.ComPortsDevicesNames,
                _viewModel.SelectedComPort,
                _viewModel.SelectComPortTitle);
            // The nested initializer sets CloseOnClickAway on the dialog's existing Dialog object
            // instead of replacing it. The dialog is then added to MainContainerGrid, and
            // OnRadioDialogResult removes it from there.
            RadioDialog dialog = new RadioDialog(dialogArgs, this) {Dialog = {CloseOnClickAway = true}};
            MainContainerGrid.Children.Add(dialog);
        }

        private void ChecksCountOnClicked(object sender, RoutedEventArgs e)
        {
            if (_viewModel.PinpadChecksCounts.Length == 0)
            {
                return;
            }
            var dialogArgs = new SingleChoiseRequestedArgs(
                _singleChoiseChecksCountDialogTag,
                _viewModel.PinpadChecksCounts,
                _viewModel.SelectedPinpadChecksCount,
                _viewModel.ChecksCountTitle);
            RadioDialog dialog = new RadioDialog(dialogArgs, this) {Dialog = {CloseOnClickAway = true}};
            MainContainerGrid.Children.Add(dialog);
        }

        private void PrintCheckCopyOnClicked(object sender, RoutedEventArgs e)
        {
            // Flipping IsChecked raises Checked or Unchecked, which the TwoWay binding turns into
            // a PrintBankCheckCopy update. A null state stays null under the lifted ! operator.
            PrintCheckCopyToggleButton.IsChecked = !PrintCheckCopyToggleButton.IsChecked;
            // SelectedPinpadChecksCount holds the index picked in the radio dialog, not a count.
            // Two always shows the cut row, One shows it only while the copy toggle is on,
            // and any other index hides it.
            WayToCutChecksGrid.Visibility = _viewModel.SelectedPinpadChecksCount == (int)UcsPinpadChecksCount.Two ||
                    (_viewModel.SelectedPinpadChecksCount == (int)UcsPinpadChecksCount.One && PrintCheckCopyToggleButton.IsChecked == true) ?
                    Visibility.Visible : Visibility.Collapsed;
        }

        private void PrintCheckCopyToggleButtonOnClicked(object sender, RoutedEventArgs e)
        {
            // Marking the routed Click as handled stops it from bubbling further up the element
            // tree.
            e.Handled = true;
        }

        private void WayToCutChecksOnClicked(object sender, RoutedEventArgs e)
        {
            // Same empty-list guard as the other pickers: an empty list opens no dialog.
            if (_viewModel.WaysToCutCheckCopy.Length == 0)
            {
                return;
            }
            var dialogArgs = new SingleChoiseRequestedArgs(
                _singleChoiseWayToCutCheckDialogTag,
                _viewModel.WaysToCutCheckCopy,
                _viewModel.SelectedWayToCutCheckCopyIndex,
                _viewModel.WayToCutChecksTitle);
            // The chosen index comes back through OnRadioDialogResult under the cut-way tag.
            RadioDialog dialog = new RadioDialog(dialogArgs, this) {Dialog = {CloseOnClickAway = true}};
            MainContainerGrid.Children.Add(dialog);
        }
        #endregion

        #region Обработчики диалогов

        /// <summary>
        /// which is the index picked in the dialog and is stored unchanged as the selection. An
        /// unknown tag changes nothing, but the dialog is still removed.
        /// </summary>
        public void OnRadioDialogResult(RadioDialog dialog, int which, string tag)
        {
            switch (tag)
            {
                case _singleChoiseComPortDialogTag:
                {
                    _viewModel.SelectedComPort = which;
                    break;
                }
                case _singleChoiseChecksCountDialogTag:
                {
                    _viewModel.SelectedPinpadChecksCount = which;
                    break;
                }
                case _singleChoiseWayToCutCheckDialogTag:
                {
                    _viewModel.SelectedWayToCutCheckCopyIndex = which;
                    break;
                }
            }
            MainContainerGrid.Children.Remove(dialog);
        }

        public void OnDialogResult(ConfirmDialog dialog, string tag, DialogButton button)
        {
            // The tag and button are not used here; any answer only removes the dialog from the
            // grid.
            MainContainerGrid.Children.Remove(dialog);
        }

        #endregion

    }
}
