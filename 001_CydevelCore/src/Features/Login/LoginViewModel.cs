/*
 * Drives the login screen through three calls. CreateCommand stores the login mode and fills the
 * tenant and e-mail from it. StartCommand, once the screen is shown, carries out what the mode
 * asks for: it signs out a forced logout, signs in to a still signed-in account, or opens the app
 * for an authorized or offline start. EnterCommand and EnterDemoModeCommand check the input and go
 * through RunLogin. RunLogin shows a full-screen progress bar, reports every failure through a
 * confirm dialog, and raises OpenAppRequested on success. The progress bar also serves as the busy
 * flag that stops a second login from starting.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Rest;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.DemoMode;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.Login
{
    /// <summary>
    /// Backs the login screen: tenant, e-mail and password, demo mode, a custom server URL, and the
    /// work a login mode leaves to the screen (signing out a forced logout, signing straight in when
    /// the mode asks for it).
    /// </summary>
    public class LoginViewModel : NotifyObject
    {
        /// <summary>
        /// The window compares this tag's text to offer the installer download.
        /// </summary>
        private const string _moldyApiConfirmDialogTag = nameof(_moldyApiConfirmDialogTag);
        /// <summary>
        /// Of these tags, only the update tag is acted on, in ConfirmDialogFinished. The
        /// login-error and logout-message dialogs do nothing when they close.
        /// </summary>
        private const string _updateAppConfirmDialogTag = nameof(_updateAppConfirmDialogTag);
        private const string _loginErrorConfirmDialogTag = nameof(_loginErrorConfirmDialogTag);
        private const string _logoutMessageConfirmDialogTag = nameof(_logoutMessageConfirmDialogTag);

        private readonly IAccountService _accountService;
        private readonly IAppVersionService _appVersionService;
        private readonly ILogger _logger;

        /// <summary>
        /// Set by CreateCommand and read by StartCommand. If StartCommand runs first, it sees null
        /// and returns without doing anything.
        /// </summary>
        private LoginMode _loginMode;
        private string _tenant;
        private string _email;
        private string _password;
        private bool _customUrlMode;
        /// <summary>
        /// When this holds a value, a login is running. EnterCommand and EnterDemoModeCommand
        /// return at once in that case.
        /// </summary>
        private Maybe<ProgressBarInfo> _progressBar;

        public LoginViewModel(IAccountService accountService, IAppVersionService appVersionService, ILogger logger)
        {
            _accountService = accountService ?? throw new ArgumentNullException(nameof(accountService));
            _appVersionService = appVersionService ?? throw new ArgumentNullException(nameof(appVersionService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Raised with the signed-in account once the program may open.
        /// </summary>
        public ViewRequest<AccountContext> OpenAppRequested { get; } = new ViewRequest<AccountContext>();
        public ViewRequest NewAppVersionRequested { get; } = new ViewRequest();
        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequested { get; } = new ViewRequest<ConfirmDialogRequestedArgs>();
        public ViewRequest SendLogsRequested { get; } = new ViewRequest();
        public ViewRequest DemoModeDialogRequested { get; } = new ViewRequest();
        public ViewRequest ShowForgotPasswordDialogRequested { get; } = new ViewRequest();

        public string Tenant
        {
            get => _tenant;
            set => Set(ref _tenant, value);
        }

        public string Email
        {
            get => _email;
            set => Set(ref _email, value);
        }

        public string Password
        {
            get => _password;
            set => Set(ref _password, value);
        }

        /// <summary>
        /// When set, Tenant holds the whole address of the server instead of a tenant name.
        /// </summary>
        public bool CustomUrlMode
        {
            get => _customUrlMode;
            private set => Set(ref _customUrlMode, value);
        }

        public Maybe<ProgressBarInfo> ProgressBar
        {
            get => _progressBar;
            private set => Set(ref _progressBar, value);
        }

        public string Version => _appVersionService.Version;

        public string TenantHint => CommonResources.login_account;
        public string EmailHint => CommonResources.login_hint;
        public string PasswordHint => CommonResources.login_password;
        public string EnterButtonText => CommonResources.login_enter;
        public string ForgotPasswordButtonText => CommonResources.forgot_password_button_text;
        public string DemoModeButtonText => CommonResources.login_demo_mode;
        public string CantLoginButtonText => CommonResources.cant_login;

        /// <summary>
        /// Fills the fields from the mode: the account to sign in to or out of, the tenant to add a
        /// user to, or else the current account.
        /// </summary>
        public void CreateCommand(LoginMode loginMode)
        {
            // The subtypes are matched in order. The LoginMode.Logout case covers both Force and
            // SwitchToAnotherUserIfPossible, and the default case covers Start.
            _loginMode = loginMode ?? throw new ArgumentNullException(nameof(loginMode));

            switch (loginMode)
            {
                case LoginMode.Login.LoginTo loginTo:
                    Tenant = loginTo.To.AccountId.Tenant;
                    Email = loginTo.To.AccountId.Login;
                    break;
                case LoginMode.Login.FastUserAdding fastUserAdding:
                    Tenant = fastUserAdding.Tenant.Name;
                    // The e-mail is cleared because a new user of the same tenant is being added.
                    Email = null;
                    break;
                case LoginMode.Logout logout:
                    Tenant = logout.LogoutFromAccount.AccountId.Tenant;
                    Email = logout.LogoutFromAccount.AccountId.Login;
                    break;
                default:
                    // The most recently updated stored account, skipping the demo tenant, fills
                    // the fields. With no such account, both fields become null.
                    var current = _accountService.GetAccounts()
                        .OrderByDescending(t => t.LastUpdate)
                        .FirstOrDefault(t => t.AccountId.Tenant != DemoData.Account.Tenant);
                    Tenant = current?.AccountId.Tenant;
                    Email = current?.AccountId.Login;
                    break;
            }

            // The password is always cleared, whatever the mode.
            Password = null;
            // The mode is taken from the tenant text, so a stored server address reopens in URL
            // mode and a tenant name reopens in name mode.
            CustomUrlMode = !string.IsNullOrWhiteSpace(Tenant) && Tenant.IsTenantCustomUrl();
        }

        /// <summary>
        /// Runs once the screen is shown.
        /// </summary>
        public async Task StartCommand()
        {
            // A forced logout is handled before ShouldStartLogin is checked. The account's context
            // signs it out, and the reason is shown only when Message has text.
            if (_loginMode is LoginMode.Logout.Force force)
            {
                _logger.Log("LOGIN: forced logout");
                var accountContext = await _accountService.GetAccountContextAsync(force.LogoutFromAccount.AccountId).ConfigureAwait(false);
                await accountContext.Logout().ConfigureAwait(false);
                if (!string.IsNullOrWhiteSpace(force.Message))
                {
                    ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_logoutMessageConfirmDialogTag, force.Message));
                }

                return;
            }

            if (_loginMode == null || !_loginMode.ShouldStartLogin)
            {
                return;
            }

            if (_loginMode is LoginMode.Login.LoginTo loginTo)
            {
                var to = loginTo.To;
                // The login runs on its own only while the account is still signed in. Otherwise
                // the filled fields wait for the password.
                if (to.IsLoggedIn())
                {
                    await RunLogin(() => _accountService.Login(to)).ConfigureAwait(false);
                }

                return;
            }

            if (_loginMode is LoginMode.Login.Start)
            {
                // At application start, an authorized account opens the app at once. If there is
                // none, the offline context is tried next. If both fail, the screen simply waits
                // for input.
                var authorized = await _accountService.IsAuthorizedAsync().ConfigureAwait(false);
                if (authorized.IsAuthorized)
                {
                    OpenAppRequested.OnNext(authorized.AccountContext.Value);
                    return;
                }

                // Without the server the last account still opens when it signed in offline.
                var offline = await _accountService.TryGetOfflineCurrentAccountContext().ConfigureAwait(false);
                if (offline != null && offline.HasValue)
                {
                    OpenAppRequested.OnNext(offline.Value);
                }
            }
        }

        public async Task EnterCommand()
        {
            // This ignores a second press while a login is still running.
            if (ProgressBar.HasValue)
            {
                return;
            }

            // Tenant and e-mail are trimmed before they are checked. The password is not trimmed;
            // it only has to be non-empty, so a password of spaces passes.
            var tenant = Tenant?.Trim();
            var email = Email?.Trim();

            if (string.IsNullOrWhiteSpace(tenant) || string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(Password))
            {
                ShowError(CommonResources.common_fill_all_fields);
                return;
            }

            if (!EmailValidator.IsValidEMail(email))
            {
                ShowError(CommonResources.wrong_email_format);
                return;
            }

            var tenantIsUrl = tenant.IsTenantCustomUrl();
            // The text must match the current mode, and the URL built from it must be absolute and
            // well formed. For example, a full address typed while in tenant-name mode gives the
            // wrong_tenant error.
            if (CustomUrlMode != tenantIsUrl || !Uri.IsWellFormedUriString(ApplicationRestApi.GetUrl(tenant), UriKind.Absolute))
            {
                ShowError(CommonResources.wrong_tenant);
                return;
            }

            // The password is copied here, so the login uses the value that was just checked.
            var password = Password;
            await RunLogin(() => _accountService.Login(tenant, email, password)).ConfigureAwait(false);
        }

        public void DemoModeClicked()
        {
            DemoModeDialogRequested.OnNext();
        }

        /// <summary>
        /// Signs in to the fixed demo account.
        /// </summary>
        public async Task EnterDemoModeCommand()
        {
            if (ProgressBar.HasValue)
            {
                return;
            }

            // RunLogin gives back a value only on a successful login, so the demo-mode analytics
            // event is sent only then.
            var accountContext = await RunLogin(() => _accountService.Login(DemoData.Account.Tenant, DemoData.Account.Login, DemoData.Account.Password)).ConfigureAwait(false);
            if (accountContext != null && accountContext.HasValue)
            {
                accountContext.Value.Resolver.Resolve<IAnalyticsService>().DemoModeEntered();
            }
        }

        /// <summary>
        /// "Can't log in": the user sends the logs to support.
        /// </summary>
        public void SendCommand()
        {
            SendLogsRequested.OnNext();
        }

        public void ForgotPasswordClickedCommand()
        {
            ShowForgotPasswordDialogRequested.OnNext();
        }

        /// <summary>
        /// Switches between a tenant name and a whole server address; the field is emptied because
        /// one is never valid as the other.
        /// </summary>
        public void CustomUrlClickedCommand()
        {
            CustomUrlMode = !CustomUrlMode;
            // The tenant field is emptied because its old text would not pass the mode check in
            // EnterCommand.
            Tenant = null;
        }

        public void ConfirmDialogFinished(string tag, ConfirmDialogButton button)
        {
            // A positive answer to the invalid-API-key dialog asks the view for the new version.
            // Every other tag and answer is ignored here.
            if (tag == _updateAppConfirmDialogTag && button == ConfirmDialogButton.Positive)
            {
                NewAppVersionRequested.OnNext();
            }
        }

        /// <summary>
        /// Shows the progress while the login runs and reports how it ended; the context is given
        /// back only when the login succeeded.
        /// </summary>
        private async Task<Maybe<AccountContext>> RunLogin(Func<Task<Tuple<Result<LoginStatus>, Maybe<AccountContext>>>> login)
        {
            // This full-screen progress bar is also what the busy checks in the commands look at.
            ProgressBar = new ProgressBarInfo(CommonResources.common_loading, ProgressBarInfo.ProgressBarType.FullScreen);
            Tuple<Result<LoginStatus>, Maybe<AccountContext>> result;
            try
            {
                result = await login().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Any exception from the login is logged and shown as the server not being
                // reachable. No context is returned.
                _logger.Log("LOGIN: " + e.Message);
                ShowError(CommonResources.login_server_not_reachable);
                return null;
            }
            finally
            {
                // The progress bar is cleared before any error dialog or OpenAppRequested is
                // raised, whether the login ended in success, failure or an exception.
                ProgressBar = null;
            }

            // A failed result shows the error text it carries and returns no context.
            if (result.Item1.Failure)
            {
                ShowError(result.Item1.Error);
                return null;
            }

            switch (result.Item1.Value)
            {
                case LoginStatus.Ok:
                    // The password is cleared only on success. OpenAppRequested takes the context
                    // from Item2, which this case reads without checking that it has a value.
                    Password = null;
                    OpenAppRequested.OnNext(result.Item2.Value);
                    return result.Item2;
                case LoginStatus.UserNotFound:
                    ShowError(ApiResponseResources.user_does_not_exists);
                    break;
                case LoginStatus.UserBlocked:
                    ShowError(ApiResponseResources.user_blocked);
                    break;
                case LoginStatus.MoldyApi:
                    // An outdated API gets a dialog with an update action and no ordinary buttons.
                    // The window handles it by this tag.
                    ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_moldyApiConfirmDialogTag, ApiResponseResources.moldy_api,
                        null, null, null, true, CommonResources.common_update));
                    break;
                case LoginStatus.InvalidApikey:
                    // An invalid API key offers "update" or "later". The answer comes back through
                    // ConfirmDialogFinished.
                    ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_updateAppConfirmDialogTag, ApiResponseResources.invalid_api_key_description,
                        null, CommonResources.common_update, CommonResources.common_later));
                    break;
                case LoginStatus.NoDepartments:
                    ShowError(ApiResponseResources.no_departments_login);
                    break;
                default:
                    // A status not handled above throws out of RunLogin, and on through
                    // EnterCommand or StartCommand.
                    throw new ArgumentOutOfRangeException(nameof(result.Item1.Value), result.Item1.Value, null);
            }

            // Every status except Ok ends here with no context.
            return null;
        }

        private void ShowError(string message)
        {
            // Every login error goes through the same tag, so none of them starts an action when
            // its dialog closes.
            ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_loginErrorConfirmDialogTag, message));
        }
    }
}
