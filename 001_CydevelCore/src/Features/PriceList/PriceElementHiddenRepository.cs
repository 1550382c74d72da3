/*
 * Reads and writes PriceElementHidden rows in the tenant database, holding the connection's lock
 * around each access so that queries and writes never use the shared connection at the same time.
 */
using Cydevel.Core.Database.TenantDatabase;
using Cydevel.Core.Database.TenantDatabase.Entities;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Cydevel.Core.Features.PriceList
{
    internal class PriceElementHiddenRepository : IPriceElementHiddenRepository
    {
        private readonly ITenantDatabase _tenantDatabase;

        public PriceElementHiddenRepository(ITenantDatabase tenantDatabase)
        {
            _tenantDatabase = tenantDatabase ?? throw new ArgumentNullException(nameof(tenantDatabase));
        }

        public PriceElementHidden[] GetAll()
        {
            using (_tenantDatabase.DatabaseConnection.Lock())
            {
                return _tenantDatabase.DatabaseConnection.Table<PriceElementHidden>().ToArray();
            }
        }

        public Task Update(Guid priceElementId, bool isHidden)
        {
            // The write runs on a thread-pool task and the lock is taken inside that task, so the
            // caller returns at once while the write waits its turn for the connection.
            return Task.Factory.StartNew(() =>
            {
                using (_tenantDatabase.DatabaseConnection.Lock())
                {
                    _tenantDatabase.DatabaseConnection.InsertOrReplace(new PriceElementHidden
                    {
                        IsHidden = isHidden,
                        PriceElementId = priceElementId
                    });
                }
            });
        }
    }
}
