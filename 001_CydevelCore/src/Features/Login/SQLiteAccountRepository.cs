using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Database.Mobile.Sqlite;
using Cydevel.Core.Database.ApplicationDatabase;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.DemoMode;
using Cydevel.Core.Helpers;
using Nito.AsyncEx;

namespace Cydevel.Core.Features.Login
{
    /// <summary>
    /// Keeps every stored account in memory and in the application database. The current account
    /// is the one most recently passed to SetCurrentAccount, marked by the latest LastUpdate.
    /// </summary>
    internal sealed class SQLiteAccountRepository : IAccountRepository
    {
        private readonly SQLiteDatabaseAsyncDecorator _databaseAsync;
        private readonly AsyncLock _lock = new AsyncLock();
        /// <summary>
        /// Replaced as a whole on every change, so a list already handed out does not change
        /// afterwards.
        /// </summary>
        private List<Account> _accounts;

        public SQLiteAccountRepository(IApplicationDatabase applicationDatabase)
        {
            if (applicationDatabase == null)
                throw new ArgumentNullException(nameof(applicationDatabase));
            _databaseAsync = new SQLiteDatabaseAsyncDecorator(applicationDatabase);
            Init();
        }

        /// <summary>
        /// Runs from the constructor without being awaited; the lock is taken at once, so callers
        /// wait until the table has been loaded.
        /// </summary>
        private async void Init()
        {
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                _accounts = await _databaseAsync.DatabaseConnection.Table<Account>().ToListAsync().ConfigureAwait(false);
            }
        }

        public Maybe<Account> GetCurrentAccount()
        {
            using (_lock.Lock())
            {
                return GetCurrent();
            }
        }

        public async Task<Maybe<Account>> GetCurrentAccountAsync()
        {
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                return GetCurrent();
            }
        }

        public List<Account> GetAccounts()
        {
            using (_lock.Lock())
            {
                return _accounts;
            }
        }

        public async Task<List<Account>> GetAccountsAsync()
        {
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                return _accounts;
            }
        }

        public async Task SetCurrentAccount(Account account)
        {
            if (account == null)
                throw new ArgumentNullException(nameof(account));
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                // Never earlier than the current one, even if the clock went back.
                var now = DateTime.UtcNow;
                var latest = _accounts.Count == 0 ? DateTime.MinValue : _accounts.Max(t => t.LastUpdate);
                account.LastUpdate = now > latest ? now : latest.AddTicks(1);
                await SaveAsync(account).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Saves the account without making it current.
        /// </summary>
        public async Task UpdateAccount(Account account)
        {
            if (account == null)
                throw new ArgumentNullException(nameof(account));
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                await SaveAsync(account).ConfigureAwait(false);
            }
        }

        public void DeleteDemoUser()
        {
            var demoAccountId = new AccountId(DemoData.Account.Tenant, DemoData.Account.Login);
            using (_lock.Lock())
            {
                var demoAccounts = _accounts.Where(t => t.AccountId == demoAccountId).ToList();
                if (demoAccounts.Count == 0)
                    return;

                _accounts = _accounts.Except(demoAccounts).ToList();
                _databaseAsync.DatabaseConnection.RunInTransactionAsync(connection =>
                {
                    foreach (var demoAccount in demoAccounts)
                    {
                        connection.Delete(demoAccount);
                    }
                }).Wait();
            }
        }

        /// <summary>
        /// Caller holds _lock. An account with the same id is replaced, in the list and in the
        /// table.
        /// </summary>
        private async Task SaveAsync(Account account)
        {
            var accounts = _accounts.Where(t => t.AccountId != account.AccountId).ToList();
            accounts.Add(account);
            _accounts = accounts;
            await _databaseAsync.DatabaseConnection.InsertOrReplaceAsync(account).ConfigureAwait(false);
        }

        private Maybe<Account> GetCurrent()
        {
            return _accounts.OrderByDescending(t => t.LastUpdate).FirstOrDefault();
        }
    }
}
