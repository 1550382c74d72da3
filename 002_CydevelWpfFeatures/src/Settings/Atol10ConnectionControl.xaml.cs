/*
 * Code-behind for a WPF settings panel that configures the connection to an Atol fiscal device:
 * the model, the port, the serial parameters, the network address, the passwords and the OFD
 * channel. Labels and choice lists come from Atol10SettingsViewModel. While the control is loaded,
 * a binding builder copies view-model properties into subtitles, visibilities and text boxes, and
 * copies text box edits back. Each choice row opens a RadioDialog on MainContainerGrid, tagged
 * with a constant so that OnRadioDialogResult can write the picked index to the matching
 * view-model property and remove the dialog. The OFD COM port row differs: it builds its list from
 * ISerialPortService and applies the result in its own handler. The view model's lifecycle follows
 * the control: CreateCommand runs at construction, StartCommand on Loaded and StopCommand on
 * Unloaded.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Fiscal.Atol10.Windows;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;

namespace Cydevel.Wpf.Features.Settings
{
    public partial class Atol10ConnectionControl : UserControl, RadioDialog.IOnRadioDialogResultListener
    {
        /// <summary>
        /// Raised only from ViewModelOnCloseAtolSettingsRequested, when the view model emits
        /// CloseAtolSettingsRequested. Because it is a plain public field it may be null, hence the
        /// ?.Invoke there.
        /// </summary>
        public Action AtolControlClosed;

        /// <summary>
        /// Resolved from the account's resolver in the constructor and kept for the life of the
        /// control, across every Loaded and Unloaded cycle.
        /// </summary>
        private readonly Atol10SettingsViewModel _viewModel;
        /// <summary>
        /// Given to the binding builder in BindViewModel and disposed in OnUnloaded, which ends the
        /// subscriptions made there.
        /// </summary>
        private readonly Disposable _binds = new Disposable();

        /// Tags
        private const string _singleChoiseBaudRateDialogTag = "_singleChoiseBaudRateDialogTag";
        private const string _singleChoiseBitsInByteDialogTag = "_singleChoiseBitsInByteDialogTag";
        private const string _singleChoiseParityDialogTag = "_singleChoiseParityDialogTag";
        private const string _singleChoiseStopBitsDialogTag = "_singleChoiseStopBitsDialogTag";
        private const string _singleChoiseComPortDialogTag = "_singleChoiseComPortDialogTag";
        private const string _singleChoiseModelDialogTag = "_singleChoiseModelDialogTag";
        private const string _singleChoisePortDialogTag = "_singleChoisePortDialogTag";
        private const string _singleChoiseOfdConnectionDialogTag = "_singleChoiseOfdConnectionDialogTag";
        /// <summary>
        /// Unlike the other tags, this one has no case in OnRadioDialogResult; the OFD port choice
        /// is applied by the handler that OfdPortOnClicked attaches to its dialog.
        /// </summary>
        private const string _singleChoiseOfdComPortDialogTag = "_singleChoiseOfdComPortDialogTag";

        /// <summary>
        /// Kept after construction so that OfdPortOnClicked can resolve ISerialPortService on each
        /// click.
        /// </summary>
        private AccountContext _accountContext;

        public Atol10ConnectionControl(AccountContext accountContext)
        {
            _accountContext = accountContext;
            _viewModel = accountContext.Resolver.Resolve<Atol10SettingsViewModel>();

            InitializeComponent();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // The control is its own DataContext, so XAML bindings resolve against this class;
            // view-model values reach the widgets through BindViewModel instead.
            DataContext = this;

            // CreateCommand runs once per instance, while StartCommand and StopCommand pair with
            // each Loaded and Unloaded. ApplyLocalization must follow the resolve above because it
            // reads OfdComPort.
            _viewModel.CreateCommand();
            ApplyLocalization();
        }


        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Binding is done on Loaded, not in the constructor, so each load gets new
            // subscriptions after OnUnloaded has disposed the earlier ones. StartCommand runs only
            // after the bindings exist.
            BindViewModel();

            KktPasswordEditText.PreviewTextChanged += OnPasswordTextChanged;
            UserPasswordEditText.PreviewTextChanged += OnPasswordTextChanged;

            _viewModel.StartCommand();
        }

        private void BindViewModel()
        {
            // Titles are copied once per load; only the properties registered with the builder
            // below follow later changes.
            ToolBarTitle.Content = _viewModel.Title;
            ModelKktTitle.Text = _viewModel.KktModelTitle;
            PortTitle.Text = _viewModel.PortTitle;
            ComPortTitle.Text = _viewModel.SelectComPortTitle;
            OfdConnectionTitle.Text = _viewModel.OfdConnectionTitle;
            BaudRateTitle.Text = _viewModel.BaudRateTitle;
            BitsInByteTitle.Text = _viewModel.BitsInByteTitle;
            ParityTitle.Text = _viewModel.ParityTitle;
            StopBitsTitle.Text = _viewModel.StopBitsTitle;
            IpAddressTitle.Text = _viewModel.IpAddressTitle;
            IpPortTitle.Text = _viewModel.IpPortTitle;
            MacAddressTitle.Text = _viewModel.MacAddressTitle;
            KktPasswordTitle.Text = _viewModel.AccessPasswordTitle;
            UserPasswordTitle.Text = _viewModel.UserPasswordTitle;
            ExpandSettingsTitle.Text = CommonResources.common_additionally;

            // Each ReadOnlyProperty pairs a view-model property name with a callback that redraws
            // one widget from the current value. Each TwoWay adds the reverse direction:
            // TextChanged events become an observable, and each event writes the box text into the
            // view model. The two Subscribe calls route view-model request streams to handlers in
            // this class.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.SelectedAtolModel), _ => ModelKktSubtitle.Text = ItemAt(_viewModel.AtolModels, _viewModel.SelectedAtolModel))
                .ReadOnlyProperty(nameof(_viewModel.SelectedAtolPort), _ => PortSubtitle.Text = ItemAt(_viewModel.AtolPorts, _viewModel.SelectedAtolPort))
                .ReadOnlyProperty(nameof(_viewModel.SelectedComPort), _ => ComPortSubtitle.Text = ItemAt(_viewModel.ComPortsDevicesNames, _viewModel.SelectedComPort))
                .ReadOnlyProperty(nameof(_viewModel.SelectedAtolOfdChannel), _ => OfdConnectionSubtitle.Text = ItemAt(_viewModel.AtolOfdChannels, _viewModel.SelectedAtolOfdChannel))
                .ReadOnlyProperty(nameof(_viewModel.SelectedAtolBaudRate), _ => BaudRateSubtitle.Text = ItemAt(_viewModel.AtolBaudRates, _viewModel.SelectedAtolBaudRate))
                .ReadOnlyProperty(nameof(_viewModel.SelectedAtolBits), _ => BitsInByteSubtitle.Text = ItemAt(_viewModel.AtolBits, _viewModel.SelectedAtolBits))
                .ReadOnlyProperty(nameof(_viewModel.SelectedAtolParity), _ => ParitySubtitle.Text = ItemAt(_viewModel.AtolParities, _viewModel.SelectedAtolParity))
                .ReadOnlyProperty(nameof(_viewModel.SelectedAtolStopBits), _ => StopBitsSubtitle.Text = ItemAt(_viewModel.AtolStopBits, _viewModel.SelectedAtolStopBits))
                .ReadOnlyProperty(nameof(_viewModel.SelectComPortVisible), _ => SelectComPortGrid.Visibility = _viewModel.SelectComPortVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(_viewModel.BaudRateVisible), _ => BaudRateGrid.Visibility = _viewModel.BaudRateVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(_viewModel.BitsInByteVisible), _ => BitsInByteGrid.Visibility = _viewModel.BitsInByteVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(_viewModel.ParityVisible), _ => ParityGrid.Visibility = _viewModel.ParityVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(_viewModel.StopBitsVisible), _ => StopBitsGrid.Visibility = _viewModel.StopBitsVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(_viewModel.IpAddressVisible), _ => IpAddressGrid.Visibility = _viewModel.IpAddressVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(_viewModel.IpPortVisible), _ => IpPortGrid.Visibility = _viewModel.IpPortVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(_viewModel.MacAddressVisible), _ => MacAddressGrid.Visibility = _viewModel.MacAddressVisible ? Visibility.Visible : Visibility.Collapsed)
                .TwoWay(nameof(_viewModel.IpAddress),
                        _ => IpAddressEditText.Text = _viewModel.IpAddress,
                        (TextChangedEventArgs _) => _viewModel.IpAddress = IpAddressEditText.Text,
                        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
                                      h => IpAddressEditText.TextChanged += h,
                                      h => IpAddressEditText.TextChanged -= h)
                                  .Select(pattern => pattern.EventArgs))
                .TwoWay(nameof(_viewModel.IpPort),
                        _ => IpPortEditText.Text = _viewModel.IpPort,
                        (TextChangedEventArgs _) => _viewModel.IpPort = IpPortEditText.Text,
                        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
                                      h => IpPortEditText.TextChanged += h,
                                      h => IpPortEditText.TextChanged -= h)
                                  .Select(pattern => pattern.EventArgs))
                .TwoWay(nameof(_viewModel.MacAddress),
                        _ => MacAddressEditText.Text = _viewModel.MacAddress,
                        (TextChangedEventArgs _) => _viewModel.MacAddress = MacAddressEditText.Text,
                        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
                                      h => MacAddressEditText.TextChanged += h,
                                      h => MacAddressEditText.TextChanged -= h)
                                  .Select(pattern => pattern.EventArgs))
                .TwoWay(nameof(_viewModel.AccessPassword),
                        _ => KktPasswordEditText.Text = _viewModel.AccessPassword,
                        (TextChangedEventArgs _) => _viewModel.AccessPassword = KktPasswordEditText.Text,
                        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
                                      h => KktPasswordEditText.TextChanged += h,
                                      h => KktPasswordEditText.TextChanged -= h)
                                  .Select(pattern => pattern.EventArgs))
                .TwoWay(nameof(_viewModel.UserPassword),
                        _ => UserPasswordEditText.Text = _viewModel.UserPassword,
                        (TextChangedEventArgs _) => _viewModel.UserPassword = UserPasswordEditText.Text,
                        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
                                      h => UserPasswordEditText.TextChanged += h,
                                      h => UserPasswordEditText.TextChanged -= h)
                                  .Select(pattern => pattern.EventArgs))
                .ReadOnlyProperty(nameof(_viewModel.ProgressBar), _ =>
                {
                    // ProgressBar is nullable: null hides the bar and clears its description, and
                    // a value shows the bar with that value's Text.
                    ProgressBarControl.Description = _viewModel.ProgressBar.HasValue ? _viewModel.ProgressBar.Value.Text : string.Empty;
                    ProgressBarControl.Visibility = _viewModel.ProgressBar.HasValue ? Visibility.Visible : Visibility.Collapsed;
                })
                .Subscribe(_viewModel.ConfirmDialogRequested, ViewModelOnConfirmDialogRequested)
                .Subscribe(_viewModel.CloseAtolSettingsRequested, ViewModelOnCloseAtolSettingsRequested);
        }

        /// <summary>
        /// Index-to-label lookup that returns an empty string for a null list or an index out of
        /// range. With items {"9600", "19200"}, index 1 gives "19200", while 2 or -1 gives "". A
        /// subtitle therefore shows blank instead of throwing.
        /// </summary>
        private static string ItemAt(string[] items, int index)
        {
            return items != null && index >= 0 && index < items.Length ? items[index] : string.Empty;
        }

        private void ViewModelOnConfirmDialogRequested(ConfirmDialogRequestedArgs args)
        {
            // Each request gets a new ConfirmDialog laid over the panel. The dialog removes itself
            // from the grid on any result, and this code does not examine the result value.
            var dialog = new ConfirmDialog(args);
            dialog.ConfirmDialogResulted += result => MainContainerGrid.Children.Remove(dialog);
            MainContainerGrid.Children.Add(dialog);
        }

        private void ViewModelOnCloseAtolSettingsRequested()
        {
            AtolControlClosed?.Invoke();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Disposing _binds stops the view-model-to-UI callbacks before the view model is
            // stopped. Detaching the password filters mirrors OnLoaded, so a later load does not
            // attach them twice.
            _binds.Dispose();

            KktPasswordEditText.PreviewTextChanged -= OnPasswordTextChanged;
            UserPasswordEditText.PreviewTextChanged -= OnPasswordTextChanged;

            _viewModel.StopCommand();
        }

        /// <summary>
        /// Matches any run of non-digit characters, so IsMatch is true as soon as the text holds at
        /// least one of them.
        /// </summary>
        private readonly Regex _regexForNumbers = new Regex("[^0-9]+");

        /// <summary>
        /// Shared by both password boxes. The event is marked handled when the incoming text has
        /// anything but digits: "1234" leaves Handled false, while "12a4" sets it true.
        /// </summary>
        private void OnPasswordTextChanged(object sender, Cydevel.Wpf.Helpers.PreviewTextBox.PreviewTextChangedEventArgs e)
        {
            // Пустой текст может появиться в момент, когда управлять этим контролом может модель вьюхи, а не класс control
            if (string.IsNullOrEmpty(e.Text))
            {
                e.Handled = false;
                return;
            }

            e.Handled = _regexForNumbers.IsMatch(e.Text);
        }

        /// <summary>
        /// Called only from the constructor, so it runs once per instance, unlike the title copies
        /// in BindViewModel, which repeat on every load.
        /// </summary>
        private void ApplyLocalization()
        {
            InstallUsbDriverTitle.Text = FiscalResources.InstallUsbDriver;
            OfdPortTitle.Text = FiscalResources.SelectOfdComPort;
            // Set once from the stored port. After this only ShowOfdComPort changes it.
            OfdPortSubtitle.Text = $"COM{_viewModel.OfdComPort}";
        }

        private void BackButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Back does not raise AtolControlClosed itself; the control raises it only when the
            // view model emits CloseAtolSettingsRequested.
            _viewModel.CloseCommand();
        }


        private void KeyboardButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Delegates to WindowsAtolConfigurator, and nothing in this control reads its outcome.
            WindowsAtolConfigurator.StartKeyboard();
        }


        /// <summary>
        /// async void to fit the click handler signature. A result that is not IsOk is shown with
        /// its Error text in a message box, and success shows nothing.
        /// </summary>
        private async void InstallUsbDriverOnClicked(object sender, RoutedEventArgs e)
        {
            var result = await WindowsAtolConfigurator.InstalUsbDrivers();
            if (!result.IsOk) MessageBox.Show(result.Error);
        }


        private void ModelKktOnClicked(object sender, RoutedEventArgs e)
        {
            // The choice rows all build the dialog the same way: the row's tag, the labels, the
            // currently selected index and the row title, with this control as listener so that
            // the choice comes back through OnRadioDialogResult.
            var dialog =
                new RadioDialog(
                    new SingleChoiseRequestedArgs(_singleChoiseModelDialogTag, _viewModel.AtolModels,
                        _viewModel.SelectedAtolModel, _viewModel.KktModelTitle), this);
            dialog.Dialog.CloseOnClickAway = true;

            MainContainerGrid.Children.Add(dialog);
        }

        private void PortOnClicked(object sender, RoutedEventArgs e)
        {
            var dialog =
                new RadioDialog(
                    new SingleChoiseRequestedArgs(_singleChoisePortDialogTag, _viewModel.AtolPorts,
                        _viewModel.SelectedAtolPort, _viewModel.PortTitle), this);
            dialog.Dialog.CloseOnClickAway = true;

            MainContainerGrid.Children.Add(dialog);
        }

        private void SelectComPortOnClicked(object sender, RoutedEventArgs e)
        {
            // No dialog opens while the view model reports no COM ports.
            if (_viewModel.ComPorts.Length == 0) return;

            var dialog =
                new RadioDialog(
                    new SingleChoiseRequestedArgs(_singleChoiseComPortDialogTag,
                        _viewModel.ComPortsDevicesNames, _viewModel.SelectedComPort,
                        _viewModel.SelectComPortTitle), this);
            dialog.Dialog.CloseOnClickAway = true;

            MainContainerGrid.Children.Add(dialog);
        }

        private void SelectBaudRateOnClicked(object sender, RoutedEventArgs e)
        {
            var dialog =
                new RadioDialog(
                    new SingleChoiseRequestedArgs(_singleChoiseBaudRateDialogTag, _viewModel.AtolBaudRates,
                        _viewModel.SelectedAtolBaudRate, _viewModel.BaudRateTitle), this);
            dialog.Dialog.CloseOnClickAway = true;

            MainContainerGrid.Children.Add(dialog);
        }

        private void SelectBitsInByteOnClicked(object sender, RoutedEventArgs e)
        {
            var dialog =
                new RadioDialog(
                    new SingleChoiseRequestedArgs(_singleChoiseBitsInByteDialogTag, _viewModel.AtolBits,
                        _viewModel.SelectedAtolBits, _viewModel.BitsInByteTitle), this);
            dialog.Dialog.CloseOnClickAway = true;

            MainContainerGrid.Children.Add(dialog);
        }

        private void SelectParityOnClicked(object sender, RoutedEventArgs e)
        {
            var dialog =
                new RadioDialog(
                    new SingleChoiseRequestedArgs(_singleChoiseParityDialogTag, _viewModel.AtolParities,
                        _viewModel.SelectedAtolParity, _viewModel.ParityTitle), this);
            dialog.Dialog.CloseOnClickAway = true;

            MainContainerGrid.Children.Add(dialog);
        }

        private void SelectStopBitsOnClicked(object sender, RoutedEventArgs e)
        {
            var dialog =
                new RadioDialog(
                    new SingleChoiseRequestedArgs(_singleChoiseStopBitsDialogTag, _viewModel.AtolStopBits,
                        _viewModel.SelectedAtolStopBits, _viewModel.StopBitsTitle), this);
            dialog.Dialog.CloseOnClickAway = true;

            MainContainerGrid.Children.Add(dialog);
        }

        private void OfdConnectionOnClicked(object sender, RoutedEventArgs e)
        {
            var dialog =
                new RadioDialog(
                    new SingleChoiseRequestedArgs(_singleChoiseOfdConnectionDialogTag, _viewModel.AtolOfdChannels,
                        _viewModel.SelectedAtolOfdChannel, _viewModel.OfdConnectionTitle), this);
            dialog.Dialog.CloseOnClickAway = true;

            MainContainerGrid.Children.Add(dialog);
        }

        private void ExpandSettingsOnClicked(object sender, RoutedEventArgs e)
        {
            // One-way: nothing in this class collapses the extra settings again or brings the
            // expand row back.
            ExpandSettingsGrid.Visibility = Visibility.Collapsed;
            ExpandedSettingsGrid.Visibility = Visibility.Visible;
        }

        public void OnRadioDialogResult(RadioDialog dialog, int which, string tag)
        {
            // Receives results from the dialogs opened with this control as listener. The tag
            // decides which view-model property takes the picked index, and the ReadOnlyProperty
            // bindings in BindViewModel follow that property to redraw the subtitle. A tag with no
            // case here, such as the OFD COM port tag, falls through to removal only.
            switch (tag)
            {
                case _singleChoiseModelDialogTag:
                    _viewModel.SelectedAtolModel = which;
                    break;
                case _singleChoisePortDialogTag:
                    _viewModel.SelectedAtolPort = which;
                    break;
                case _singleChoiseOfdConnectionDialogTag:
                    _viewModel.SelectedAtolOfdChannel = which;
                    break;
                case _singleChoiseBaudRateDialogTag:
                    _viewModel.SelectedAtolBaudRate = which;
                    break;
                case _singleChoiseBitsInByteDialogTag:
                    _viewModel.SelectedAtolBits = which;
                    break;
                case _singleChoiseParityDialogTag:
                    _viewModel.SelectedAtolParity = which;
                    break;
                case _singleChoiseStopBitsDialogTag:
                    _viewModel.SelectedAtolStopBits = which;
                    break;
                case _singleChoiseComPortDialogTag:
                    _viewModel.SelectedComPort = which;
                    break;
            }

            // Removal runs for every tag, matched or not.
            MainContainerGrid.Children.Remove(dialog);
        }

        private void OfdPortOnClicked(object sender, RoutedEventArgs e)
        {
            // Builds the list from the serial port service instead of the view model and makes
            // sure the stored port is in it. With available ports {3, 5} and a stored port of 7,
            // entry 7 is added as "COM7" so the dialog can show it as the current choice.
            int currentPort = _viewModel.OfdComPort;
            var ports = _accountContext.Resolver.Resolve<ISerialPortService>().GetAvailablePortsWpf();
            if (!ports.ContainsKey(currentPort))
                ports.Add(currentPort, $"COM{currentPort}");

            // Keys and Values are copied into separate arrays and used by index, which relies on
            // the collection listing them in matching order. Blank names are replaced, so port 5
            // with an empty name shows as "COM5".
            var comPorts = ports.Keys.ToArray();
            var comPortsNames = ports.Values.ToArray();
            for (int i = 0; i < comPorts.Length; i++)
            {
                if (string.IsNullOrWhiteSpace(comPortsNames[i]))
                    comPortsNames[i] = $"COM{comPorts[i]}";
            }

            // Array.IndexOf always finds the stored port here, because the step above adds it when
            // it is absent.
            var dialog =
                new RadioDialog(
                    new SingleChoiseRequestedArgs(_singleChoiseOfdComPortDialogTag, comPortsNames, Array.IndexOf(comPorts, currentPort),
                        FiscalResources.SelectOfdComPort), this);
            dialog.Dialog.CloseOnClickAway = true;
            // The choice is applied here instead of in OnRadioDialogResult: arg.Which indexes
            // comPorts, so picking the second entry of {3, 5, 7} stores 5. The subtitle is then
            // updated directly, since no binding in BindViewModel follows OfdComPort.
            dialog.SingleChoiseDialogResulted += arg =>
            {
                _viewModel.OfdComPort = comPorts[arg.Which];
                ShowOfdComPort(comPorts[arg.Which]);
            };

            MainContainerGrid.Children.Add(dialog);
        }

        private void ShowOfdComPort(int port)
        {
            // Uses the same "COM" prefix as ApplyLocalization and the fallback names built in
            // OfdPortOnClicked.
            OfdPortSubtitle.Text = $"COM{port}";
        }
    }
}
