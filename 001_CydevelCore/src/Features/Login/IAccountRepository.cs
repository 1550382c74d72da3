/*
 * Stores the app's accounts and which one is current, with both sync and async reads.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Helpers;

namespace Cydevel.Core.Features.Login
{
    public interface IAccountRepository
    {
        /// <summary>
        /// The result is a Maybe because there may be no current account.
        /// </summary>
        Maybe<Account> GetCurrentAccount();

        Task<Maybe<Account>> GetCurrentAccountAsync();

        List<Account> GetAccounts();

        Task<List<Account>> GetAccountsAsync();

        Task SetCurrentAccount(Account account);

        Task UpdateAccount(Account account);

        void DeleteDemoUser();
    }
}
