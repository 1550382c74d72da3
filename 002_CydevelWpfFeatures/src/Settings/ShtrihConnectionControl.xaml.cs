/*
 * A settings page whose controls are filled and updated from a resolved ShtrihSettingsViewModel.
 * It lets the user edit connection options: they pick port type, serial port, protocol and baud
 * rate in radio dialogs, flip the two search toggles, and type the MAC and socket addresses. The
 * constructor resolves the view model and calls CreateCommand once. Each Loaded event wires the
 * bindings and then calls StartCommand, and each Unloaded event calls StopCommand and disposes the
 * bindings. Each radio dialog carries a tag, and its result is routed back by that tag to the
 * matching selected index on the view model.
 */
using System;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows;
using Fiscal.Atol10.Windows;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;

namespace Cydevel.Wpf.Features.Settings
{
    public partial class ShtrihConnectionControl : ConfirmDialog.IOnConfirmDialogResultListener, RadioDialog.IOnRadioDialogResultListener
    {   
        /// <summary>
        /// Raised when the view model's CloseRequest emits, and only if a handler is set. It is a
        /// public delegate field, so assigning to it replaces any earlier handler.
        /// </summary>
        public Action ShtrihControlClosed;

        private readonly ShtrihSettingsViewModel _viewModel;
        /// <summary>
        /// Holds every subscription made in BindViewModel so that they can all be released together
        /// on Unloaded.
        /// </summary>
        private readonly Disposable _binds = new Disposable();
        public ShtrihConnectionControl(AccountContext accountContext)
        {
            // The view model comes from the account's resolver, not from a constructor parameter,
            // so the caller only supplies the AccountContext.
            _viewModel = accountContext.Resolver.Resolve<ShtrihSettingsViewModel>();

            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // The DataContext is the control itself, not the view model. View-model values reach
            // the controls through the code bindings in BindViewModel instead of XAML bindings.
            DataContext = this;
            // CreateCommand runs once per instance. StartCommand and StopCommand are paired with
            // each Loaded and Unloaded cycle.
            _viewModel.CreateCommand();
        }
        
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Bindings are set up before StartCommand, so any property changes the view model
            // raises while starting already have subscribers.
            BindViewModel();
            _viewModel.StartCommand();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _viewModel.StopCommand();
        }


