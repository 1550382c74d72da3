/*
 * Keeps an in-memory list of tenants loaded from the SQLite Tenant table and serves reads from it
 * under an AsyncLock. The last entry in the list counts as the current tenant. SetTenant makes a
 * tenant current by moving it to the end, and it persists the change by deleting and re-inserting
 * that row in one transaction.
 */
using System.Collections.Generic;
using System.Linq;
using Nito.AsyncEx;
using SQLite.Net;
using Database.Mobile;
using Database.Mobile.Sqlite;
using Cydevel.Core.Database.ApplicationDatabase;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Helpers;
using Entities = Cydevel.Core.Database.ApplicationDatabase.Entities;

namespace Cydevel.Core.Features.Tenant
{
    internal sealed class SQLiteTenantRepository : ITenantRepository
    {
        private readonly SQLiteDatabaseAsyncDecorator _applicationDatabaseAsync;
        private readonly AsyncLock _lock = new AsyncLock();
        /// <summary>
        /// Only ever replaced, never changed in place, and always while the lock is held. Lists
        /// handed out earlier therefore keep their contents after a later SetTenant.
        /// </summary>
        private List<Entities.Tenant> _tenants;

        public SQLiteTenantRepository(IApplicationDatabase applicationDatabase)
        {
            if (applicationDatabase == null)
                throw new System.ArgumentNullException(nameof(applicationDatabase));
            _applicationDatabaseAsync = new SQLiteDatabaseAsyncDecorator(applicationDatabase);
            Init();
        }


        /// <summary>
        /// Started from the constructor without being awaited. The table is read under the same
        /// lock that every accessor takes.
        /// </summary>
        private async void Init()
        {
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                _tenants = await _applicationDatabaseAsync.DatabaseConnection.Table<Entities.Tenant>().ToListAsync().ConfigureAwait(false);
            }
        }

        public Maybe<Entities.Tenant> GetCurrentTenant()
        {
            using (_lock.Lock())
            {
                // The current tenant is the last one in the list, meaning the one most recently
                // passed to SetTenant. An empty list gives a default value.
                return _tenants.LastOrDefault();
            }
        }

        public async System.Threading.Tasks.Task<Maybe<Entities.Tenant>> GetCurrentTenantAsync()
        {
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                return _tenants.LastOrDefault();
            }
        }


        public List<Entities.Tenant> GetTenants()
        {
            using (_lock.Lock())
            {
                // The shared list itself is returned, not a copy.
                return _tenants;
            }
        }

        public async System.Threading.Tasks.Task<List<Entities.Tenant>> GetTenantsAsync()
        {
            using (await _lock.LockAsync())
            {
                return _tenants;
            }
        }

        public async System.Threading.Tasks.Task SetTenant(Entities.Tenant tenant)
        {
            if (tenant == null)
                throw new System.ArgumentNullException(nameof(tenant));
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                // Working on a copy, an existing tenant with the same name is removed before the
                // new one is appended. For example, [A, B] with A' (named like A) becomes [B, A'],
                // so A' is now current.
                var tenants = _tenants.ToList();
                tenants.RemoveAll(t => t.Name == tenant.Name);
                tenants.Add(tenant);
                _tenants = tenants;
                // The database mirrors the list change: rows with the same name are deleted and
                // the new row is inserted, both inside one transaction.
                await _applicationDatabaseAsync.DatabaseConnection
                        .RunInTransactionAsync(connection =>
                        {
                            connection.Table<Entities.Tenant>()
                                .Delete(t => t.Name == tenant.Name);
                            connection.Insert(tenant);
                        }).ConfigureAwait(false);
            }
        }
    }
}
