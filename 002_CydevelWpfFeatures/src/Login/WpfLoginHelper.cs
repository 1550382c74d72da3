/*
 * Opens the WPF login window for the shared login flow and reports that logout is always possible.
 * All window work is marshalled onto the UI thread through the application dispatcher.
 */
using Cydevel.Wpf.Features.Login;

namespace Cydevel.Wpf.Features.Login {
    internal sealed class WpfLoginHelper : Cydevel.Core.Features.Login.LoginHelper {
        public WpfLoginHelper(Cydevel.Core.Features.Infrastructure.IGlobalAlertDialogService globalAlertDialogService, Cydevel.Core.Features.Login.IAccountService accountService, Cydevel.Core.Features.Analytics.ILogger logger) : base(accountService, logger) {
        }

        protected override void OpenLoginScreen(Cydevel.Core.Features.Login.LoginMode loginMode) {
            // A dialog login opens modally and topmost, while existing windows stay open;
            // otherwise the login window replaces the navigation windows.
            if (loginMode.AsDialog) {
                Cydevel.Wpf.Features.Helpers.DispatcherExtensions.RunOnUiThread(System.Windows.Application.Current.Dispatcher, new System.Action(() => {
                    new LoginWindow(loginMode) {
                        Topmost = true
                    }.ShowDialog();
                }));
            }
            else {
                Cydevel.Wpf.Features.Helpers.DispatcherExtensions.RunOnUiThread(System.Windows.Application.Current.Dispatcher, new System.Action(() => {
                    var loginWindow = new LoginWindow(loginMode);
                    loginWindow.Show();

                    // The login window is shown first, so it is already open when every open
                    // NavigationWindow is closed; other window types stay open.
                    foreach (var window in System.Windows.Application.Current.Windows) {
                        if (window is Cydevel.Wpf.Features.Infrastructure.NavigationWindow navigationWindow) {
                            navigationWindow.Close();
                        }
                    }
                }));
            }
        }

        protected override bool IsLogoutPossible() {
            return true;
        }
    }
}
