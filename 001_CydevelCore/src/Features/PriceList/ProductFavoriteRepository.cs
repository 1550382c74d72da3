using Cydevel.Core.Database.TenantDatabase;
using Cydevel.Core.Database.TenantDatabase.Entities;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Cydevel.Core.Features.PriceList
{
    /// <summary>
    /// Reads and writes favourite flags in the tenant database, one row per product, holding the
    /// connection lock for each access.
    /// </summary>
    internal class ProductFavoriteRepository : IProductFavoriteRepository
    {
        private readonly ITenantDatabase _tenantDatabase;

        public ProductFavoriteRepository(ITenantDatabase tenantDatabase)
        {
            _tenantDatabase = tenantDatabase ?? throw new ArgumentNullException(nameof(tenantDatabase));
        }

        public ProductFavorite[] GetAll()
        {
            using (_tenantDatabase.DatabaseConnection.Lock())
            {
                return _tenantDatabase.DatabaseConnection.Table<ProductFavorite>().ToArray();
            }
        }

        public Task Update(Guid productId, bool isFavorite)
        {
            return Task.Factory.StartNew(() =>
            {
                using (_tenantDatabase.DatabaseConnection.Lock())
                {
                    // The product id is the key, so repeated updates overwrite the one row.
                    _tenantDatabase.DatabaseConnection.InsertOrReplace(new ProductFavorite
                    {
                        ProductId = productId,
                        IsFavorite = isFavorite
                    });
                }
            });
        }
    }
}