        /// <summary>
        /// The titles are copied once and not observed, so later changes to them will not reach the
        /// UI. Everything registered through the builder is tracked and updated.
        /// </summary>
        private void BindViewModel()
        {
            ToolBarTitle.Content = _viewModel.Title;
            PortTitle.Text = _viewModel.PortTypeTitle;
            SerialPortTitle.Text = _viewModel.SerialPortTitle;
            MacAddressTitle.Text = _viewModel.MacAddressTitle;
            SocketAddressTitle.Text = _viewModel.SocketPortNameTitle;
            ProtocolTitle.Text = _viewModel.ProtocolTypeTitle;
            BaudRateTitle.Text = _viewModel.BaudRateTitle;
            SearchByPortTitle.Text = _viewModel.SearchByPortTitle;
            SearchByBaudRateTitle.Text = _viewModel.SearchByBaudRateTitle;

            // Every callback is marshalled through Dispatcher.RunOnUiThread, so the view model may
            // raise changes from any thread. The Selected* values are indices, and ItemAt turns
            // each one into display text from its matching array. The visibility and enabled flags
            // drive grid Visibility and toggle state. The two TwoWay entries push view-model text
            // into the boxes and push each TextChanged back into the view model.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.SelectedPortType), _ => PortSubtitle.Text = ItemAt(_viewModel.PortTypes, _viewModel.SelectedPortType))
                .ReadOnlyProperty(nameof(_viewModel.SelectedSerialPortName), _ => SerialPortSubtitle.Text = ItemAt(_viewModel.SerialPortNames, _viewModel.SelectedSerialPortName))
                .ReadOnlyProperty(nameof(_viewModel.SelectedProtocolType), _ => ProtocolSubtitle.Text = ItemAt(_viewModel.ProtocolTypes, _viewModel.SelectedProtocolType))
                .ReadOnlyProperty(nameof(_viewModel.SelectedBaudRate), _ => BaudRateSubtitle.Text = ItemAt(_viewModel.BaudRates, _viewModel.SelectedBaudRate))
                .ReadOnlyProperty(nameof(_viewModel.SerialPortNameVisible), _ => SerialPortGrid.Visibility = ToVisibility(_viewModel.SerialPortNameVisible))
                .ReadOnlyProperty(nameof(_viewModel.BluetoothPortNameVisible), _ => BluetoothPortGrid.Visibility = ToVisibility(_viewModel.BluetoothPortNameVisible))
                .ReadOnlyProperty(nameof(_viewModel.SocketPortNameVisible), _ => SocketPortGrid.Visibility = ToVisibility(_viewModel.SocketPortNameVisible))
                .ReadOnlyProperty(nameof(_viewModel.BaudRateVisible), _ => BaudRateGrid.Visibility = ToVisibility(_viewModel.BaudRateVisible))
                .ReadOnlyProperty(nameof(_viewModel.SearchByPortVisible), _ => SearchByPortGrid.Visibility = ToVisibility(_viewModel.SearchByPortVisible))
                .ReadOnlyProperty(nameof(_viewModel.SearchByBaudRateVisible), _ => SearchByBaudRateGrid.Visibility = ToVisibility(_viewModel.SearchByBaudRateVisible))
                .ReadOnlyProperty(nameof(_viewModel.SearchByPortEnabled), _ => SearchByPortToggleButton.IsChecked = _viewModel.SearchByPortEnabled)
                .ReadOnlyProperty(nameof(_viewModel.SearchByBaudRateEnabled), _ => SearchByBaudRateToggleButton.IsChecked = _viewModel.SearchByBaudRateEnabled)
                .TwoWay(nameof(_viewModel.BluetoothPortName),
                        _ => MacAddressEditText.Text = _viewModel.BluetoothPortName,
                        (TextChangedEventArgs _) => _viewModel.BluetoothPortName = MacAddressEditText.Text,
                        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
                                      h => MacAddressEditText.TextChanged += h,
                                      h => MacAddressEditText.TextChanged -= h)
                                  .Select(pattern => pattern.EventArgs))
                .TwoWay(nameof(_viewModel.SocketPortName),
                        _ => SocketAddressEditText.Text = _viewModel.SocketPortName,
                        (TextChangedEventArgs _) => _viewModel.SocketPortName = SocketAddressEditText.Text,
                        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
                                      h => SocketAddressEditText.TextChanged += h,
                                      h => SocketAddressEditText.TextChanged -= h)
                                  .Select(pattern => pattern.EventArgs))
                .Subscribe(_viewModel.DialogRequest, ViewModelOnConfirmDialogRequested)
                .Subscribe(_viewModel.CloseRequest, () => ShtrihControlClosed?.Invoke());

            // This runs on the next Unloaded and disposes every binding and subscription made by
            // the builder above.
            Unloaded += (o, a) => _binds.Dispose();
        }

        /// <summary>
        /// Returns an empty string for a null array or an index outside the array. For example,
        /// with three items, index -1 or 3 gives "", and index 1 gives the second item.
        /// </summary>
        private static string ItemAt(string[] items, int index)
        {
            return items != null && index >= 0 && index < items.Length ? items[index] : string.Empty;
        }

        /// <summary>
        /// Collapsed is used rather than Hidden, so a hidden grid also gives up its layout space.
        /// </summary>
        private static Visibility ToVisibility(bool visible)
        {
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        #region DialogHost

        /// <summary>
        /// Builds a new dialog from the request's tag and message and overlays it on
        /// MainContainerGrid. Passing this as the listener means OnDialogResult will remove the
        /// dialog again.
        /// </summary>
        private void ViewModelOnConfirmDialogRequested(ConfirmDialogRequestedArgs obj)
        {
            var confirmDialog = new ConfirmDialog(new ConfirmDialogRequestedArgs(obj.Tag, obj.Message), this);
            MainContainerGrid.Children.Add(confirmDialog);
        }
        #endregion

        #region UI Actions

        private void BackButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Closing goes through the view model. ShtrihControlClosed fires only when the view
            // model emits CloseRequest.
            _viewModel.CloseCommand();
        }


        /// <summary>
        /// These tags tell OnRadioDialogResult which setting a chosen index belongs to, so each one
        /// must be distinct.
        /// </summary>
        private const string _singleChoisePortDialogTag = "_singleChoisePortDialogTag";
        private const string _singleChoiseSerialPortDialogTag = "_singleChoiseSerialPortDialogTag";
        private const string _singleChoiseProtocolDialogTag = "_singleChoiseProtocolDialogTag";
        private const string _singleChoiseBaudRateDialogTag = "_singleChoiseBaudRateDialogTag";

        private void SelectProtocolOnClicked(object sender, RoutedEventArgs e)
        {
            // The dialog receives the protocol list, the current index to preselect and the title,
            // all read at click time.
            var args = new SingleChoiseRequestedArgs(_singleChoiseProtocolDialogTag,
                _viewModel.ProtocolTypes, _viewModel.SelectedProtocolType, _viewModel.ProtocolTypeTitle);

            Application.Current.Dispatcher.RunOnUiThread(delegate
            {
                // CloseOnClickAway lets the user dismiss the dialog by clicking outside it. The
                // dialog is added to MainContainerGrid and removed again in OnRadioDialogResult.
                var dlgInstance = new RadioDialog(args, this)
                {
                    Dialog = {CloseOnClickAway = true},
                };

                MainContainerGrid.Children.Add(dlgInstance);
            });
        }

        private void BaudRateOnClicked(object sender, RoutedEventArgs e)
        {
            // The same pattern as the protocol dialog, but for the baud rate list and its selected
            // index.
            var args = new SingleChoiseRequestedArgs(_singleChoiseBaudRateDialogTag,
                _viewModel.BaudRates, _viewModel.SelectedBaudRate, _viewModel.BaudRateTitle);

            Application.Current.Dispatcher.RunOnUiThread(delegate
            {
                var dlgInstance = new RadioDialog(args, this)
                {
                    Dialog = {CloseOnClickAway = true},
                };

                MainContainerGrid.Children.Add(dlgInstance);
            });
        }

        /// <summary>
        /// Every button only removes the dialog. The tag and the button pressed are not used here.
        /// </summary>
        public void OnDialogResult(ConfirmDialog dialog, string tag, DialogButton button)
        {
            MainContainerGrid.Children.Remove(dialog);
        }

        /// <summary>
        /// The value of which is the index chosen in the dialog and becomes the view model's
        /// selected index. An unknown tag changes nothing, but the dialog is still removed.
        /// </summary>
        public void OnRadioDialogResult(RadioDialog dialog, int which, string tag)
        {
            switch (tag)
            {
                case _singleChoisePortDialogTag:
                    _viewModel.SelectedPortType = which;
                    break;

                case _singleChoiseSerialPortDialogTag:
                    _viewModel.SelectedSerialPortName = which;
                    break;

                case _singleChoiseProtocolDialogTag:
                    _viewModel.SelectedProtocolType = which;
                    break;

                case _singleChoiseBaudRateDialogTag:
                    _viewModel.SelectedBaudRate = which;
                    break;
            }

            MainContainerGrid.Children.Remove(dialog);
        }

        private void SearchByPortOnClick(object sender, RoutedEventArgs e)
        {
            // A click on the row flips the toggle in code and then copies the new state into the
            // view model.
            SearchByPortToggleButton.IsChecked = !SearchByPortToggleButton.IsChecked;
            _viewModel.SearchByPortEnabled = SearchByPortToggleButton.IsChecked.Value;
        }

        private void SearchByPortToggleButtonOnClicked(object sender, RoutedEventArgs e)
        {
            // A three-state IsChecked may be null, and in that case the view model is left
            // unchanged.
            if (SearchByPortToggleButton.IsChecked != null)
            {
                _viewModel.SearchByPortEnabled = SearchByPortToggleButton.IsChecked.Value;
            }

            // Marking the Click as handled stops it routing further up the element tree.
            e.Handled = true;
        }

        private void SearchByBaudRateOnClick(object sender, RoutedEventArgs e)
        {
            // Mirrors SearchByPortOnClick for the baud-rate search option.
            SearchByBaudRateToggleButton.IsChecked = !SearchByBaudRateToggleButton.IsChecked;
            _viewModel.SearchByBaudRateEnabled = SearchByBaudRateToggleButton.IsChecked.Value;
        }

        private void SearchByBaudRateToggleButtonOnClicked(object sender, RoutedEventArgs e)
        {
            // A null IsChecked is ignored here, just as in the port toggle handler.
            if (SearchByBaudRateToggleButton.IsChecked != null)
            {
                _viewModel.SearchByBaudRateEnabled = SearchByBaudRateToggleButton.IsChecked.Value;
            }

            // Marked as handled so the Click does not continue routing to parent elements.
            e.Handled = true;
        }

        private void SelectSerialPortOnClicked(object sender, RoutedEventArgs e)
        {
            // Opens a radio dialog over the serial port names, with the current serial port index
            // preselected.
            var args = new SingleChoiseRequestedArgs(_singleChoiseSerialPortDialogTag,
                _viewModel.SerialPortNames, _viewModel.SelectedSerialPortName, _viewModel.SerialPortTitle);

            Application.Current.Dispatcher.RunOnUiThread(delegate
            {
                var dlgInstance = new RadioDialog(args, this)
                {
                    Dialog = {CloseOnClickAway = true},
                };

                MainContainerGrid.Children.Add(dlgInstance);
            });
        }

        private void SelectPortOnClicked(object sender, RoutedEventArgs e)
        {
            // Opens the port-type dialog. Its result updates SelectedPortType, which can in turn
            // change which grids the visibility bindings show.
            var args = new SingleChoiseRequestedArgs(_singleChoisePortDialogTag, 
                _viewModel.PortTypes, _viewModel.SelectedPortType, _viewModel.PortTypeTitle);

            Application.Current.Dispatcher.RunOnUiThread(delegate
            {
                var dlgInstance = new RadioDialog(args, this)
                {
                    Dialog = { CloseOnClickAway = true},
                };
                
                MainContainerGrid.Children.Add(dlgInstance);
            });
        }

        private void KeyboardButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Calls WindowsAtolConfigurator.StartKeyboard. The control does not track any state
            // for it.
            WindowsAtolConfigurator.StartKeyboard();
        }
        
        #endregion
    }
}
