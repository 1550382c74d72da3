/*
 * Keeps track of which signed-in account is current and hands out per-account contexts, each built
 * by a dependency container from the current tenant's composition root. Contexts are cached by
 * AccountId through weak references, while _currentAccountContext holds the current one strongly.
 * Every public member takes _lock, and the private helpers expect it to be held already. The
 * constructor starts restoring the last logged-in account without waiting. Both Login overloads
 * switch the tenant, build or reuse a context, persist the account, and only then raise
 * CurrentAccountContextChanged, outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Ioc;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Resources.Strings;
using Nito.AsyncEx;
using Token = Cydevel.Core.Api.Cydevel.Data.Token;

namespace Cydevel.Core.Features.Login
{
    internal sealed class AccountService : IAccountService
    {
        private readonly ITenantService _tenantService;
        private readonly IApplicationNetworkManager _applicationNetworkManager;
        private readonly IAccountRepository _accountRepository;
        private readonly IAccountContextService<Features.User.IUserService> _userService;
        private readonly ITenantContextService<IAccountCompositionRootService> _accountCompositionRootService;
        /// <summary>
        /// Context of the account that is logged in now. It is held strongly, so its weak cache
        /// entry cannot be collected. Init, TryGetOfflineCurrentAccountContext and both Login
        /// overloads replace it.
        /// </summary>
        private Maybe<AccountContext> _currentAccountContext;
        /// <summary>
        /// Cache of built contexts per account. Weak references let a context that nothing else
        /// holds be collected; the next lookup then rebuilds it from the account.
        /// </summary>
        private readonly Dictionary<AccountId, WeakReference<AccountContext>> _accountContexts = new Dictionary<AccountId, WeakReference<AccountContext>>();
        /// <summary>
        /// Serializes every public member. Nito AsyncEx's AsyncLock is not reentrant, so code
        /// already inside it must call the private helpers, not the public lookups.
        /// </summary>
        private readonly AsyncLock _lock = new AsyncLock();

        /// <summary>
        /// Raised after a successful Login with the previous and new contexts, once the lock has
        /// been released.
        /// </summary>
        public Event<AccountContextChangedArgs> CurrentAccountContextChanged { get; } = new Event<AccountContextChangedArgs>();

        public AccountService(IAccountRepository accountRepository, IAccountContextService<Features.User.IUserService> userService, ITenantService tenantService,
            ITenantContextService<IAccountCompositionRootService> accountCompositionRootService,
            IApplicationNetworkManager applicationNetworkManager)
        {
            _tenantService = tenantService ?? throw new ArgumentNullException(nameof(tenantService));
            _applicationNetworkManager = applicationNetworkManager ?? throw new ArgumentNullException(nameof(applicationNetworkManager));
            _accountCompositionRootService = accountCompositionRootService ?? throw new ArgumentNullException(nameof(accountCompositionRootService));
            _accountRepository = accountRepository ?? throw new ArgumentNullException(nameof(accountRepository));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            // Starts restoring the saved current account without awaiting it, so the constructor
            // can return before _currentAccountContext is set.
            Init();
        }

        /// <summary>
        /// Restores a context only when the stored current account is still logged in and a tenant
        /// context is already current; otherwise _currentAccountContext stays empty.
        /// </summary>
        private async void Init()
        {
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                var currentAccount = await _accountRepository.GetCurrentAccountAsync().ConfigureAwait(false);
                if (currentAccount.HasValue && currentAccount.Value.IsLoggedIn())
                {
                    if (_tenantService.GetCurrentTenantContext().HasValue)
                    {
                        var tenantContext = _tenantService.GetCurrentTenantContext().Value;
                        // Builds a fresh container for the account on top of the tenant's resolver
                        // and resolves the AccountContext from it.
                        _currentAccountContext = _accountCompositionRootService.GetService(tenantContext).CreateAndConfigureContainer(tenantContext.Resolver, currentAccount.Value).Resolve<AccountContext>();
                    }

                    if (_currentAccountContext.HasValue)
                    {
                        _accountContexts[currentAccount.Value.AccountId] = new WeakReference<AccountContext>(_currentAccountContext.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Gives a context for the stored current account only when it has no token or already
        /// carries the offline placeholder token for its user. An account with any other token, or
        /// no stored account, gives null.
        /// </summary>
        public async Task<Maybe<AccountContext>> TryGetOfflineCurrentAccountContext()
        {
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                var currentAccount = await _accountRepository.GetCurrentAccountAsync().ConfigureAwait(false);
                if (currentAccount.HasValue)
                {
                    if (currentAccount.Value.DeserializedToken == null ||
                        currentAccount.Value.DeserializedToken.AccessToken == Token.GetOfflineInvalidToken(currentAccount.Value.User.Id).AccessToken)
                    {
                        // Turns a missing token into the offline placeholder. The account is saved
                        // back with it below, so later calls take this same branch.
                        currentAccount.Value.DeserializedToken = Token.GetOfflineInvalidToken(currentAccount.Value.User.Id);
                        // Without a current tenant no context is built, and whatever
                        // _currentAccountContext held before is cached and returned.
                        if (_tenantService.GetCurrentTenantContext().HasValue)
                        {
                            var tenantContext = _tenantService.GetCurrentTenantContext().Value;
                            _currentAccountContext = _accountCompositionRootService.GetService(tenantContext).CreateAndConfigureContainer(tenantContext.Resolver, currentAccount.Value).Resolve<AccountContext>();
                        }

                        if (_currentAccountContext.HasValue)
                        {
                            _accountContexts[currentAccount.Value.AccountId] = new WeakReference<AccountContext>(_currentAccountContext.Value);
                        }

                        await _accountRepository.SetCurrentAccount(currentAccount.Value).ConfigureAwait(false);
                        return _currentAccountContext;
                    }
                    else
                        return null;
                }

                return null;
            }

        }

        /// <summary>
        /// Blocking variant: it takes the lock synchronously and reads the repository only on a
        /// cache miss. First throws when no stored account has this id.
        /// </summary>
        public AccountContext GetAccountContext(AccountId accountId)
        {
            using (_lock.Lock())
            {
                return GetAccountContext(accountId, () => _accountRepository.GetAccounts().First(t => t.AccountId == accountId), _tenantService.GetTenantContext(accountId.Tenant));
            }
        }

        /// <summary>
        /// Awaiting variant of the lookup. The repository is read only on a cache miss, and First
        /// throws when no stored account matches.
        /// </summary>
        public async Task<AccountContext> GetAccountContextAsync(AccountId accountId)
        {
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                return await GetAccountContextAsync(accountId, () => _accountRepository.GetAccounts().First(t => t.AccountId == accountId),
                    _tenantService.GetTenantContext(accountId.Tenant)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Cache-first lookup that expects the caller to hold _lock. getAccount runs only on a miss
        /// or when the weak target was collected. The rebuilt context is stored under
        /// account.AccountId, which every caller keeps equal to accountId.
        /// </summary>
        private AccountContext GetAccountContext(AccountId accountId, Func<Account> getAccount, TenantContext tenantContext)
        {
            if (_accountContexts.TryGetValue(accountId, out var accountContextRef) && accountContextRef.TryGetTarget(out var accountContext))
            {
                return accountContext;
            }

            var account = getAccount();

            accountContext = _accountCompositionRootService.GetService(tenantContext).CreateAndConfigureContainer(tenantContext.Resolver, account).Resolve<AccountContext>();
            _accountContexts[account.AccountId] = new WeakReference<AccountContext>(accountContext);
            return accountContext;
        }

        private Task<AccountContext> GetAccountContextAsync(AccountId accountId, Func<Account> getAccount, TenantContext tenantContext)
        {
            // Runs the synchronous lookup as a task from Task.Factory.StartNew. It takes no lock,
            // so the awaiting caller holds _lock across it.
            return Task.Factory.StartNew(() => GetAccountContext(accountId, getAccount, tenantContext));
        }


        public Maybe<AccountContext> GetCurrentAccountContext()
        {
            using (_lock.Lock())
            {
                return _currentAccountContext;
            }
        }

        public async Task<Maybe<AccountContext>> GetCurrentAccountContextAsync()
        {
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                return _currentAccountContext;
            }
        }

        public List<Account> GetAccounts()
        {
            using (_lock.Lock())
            {
                return _accountRepository.GetAccounts();
            }
        }

        public async Task<List<Account>> GetAccountsAsync()
        {
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                return await _accountRepository.GetAccountsAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Authorized means a current context exists, is not in demo mode and its account is logged
        /// in. The context itself is returned either way.
        /// </summary>
        public IsAuthorizedArgs IsAuthorized()
        {
            using (_lock.Lock())
            {
                return new IsAuthorizedArgs(_currentAccountContext.HasValue && !_currentAccountContext.Value.IsDemoMode &&
                                            _currentAccountContext.Value.Account.IsLoggedIn(), _currentAccountContext);
            }
        }

        /// <summary>
        /// Unlike IsAuthorized, this does not test IsDemoMode, so a logged-in demo account counts
        /// as authorized here.
        /// </summary>
        public async Task<IsAuthorizedArgs> IsAuthorizedAsync()
        {
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                return new IsAuthorizedArgs(_currentAccountContext.HasValue && _currentAccountContext.Value.Account.IsLoggedIn(), _currentAccountContext);
            }
        }

        /// <summary>
        /// Signs in with credentials: it checks the arguments and email format, switches the
        /// current tenant, requests a token, builds or reuses the account context and loads the
        /// user. Only then does it make the context current and save the account. A server refusal
        /// comes back as a successful Result holding a non-Ok LoginStatus, while transport and
        /// user-loading errors give failed Results. In every non-Ok case the current context is
        /// left unchanged.
        /// </summary>
        public async Task<Tuple<Result<LoginStatus>, Maybe<AccountContext>>> Login(string tenant, string login, string password)
        {
            // A blank tenant or login, or an empty password, throws ArgumentException whose
            // message is just the parameter name.
            if (string.IsNullOrWhiteSpace(tenant))
                throw new ArgumentException(nameof(tenant));

            if (string.IsNullOrWhiteSpace(login))
                throw new ArgumentException(nameof(login));

            if (string.IsNullOrEmpty(password))
                throw new ArgumentException(nameof(password));

            // A malformed email fails before the lock is taken or any network call is made.
            if (!EmailValidator.IsValidEMail(login))
            {
                return Tuple.Create(Result.Fail<LoginStatus>(CommonResources.wrong_email_format), (Maybe<AccountContext>)null);
            }

            bool currentAccountContextChanged = false;
            Maybe<AccountContext> oldAccountContext = null;
            Maybe<AccountContext> newAccountContext = null;
            Account newAccount = null;
            try
            {
                // The lock covers the whole sequence. The finally block runs after it is released,
                // so event handlers can call back into this service.
                using (await _lock.LockAsync().ConfigureAwait(false))
                {
                    var tenantResult = await _applicationNetworkManager.GetTenantModel(tenant).ConfigureAwait(false);

                    Database.ApplicationDatabase.Entities.Tenant tenantModel;

                    // If the tenant lookup fails, login still proceeds with a local tenant record
                    // using RUB and no referral. A successful lookup keeps its currency,
                    // defaulting to RUB when null.
                    if (tenantResult.Failure || tenantResult.Value == null)
                    {
                        tenantModel = new Database.ApplicationDatabase.Entities.Tenant()
                        {
                            Name = tenant,
                            Currency = "RUB",
                            ReferralEnabled = false
                        };
                    }
                    else
                    {
                        tenantModel = new Database.ApplicationDatabase.Entities.Tenant()
                        {
                            Name = tenant,
                            Currency = tenantResult.Value.Currency ?? "RUB",
                            ReferralEnabled = tenantResult.Value.UseReferral
                        };
                    }

                    // The tenant becomes current before the credentials are checked, so it stays
                    // switched even when the login below fails.
                    var tenantContext = await _tenantService.SetCurrentTenant(tenantModel).ConfigureAwait(false);

                    var tokenResult = await _applicationNetworkManager.Login(tenant, login, password).ConfigureAwait(false);

                    if (tokenResult.Failure)
                    {
                        return Tuple.Create(Result.Fail<LoginStatus>(tokenResult.Error), (Maybe<AccountContext>)null);
                    }

                    var token = tokenResult.Value;

                    // The server answered but refused, e.g. UserBlocked; this is returned as
                    // Ok(LoginStatus.UserBlocked), not as a failure.
                    if (token.ErrorDescription != AuthorizationError.None)
                    {
                        return Tuple.Create(Result.Ok(ToLoginStatus(token.ErrorDescription)), (Maybe<AccountContext>)null);
                    }

                    var accountId = new AccountId(tenant, login);
                    // On a cache hit the factory is not called and the existing context's Account
                    // is reused, which is why the fresh token is written onto it next.
                    var accountContext = await GetAccountContextAsync(accountId, () => new Account() { AccountId = accountId, DeserializedToken = token }, tenantContext).ConfigureAwait(false);
                    var account = accountContext.Account;

                    account.DeserializedToken = token;
                    // Captured now for the event, which fires only if currentAccountContextChanged
                    // is set below.
                    oldAccountContext = _currentAccountContext;
                    newAccountContext = accountContext;

                    // Loads the user whose id comes from the new token. A failure returns before
                    // _currentAccountContext or the stored current account change.
                    var loadUserResult = await _userService.GetService(accountContext).LoadUser(account.DeserializedToken.UserId, true).ConfigureAwait(false);

                    if (loadUserResult.Failure)
                    {
                        return Tuple.Create(Result.Fail<LoginStatus>(loadUserResult.Error), (Maybe<AccountContext>)null);
                    }

                    // Commit point: from here the context is current and persisted, and the
                    // finally block announces it.
                    _currentAccountContext = accountContext;
                    await _accountRepository.SetCurrentAccount(account).ConfigureAwait(false);
                    currentAccountContextChanged = true;
                    newAccount = account;
                    return Tuple.Create(Result.Ok(LoginStatus.Ok), (Maybe<AccountContext>)accountContext);
                }
            }
            finally
            {
                // Runs once the lock is released. Demo data is cleared first, then subscribers are
                // notified, then the new context's own Login receives the account.
                if (currentAccountContextChanged)
                {
                    if (_currentAccountContext.HasValue && _currentAccountContext.Value.IsDemoMode)
                    {
                        await _currentAccountContext.Value.CleanBaseForDemoUser().ConfigureAwait(false);
                    }

                    CurrentAccountContextChanged.OnNext(new AccountContextChangedArgs(oldAccountContext, newAccountContext));
                    newAccountContext.Value.Login(newAccount);
                }
            }
        }

        /// <summary>
        /// Switches to an account that already holds a token and makes no server call; a logged-out
        /// account throws InvalidOperationException.
        /// </summary>
        public async Task<Tuple<Result<LoginStatus>, Maybe<AccountContext>>> Login(Account account)
        {
            if (!account.IsLoggedIn())
                throw new InvalidOperationException();

            bool currentAccountContextChanged = false;
            Maybe<AccountContext> oldAccountContext = null;
            Maybe<AccountContext> newAccountContext = null;
            try
            {
                using (await _lock.LockAsync().ConfigureAwait(false))
                {
                    var tenants = await _tenantService.GetTenantsAsync().ConfigureAwait(false);
                    // Matches a stored tenant by name; an unknown tenant falls back to a RUB
                    // record with no referral.
                    var tenant = tenants.FirstOrDefault(t => t.Name == account.AccountId.Tenant);
                    if (tenant == null)
                    {
                        tenant = new Database.ApplicationDatabase.Entities.Tenant() { Name = account.AccountId.Tenant, Currency = "RUB", ReferralEnabled = false };
                    }

                    var tenantContext = await _tenantService.SetCurrentTenant(tenant).ConfigureAwait(false);

                    var accountContext = await GetAccountContextAsync(account.AccountId, () => account, tenantContext);

                    oldAccountContext = _currentAccountContext;
                    newAccountContext = accountContext;

                    // Made current before SetUser and SetCurrentAccount complete. The event and
                    // the context's Login follow only if both succeed.
                    _currentAccountContext = accountContext;

                    await _userService.GetService(accountContext).SetUser(account).ConfigureAwait(false);
                    await _accountRepository.SetCurrentAccount(account).ConfigureAwait(false);

                    currentAccountContextChanged = true;
                    return Tuple.Create(Result.Ok(LoginStatus.Ok), (Maybe<AccountContext>)accountContext);
                }
            }
            finally
            {
                // Runs after the lock is released. Unlike the credential overload, this path does
                // no demo cleanup.
                if (currentAccountContextChanged)
                {
                    CurrentAccountContextChanged.OnNext(new AccountContextChangedArgs(oldAccountContext, newAccountContext));
                    newAccountContext.Value.Login(account);
                }
            }
        }



        /// <summary>
        /// One-to-one mapping from the server's error to the login status; any unlisted value
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private LoginStatus ToLoginStatus(AuthorizationError authorizationError)
        {
            switch (authorizationError)
            {
                case AuthorizationError.None:
                    return LoginStatus.Ok;
                case AuthorizationError.UserNotFound:
                    return LoginStatus.UserNotFound;
                case AuthorizationError.UserBlocked:
                    return LoginStatus.UserBlocked;
                case AuthorizationError.MoldyApi:
                    return LoginStatus.MoldyApi;
                case AuthorizationError.InvalidApikey:
                    return LoginStatus.InvalidApikey;
                default:
                    throw new ArgumentOutOfRangeException(nameof(authorizationError), authorizationError, null);
            }
        }
    }
}
