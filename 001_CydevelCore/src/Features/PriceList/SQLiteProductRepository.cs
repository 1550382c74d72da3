using System;
using System.Collections.Generic;
using System.Linq;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.TenantDatabase;

namespace Cydevel.Core.Features.PriceList
{
    /// <summary>
    /// Reads products from the tenant database. Deleted products are never returned; which of
    /// the rest may be sold is decided by the price list filters.
    /// </summary>
    internal sealed class SQLiteProductRepository : IProductRepository
    {
        private readonly ITenantDatabase _tenantDatabase;

        public SQLiteProductRepository(ITenantDatabase tenantDatabase)
        {
            _tenantDatabase = tenantDatabase ?? throw new ArgumentNullException(nameof(tenantDatabase));
        }

        /// <summary>
        /// Null when no such product is stored.
        /// </summary>
        public Product GetItemByServerId(Guid serverId)
        {
            using (_tenantDatabase.DatabaseConnection.Lock())
            {
                var product = _tenantDatabase.DatabaseConnection.Find<Product>(serverId);
                return product != null && !product.IsDeleted ? product : null;
            }
        }

        /// <summary>
        /// Pages are taken in a fixed order (title, then id), so consecutive pages neither skip nor
        /// repeat a product while the table is unchanged.
        /// </summary>
        public IReadOnlyList<Product> GetProductsForSaleByParts(int offset, int limit)
        {
            if (offset < 0)
                throw new ArgumentOutOfRangeException(nameof(offset));
            if (limit <= 0)
                throw new ArgumentOutOfRangeException(nameof(limit));

            using (_tenantDatabase.DatabaseConnection.Lock())
            {
                return _tenantDatabase.DatabaseConnection.Table<Product>()
                    .Where(t => !t.IsDeleted)
                    .OrderBy(t => t.Title)
                    .ThenBy(t => t.Id)
                    .Skip(offset)
                    .Take(limit)
                    .ToList();
            }
        }
    }
}
