/*
 * Hosts a settings panel where the user picks or types a COM port, installs USB drivers and opens
 * a help page, with a view model resolved from the account's resolver holding the port state.
 * Button clicks go to view-model commands. The view model's close, help-page and confirm requests
 * come back through subscriptions made on Loaded and disposed on Unloaded. Dialogs are overlaid by
 * adding them to MainContainerGrid, and the listener callbacks remove them once they report a
 * result.
 */
using System;
using System.Diagnostics;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Fiscal.Atol10.Windows;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Helpers.Controls;
using Cydevel.Wpf.Helpers.PreviewTextBox;
using MaterialDesignThemes.Wpf;

namespace Cydevel.Wpf.Features.Settings
{
    public partial class VikiPrintConnectionControl : UserControl,
        RadioDialog.IOnRadioDialogResultListener,
        ConfirmDialog.IOnConfirmDialogResultListener
    {
        /// <summary>
        /// Invoked, if set, when the view model signals CloseRequested.
        /// </summary>
        public Action VikiPrintControlClosed;
        private readonly VikiPrintSettingsViewModel _viewModel;
        /// <summary>
        /// Marks the COM port radio dialog so OnRadioDialogResult applies only that dialog's choice
        /// to SelectedComPort.
        /// </summary>
        private const string _singleChoiseComPortDialogTag = "_singleChoiseComPortDialogTag";
        /// <summary>
        /// Collects every binding and subscription made in BindViewModel so that one Dispose on
        /// unload releases them together.
        /// </summary>
        private readonly Disposable _binds = new Disposable();

        public VikiPrintConnectionControl(AccountContext accountContext)
        {
            _viewModel = accountContext.Resolver.Resolve<VikiPrintSettingsViewModel>();
            // Must run before Snackbar and the localized text elements are touched, because it
            // creates them.
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // XAML bindings resolve against the control itself, not against the view model.
            DataContext = this;
            Snackbar.MessageQueue = new SnackbarMessageQueue(TimeSpan.FromMilliseconds(1500));
            // Prepares the view model's commands before any binding is made on Loaded.
            _viewModel.CreateCommand();
            ApplyLocalization();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            BindViewModel();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _binds.Dispose();
        }

        private void BindViewModel()
        {
            // Copied once at load, so the title does not follow later view-model changes.
            ComPortTitle.Text = _viewModel.SelectComPortTitle;

            // Bindings marshal to the UI thread. The subtitle tracks SelectedComPort, the
            // manual-port text box syncs both ways with EnteredComPort, and the three view-model
            // requests are routed to handlers here.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.SelectedComPort), _ =>
                {
                    var names = _viewModel.ComPortsDevicesNames;
                    // Guards the index. With three names, SelectedComPort 1 shows names[1], while
                    // 5 or -1 leaves the subtitle empty.
                    ComPortSubtitle.Text = names != null && _viewModel.SelectedComPort >= 0 && _viewModel.SelectedComPort < names.Length
                        ? names[_viewModel.SelectedComPort]
                        : string.Empty;
                })
                .TwoWay(nameof(_viewModel.EnteredComPort),
                        _ => EnterComPortEditText.Text = _viewModel.EnteredComPort,
                        (TextChangedEventArgs _) => _viewModel.EnteredComPort = EnterComPortEditText.Text,
                        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
                                      h => EnterComPortEditText.TextChanged += h,
                                      h => EnterComPortEditText.TextChanged -= h)
                                  .Select(pattern => pattern.EventArgs))
                .Subscribe(_viewModel.CloseRequested, () => VikiPrintControlClosed?.Invoke())
                .Subscribe(_viewModel.ComProxyWebPageRequested, ViewModelOnComProxyWebPageRequested)
                .Subscribe(_viewModel.ConfirmDialogRequested, ViewModelOnConfirmDialogRequested);
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            var regex = new Regex("[^0-9]+");
            // Blocks any input chunk containing a non-digit. "7" passes, but "a" or "12a" sets
            // Handled so the text is not inserted.
            e.Handled = regex.IsMatch(e.Text);
        }

        private void ViewModelOnComProxyWebPageRequested()
        {
            try
            {
                Process.Start("https://help.dreamkas.ru/hc/ru/articles/115001564309");
            }
            catch (Exception e)
            {
                // Shows the link in a confirm dialog as a fallback, and its result comes back
                // through OnDialogResult.
                var dialog = new ConfirmDialog(new ConfirmDialogRequestedArgs("er", "Не удается открыть страницу. Пожалуйста, откройте ее вручную: https://help.dreamkas.ru/hc/ru/articles/115001564309"), this);
                MainContainerGrid.Children.Add(dialog);
            }

        }

        private void ViewModelOnConfirmDialogRequested(ConfirmDialogRequestedArgs args)
        {
            var dialog = new ConfirmDialog(args, this);
            MainContainerGrid.Children.Add(dialog);
        }

        private void BackButtonOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.CloseCommand();
        }

        private void KeyboardButtonOnClick(object sender, RoutedEventArgs e)
        {
            WindowsAtolConfigurator.StartKeyboard();
        }

        private void ApplyLocalization()
        {
            InstallUsbDriverTitle.Text = FiscalResources.InstallUsbDriver;
            ComProxyTitle.Text = FiscalResources.VikiComProxyButtonTitle;
            EnterComPortTitle.Text = FiscalResources.EnterComPort;
            ToolBarTitle.Content = FiscalResources.ConnectionToVikiPrintPrinter;
        }

        private void InstallUsbDriverOnClicked(object sender, RoutedEventArgs e)
        {
            // Button index 0 is the Windows 7 installer, 1 is the Windows 8/10 installer, and 2 is
            // cancel.
            var dialog = new VerticalButtonsDialog(new [] { "Windows 7", "Windows 8,10", CommonResources.common_cancel}, "", false)
            {
                CloseOnClickAway = true,
            };
            dialog.VerticalButtonsDialogResulted += async selectedVariant =>
            {
                // Indexes other than 0 and 1, such as cancel, install nothing and only close the
                // dialog.
                switch (selectedVariant)
                {
                    case 0:
                        var installVikiUsbDrivers7Result = await WindowsAtolConfigurator.InstalVikiUsbDriversWin7();
                        if (!installVikiUsbDrivers7Result.IsOk)
                        {
                            // A failed install shows the result's error text in a message box, and
                            // the dialog is still removed afterwards.
                            MessageBox.Show(installVikiUsbDrivers7Result.Error);
                        }
                        break;
                    case 1:
                        var installVikiUsbDriversResult = await WindowsAtolConfigurator.InstalVikiUsbDrivers();
                        if (!installVikiUsbDriversResult.IsOk)
                        {
                            MessageBox.Show(installVikiUsbDriversResult.Error);
                        }
                            break;
                }

                // Runs after the awaited install finishes, so the dialog stays on screen while
                // drivers install.
                MainContainerGrid.Children.Remove(dialog);
            };
            MainContainerGrid.Children.Add(dialog);
           
        }

        private void SelectComPortOnClicked(object sender, RoutedEventArgs e)
        {
            // With no detected ports there is nothing to choose, so no dialog opens.
            if (_viewModel.ComPorts.Length == 0)
            {
                return;
            }
            // A manually entered port takes precedence, so selection is refused until the text box
            // is emptied and a snackbar message is shown instead.
            if (EnterComPortEditText.Text.Length > 0)
            {
                Application.Current.Dispatcher.RunOnUiThread(
                    () => { Snackbar.MessageQueue.Enqueue("Для ручного выбора COM порта очистите введенное значение"); });
                return;
            }
            var radioControl = new RadioDialog(
                new SingleChoiseRequestedArgs(
                    _singleChoiseComPortDialogTag,
                    _viewModel.ComPortsDevicesNames,
                    _viewModel.SelectedComPort,
                    _viewModel.SelectComPortTitle
                ),
                this
            )
            {
                Dialog =
                {
                    CloseOnClickAway = true
                }
            };

            MainContainerGrid.Children.Add(radioControl);
        }

        public void OnRadioDialogResult(RadioDialog dialog, int which, string tag)
        {
            if (tag == _singleChoiseComPortDialogTag)
            {
                // The index refers to ComPortsDevicesNames, the same array the subtitle binding
                // reads.
                _viewModel.SelectedComPort = which;
            }

            // Removes the dialog whatever its tag.
            MainContainerGrid.Children.Remove(dialog);
        }

        private void ComProxyOnClicked(object sender, RoutedEventArgs e)
        {
            _viewModel.ComProxyClickedCommand();
        }

        public void OnDialogResult(ConfirmDialog dialog, string tag, DialogButton button)
        {
            // Reports the dialog's own DialogTag rather than the tag argument. Any button other
            // than Positive counts as Negative.
            _viewModel.ConfirmDialogResultCommand(dialog.DialogTag, button == DialogButton.Positive? ConfirmDialogButton.Positive: ConfirmDialogButton.Negative);
            MainContainerGrid.Children.Remove(dialog);
        }
    }
}
