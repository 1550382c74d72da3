/*
 * Decides what the UI does on login and logout requests. It either switches straight to an already
 * logged-in account through the account service, or opens the login screen a subclass supplies.
 * Both requests are serialized by their own async lock, separate from the account service's lock,
 * and run as fire-and-forget async void methods.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Helpers;
using Nito.AsyncEx;

namespace Cydevel.Core.Features.Login
{
    public abstract class LoginHelper : ILoginHelper
    {
        private readonly IAccountService _accountService;
        private readonly ILogger _logger;
        readonly AsyncLock _locker = new AsyncLock();

        protected abstract void OpenLoginScreen(LoginMode loginMode);

        protected abstract bool IsLogoutPossible();

        protected LoginHelper(IAccountService accountService, ILogger logger)
        {
            _accountService = accountService ?? throw new ArgumentNullException(nameof(accountService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async void Login(LoginMode.Login loginMode)
        {
            using (await _locker.LockAsync().ConfigureAwait(false))
            {
                // A target account that still holds a login is switched to directly; any other
                // mode shows the login screen.
                if (loginMode is LoginMode.Login.LoginTo loginTo && loginTo.To.IsLoggedIn())
                {
                    await _accountService.Login(loginTo.To);
                    return;
                }

                OpenLoginScreen(loginMode);
            }
        }

        /// <summary>
        /// Picks a logout path in order. If logout is blocked or the account is already logged out,
        /// it does nothing. Force opens the login screen. A single stored account opens the screen
        /// and then logs its context out. Otherwise it logs out and switches to another logged-in
        /// account, or opens the screen in Force mode when none exists.
        /// </summary>
        public async void Logout(LoginMode.Logout logoutMode, AccountContext logoutFromAccountContext)
        {
            if (logoutFromAccountContext == null)
                throw new ArgumentNullException(nameof(logoutFromAccountContext));

            using (await _locker.LockAsync().ConfigureAwait(false))
            {
                if (!IsLogoutPossible())
                {
                    return;
                }

                if (!logoutMode.LogoutFromAccount.IsLoggedIn())
                    return;

                if (logoutMode is LoginMode.Logout.Force)
                {
                    _logger.Log("LOGOUT: logoutMode is LoginMode.Logout.Force");
                    OpenLoginScreen(logoutMode);
                    return;
                }

                var accounts = _accountService.GetAccounts();
                if (accounts.Count == 1)
                {
                    _logger.Log("LOGOUT: only 1 account, switch to login");
                    OpenLoginScreen(logoutMode);
                    // The screen is opened first; the context is logged out afterwards.
                    await logoutFromAccountContext.Logout();
                    return;
                }

                var anotherLoggedAccountMaybe = GetAnotherLoggedAccount(logoutMode.LogoutFromAccount, accounts);

                if (anotherLoggedAccountMaybe.HasValue)
                {
                    _logger.Log("LOGOUT: logout current and go to another account");
                    await logoutFromAccountContext.Logout();

                    await _accountService.Login(anotherLoggedAccountMaybe.Value);
                    return;
                }

                _logger.Log("LOGOUT: no another logged accounts. Go to login");
                // The context is not logged out on this path; a Force mode carrying the same
                // account and dialog setting goes to the screen instead.
                OpenLoginScreen(new LoginMode.Logout.Force(logoutMode.AsDialog, logoutMode.LogoutFromAccount, null));
            }
        }

        /// <summary>
        /// First account with a different id that is still logged in. With current A, B logged out
        /// and C logged in, it gives C; with no match, FirstOrDefault gives null.
        /// </summary>
        private static Maybe<Database.ApplicationDatabase.Entities.Account> GetAnotherLoggedAccount(Database.ApplicationDatabase.Entities.Account currentAccount, System.Collections.Generic.IEnumerable<Database.ApplicationDatabase.Entities.Account> accounts)
        {
            return accounts.FirstOrDefault(t => t.AccountId != currentAccount.AccountId && t.IsLoggedIn());
        }
    }
}
