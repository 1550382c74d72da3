/*
 * Runs the login screen, driven by a resolved LoginViewModel. The window copies the view model's
 * texts and fields into named controls, forwards clicks and Return presses as commands, and reacts
 * to its request streams by adding overlays to MainContainerGrid or swapping in a progress grid.
 * Binds are made on Loaded before StartCommand and released on Unloaded. A confirm dialog tagged
 * _moldyApiConfirmDialogTag can start a WebClient download of the installer into local application
 * data and show percent progress. On success the installer is launched and the application shuts
 * down.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cydevel.Core;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Features.Settings;
using Cydevel.Wpf.Helpers.Controls;
using Wosk;


namespace Cydevel.Wpf.Features.Login
{
    public partial class LoginWindow : ConfirmDialog.IOnConfirmDialogResultListener
    {
        /// <summary>
        /// Tags compared in OnDialogResult. The first routes a result to the installer download;
        /// the second marks the dialog shown when starting the installer fails.
        /// </summary>
        private const string _moldyApiConfirmDialogTag = "_moldyApiConfirmDialogTag";
        private const string _errorRunInstallerConfirmDialogTag = "_errorRunInstallerConfirmDialogTag";

        private LoginViewModel ViewModel { get; }

        /// <summary>
        /// Created once in the constructor; its progress and completion events drive the percent
        /// overlay for the installer download.
        /// </summary>
        private WebClient _webClient;
        private readonly Disposable _disposable = new Disposable();
        /// <summary>
        /// Set when a download starts; the progress and completion handlers check it for null
        /// before using it.
        /// </summary>
        private PercentProgressBarDialogHost _progressBar;
        private string _appFolderPath;
        private WoskKeyboard _keyboard;

        public LoginWindow(LoginMode loginMode)
        {
            ViewModel = App.Resolver.Resolve<LoginViewModel>();

            _webClient = new WebClient();
            _webClient.DownloadFileCompleted += UpdateDownloadingCompleted;
            _webClient.DownloadProgressChanged += UpdateDownloadingProgressChanged;
            // The folder under the user's local application data where the installer is saved and
            // from which it is started.
            _appFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Cydevel");

            // CreateCommand runs before InitializeComponent. The binds wait for Loaded, so the
            // named controls exist and are subscribed before StartCommand can raise notifications.
            DataContext = ViewModel;
            ViewModel.CreateCommand(loginMode);
            InitializeComponent();

            Loaded += (o, a) =>
            {
                CreatePropertyBinds();
                ViewModel.StartCommand();
                Activate();
            };

            Unloaded += (o, a) =>
            {
                _disposable.Dispose();
            };
        }

        /// <summary>
        /// Shows the next window before closing this one; the account context argument is not used
        /// here.
        /// </summary>
        private void ViewModelOnOpenAppRequsted(AccountContext e)
        {
            var window = new NavigationWindow();
            window.Show();

            Close();
        }

        private void ViewModelOnNewAppVersionRequested(object e)
        {
            Process.Start("https://downloads.vendor.example/app/wpf");
        }

        /// <summary>
        /// The dialog gets this window as its listener, so its result returns through
        /// OnDialogResult, which also removes it.
        /// </summary>
        private void ViewModelOnConfirmDialogRequested(ConfirmDialogRequestedArgs e)
        {
            var dialog = new ConfirmDialog(e, this);
            MainContainerGrid.Children.Add(dialog);
        }

        private void ViewModelOnSendLogsRequested()
        {
            var sendLogsDialog = new FeedbackControl();
            sendLogsDialog.FeedbackDialogClosed += (() =>
            {
                MainContainerGrid.Children.Remove(sendLogsDialog);
            });

            MainContainerGrid.Children.Add(sendLogsDialog);
        }

        private void LoginButtonOnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.EnterCommand();
        }

        private void CantLoginButtonOnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.SendCommand();
        }

        /// <summary>
        /// Only the OK choice enters demo mode; either choice removes the overlay.
        /// </summary>
        private async void ViewModelOnDemoModeDialogRequested()
        {
            var demoModeDialog = new EnterDemoModeControl();

            demoModeDialog.ControlClosed += (confirmButton) =>
            {
                if (confirmButton == ConfirmDialogButton.Positive)
                {
                    ViewModel.EnterDemoModeCommand();
                }

                MainContainerGrid.Children.Remove(demoModeDialog);
            };

            MainContainerGrid.Children.Add(demoModeDialog);
        }

        /// <summary>
        /// Opens the forgot-password overlay seeded with the tenant and e-mail typed here; it
        /// removes itself through ForgotPasswordDialogClosed.
        /// </summary>
        private void ViewModelOnShowForgotPasswordDialogRequested()
        {
            var forgotPasswordControl = new ForgotPasswordControl(Tenant.Text, Email.Text);
            forgotPasswordControl.ForgotPasswordDialogClosed += () =>
            {
                MainContainerGrid.Children.Remove(forgotPasswordControl);
            };

            MainContainerGrid.Children.Add(forgotPasswordControl);
        }

        /// <summary>
        /// Both password inputs write the same view-model property, so whichever of the masked box
        /// and the plain text box is showing keeps it current.
        /// </summary>
        private void PasswordBoxOnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.Password = ((PasswordBox)sender).Password;
        }

        private void VisiblePasswordTextChanged(object sender, TextChangedEventArgs e)
        {
            ViewModel.Password = ((TextBox)sender).Text;
        }

        /// <summary>
        /// A _moldyApiConfirmDialogTag dialog closed with Neutral starts the download; closed with
        /// any other button, it is only removed. Any other tag, including the installer error tag,
        /// goes to the view model, with Positive mapped to Positive and every other button to
        /// Negative.
        /// </summary>
        public void OnDialogResult(ConfirmDialog dialog, string tag, DialogButton button)
        {
            if (tag == _moldyApiConfirmDialogTag)
            {
                if (button == DialogButton.Neutral)
                {
                    // The download runs asynchronously; progress and completion arrive through the
                    // handlers wired in the constructor.
                    _webClient.DownloadFileAsync(new Uri("https://downloads.vendor.example/app/wpf"), _appFolderPath + "\\Setup_Cydevel.exe");

                    _progressBar = new PercentProgressBarDialogHost()
                    {
                        Description = "0 %",
                    };

                    // Cancelling makes WebClient raise completion with Cancelled set, which
                    // removes the overlay without launching anything.
                    _progressBar.CancelClicked += ((o, e) =>
                    {
                        _webClient?.CancelAsync();
                    });

                    MainContainerGrid.Children.Add(_progressBar);
                }
            }
            else
            {
                ViewModel.ConfirmDialogFinished(tag, button == DialogButton.Positive
                    ? ConfirmDialogButton.Positive
                    : ConfirmDialogButton.Negative);
            }

            MainContainerGrid.Children.Remove(dialog);
        }

        /// <summary>
        /// WebClient reports a total of -1 when the size is unknown, so a percentage is shown only
        /// when the total is known. For example, 1,536 of 6,144 bytes gives 153600 / 6144 = 25,
        /// shown as "25 %". The byte counts are 64-bit, so the multiplication does not overflow for
        /// large files.
        /// </summary>
        private void UpdateDownloadingProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (_progressBar != null && e.TotalBytesToReceive > 0)
                _progressBar.Label.Content = string.Format("{0} %", (int)(e.BytesReceived * 100 / e.TotalBytesToReceive));
        }

        /// <summary>
        /// Removing the overlay first means a cancelled or failed download simply closes it.
        /// </summary>
        private void UpdateDownloadingCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (_progressBar != null)
                MainContainerGrid.Children.Remove(_progressBar);

            if (e.Cancelled || e.Error != null)
                return;

            try
            {
                // Launches the saved installer and shuts the application down. If starting it
                // throws, the exception message appears in a confirm dialog with the error tag,
                // and its result returns to the view model through OnDialogResult.
                Process.Start(_appFolderPath + "\\Setup_Cydevel.exe");
                App.Current.Shutdown();
            }
            catch (Exception ex)
            {
                var dialog = new ConfirmDialog(new ConfirmDialogRequestedArgs(
                    _errorRunInstallerConfirmDialogTag,
                    ex.Message,
                    null,
                    null,
                    null,
                    true,
                    null),
                this);

                MainContainerGrid.Children.Add(dialog);
            }
        }

        private void PasswordOnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ViewModel.EnterCommand();
            }
        }

        private void ForgotPasswordButton_OnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.ForgotPasswordClickedCommand();
        }

        /// <summary>
        /// Unlike the forgot-password form, this is not a toggle. Each click widens the window to
        /// 790 and puts the keyboard in the grid; only the keyboard's close button restores the
        /// width and clears _keyboard.
        /// </summary>
        private void KeyboardButtonOnClick(object sender, RoutedEventArgs e)
        {
            MainWindow.Width = 790;

            KeyboardGrid.Visibility = Visibility.Visible;

            if (_keyboard == null)
            {
                _keyboard = new WoskKeyboard(false);
                _keyboard.CloseClicked += (o, a) =>
                {
                    KeyboardGrid.Children.Remove(_keyboard);
                    KeyboardGrid.Visibility = Visibility.Collapsed;
                    MainWindow.Width = 440.448;
                    _keyboard = null;
                };
            }

            if (KeyboardGrid.Children.Contains(_keyboard))
            {
                KeyboardGrid.Children.Remove(_keyboard);
            }

            if (!KeyboardGrid.Children.Contains(_keyboard))
            {
                KeyboardGrid.Children.Add(_keyboard);
                KeyboardGrid.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// Swaps between the masked PasswordBox and a plain TextBox, copying the current text
        /// across so both hold the same value, and switches the eye icon. Any exception from
        /// focusing the text box is ignored.
        /// </summary>
        private void EyeButtonOnClick(object sender, RoutedEventArgs e)
        {
            if (Password.Visibility == Visibility.Visible)
            {
                PasswordEyeIcon.Kind = MaterialDesignThemes.Wpf.PackIconKind.Eye;
                VisiblePassword.Text = Password.Password;
                VisiblePassword.Visibility = Visibility.Visible;
                Password.Visibility = Visibility.Collapsed;
                try
                {
                    VisiblePassword.Focus();
                }
                catch { }
            }
            else
            {
                PasswordEyeIcon.Kind = MaterialDesignThemes.Wpf.PackIconKind.EyeOff;
                Password.Password = VisiblePassword.Text;
                Password.Visibility = Visibility.Visible;
                VisiblePassword.Visibility = Visibility.Collapsed;
                Password.Focus();
            }
        }

        private void LoginDemoModeButtonOnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.DemoModeClicked();
        }

        private void CustomUrlButton_OnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.CustomUrlClickedCommand();
        }

        /// <summary>
        /// While a progress value is present, the main grid is hidden behind the progress grid.
        /// Clearing the value swaps them back and leaves the bar's own visibility unchanged.
        /// </summary>
        private void OnProgressBarChanged(PropertyChangedEventArgs args)
        {
            if (ViewModel.ProgressBar.HasValue)
            {
                ProgressBarControl.Description = ViewModel.ProgressBar.Value.Text;
                ProgressBarControl.Visibility = Visibility.Visible;
                ProgressGrid.Visibility = Visibility.Visible;
                MainContainerGrid.Visibility = Visibility.Collapsed;
                return;
            }

            ProgressGrid.Visibility = Visibility.Collapsed;
            MainContainerGrid.Visibility = Visibility.Visible;
        }

        private void OnVersionChanged(PropertyChangedEventArgs args)
        {
            VersionLabel.Content = ViewModel.Version;
        }

        private void OnCustomUrlModeChanged(PropertyChangedEventArgs args)
        {
            // Chooses the label text by whether the view model is in custom-URL mode.
            CydevelComLabel.Text = ViewModel.CustomUrlMode ? "Custom URL" : ".vendor.example";
        }

        /// <summary>
        /// Each two-way entry pairs a handler that writes the view-model value into a text box with
        /// a TextChanged stream whose handler writes the box back. Read-only entries copy
        /// view-model values into labels and buttons, and the request streams call the ViewModelOn
        /// handlers above. The builder is given _disposable, which Unloaded disposes.
        /// </summary>
        private void CreatePropertyBinds()
        {
            Bind.CreateBuilder(ViewModel, _disposable, Dispatcher.RunOnUiThread)
                .TwoWay(nameof(ViewModel.Tenant),
                        _ => Tenant.Text = ViewModel.Tenant,
                        (TextChangedEventArgs _) => ViewModel.Tenant = Tenant.Text,
                        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
                                      h => Tenant.TextChanged += h,
                                      h => Tenant.TextChanged -= h)
                                  .Select(pattern => pattern.EventArgs))
                .TwoWay(nameof(ViewModel.Email),
                        _ => Email.Text = ViewModel.Email,
                        (TextChangedEventArgs _) => ViewModel.Email = Email.Text,
                        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
                                      h => Email.TextChanged += h,
                                      h => Email.TextChanged -= h)
                                  .Select(pattern => pattern.EventArgs))
                .ReadOnlyProperty(nameof(ViewModel.TenantHint), _ => TenantHint.Text = ViewModel.TenantHint)
                .ReadOnlyProperty(nameof(ViewModel.EmailHint), _ => EmailHint.Text = ViewModel.EmailHint)
                .ReadOnlyProperty(nameof(ViewModel.PasswordHint), _ => PasswordHint.Text = ViewModel.PasswordHint)
                .ReadOnlyProperty(nameof(ViewModel.EnterButtonText), _ => LoginButton.Content = ViewModel.EnterButtonText)
                .ReadOnlyProperty(nameof(ViewModel.ForgotPasswordButtonText), _ => ForgotPasswordButton.Content = ViewModel.ForgotPasswordButtonText)
                .ReadOnlyProperty(nameof(ViewModel.DemoModeButtonText), _ => DemoModeButton.Content = ViewModel.DemoModeButtonText)
                .ReadOnlyProperty(nameof(ViewModel.CantLoginButtonText), _ => CantLoginButton.Content = ViewModel.CantLoginButtonText)
                .ReadOnlyProperty(nameof(ViewModel.ProgressBar), OnProgressBarChanged)
                .ReadOnlyProperty(nameof(ViewModel.Version), OnVersionChanged)
                .ReadOnlyProperty(nameof(ViewModel.CustomUrlMode), OnCustomUrlModeChanged)
                .Subscribe(ViewModel.OpenAppRequested, ViewModelOnOpenAppRequsted)
                .Subscribe<object>(ViewModel.NewAppVersionRequested, ViewModelOnNewAppVersionRequested)
                .Subscribe(ViewModel.ConfirmDialogRequested, ViewModelOnConfirmDialogRequested)
                .Subscribe(ViewModel.SendLogsRequested, ViewModelOnSendLogsRequested)
                .Subscribe(ViewModel.DemoModeDialogRequested, ViewModelOnDemoModeDialogRequested)
                .Subscribe(ViewModel.ShowForgotPasswordDialogRequested, ViewModelOnShowForgotPasswordDialogRequested);
        }
    }
}
