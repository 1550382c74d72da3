/*
 * Resolves account contexts by id or for the current account and reports authorization state.
 * Login works either with tenant, login and password or with a stored account. Each login result
 * pairs a status with an optional context, and context switches are published through
 * CurrentAccountContextChanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;

namespace Cydevel.Core.Features.Login
{
    public interface IAccountService
    {
        AccountContext GetAccountContext(AccountId accountId);

        Task<AccountContext> GetAccountContextAsync(AccountId accountId);

        Maybe<AccountContext> GetCurrentAccountContext();

        Task<Maybe<AccountContext>> GetCurrentAccountContextAsync();

        List<Account> GetAccounts();

        Task<List<Account>> GetAccountsAsync();

        Task<IsAuthorizedArgs> IsAuthorizedAsync();

        IsAuthorizedArgs IsAuthorized();

        /// <summary>
        /// Returns a pair: the login status wrapped in Result, and the context as a Maybe that may
        /// be empty.
        /// </summary>
        Task<Tuple<Result<LoginStatus>, Maybe<AccountContext>>> Login(string tenant, string login, string password);

        Task<Tuple<Result<LoginStatus>, Maybe<AccountContext>>> Login(Account account);

        Event<AccountContextChangedArgs> CurrentAccountContextChanged { get; }

        /// <summary>
        /// Also returns a Maybe, so callers must handle the case where no context is available.
        /// </summary>
        Task<Maybe<AccountContext>> TryGetOfflineCurrentAccountContext();
    }
}
