/*
 * Reads and writes per-category ordering positions in the tenant database: one call loads every
 * stored row, one deletes them all, and one inserts or replaces a single category's row. Every
 * access to the connection sits in a using over the result of its Lock() call, so that object is
 * disposed as soon as the statement finishes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Database.TenantDatabase;
using Cydevel.Core.Database.TenantDatabase.Entities;

namespace Cydevel.Core.Features.PriceList
{
    internal class CategoryOrderPositionRepository : ICategoryOrderPositionRepository
    {
        private readonly ITenantDatabase _tenantDatabase;

        public CategoryOrderPositionRepository(ITenantDatabase tenantDatabase)
        {
            _tenantDatabase = tenantDatabase ?? throw new ArgumentNullException(nameof(tenantDatabase));
        }

        public CategoryOrderPosition[] GetAll()
        {
            using(_tenantDatabase.DatabaseConnection.Lock())
            return _tenantDatabase.DatabaseConnection.Table<CategoryOrderPosition>().ToArray();
        }

        public void ResetCategoriesOrder()
        {
            using (_tenantDatabase.DatabaseConnection.Lock())
                _tenantDatabase.DatabaseConnection.DeleteAll<CategoryOrderPosition>();
        }

        /// <summary>
        /// Returns at once with a task that performs the write, so a caller that does not await it
        /// gets no signal of when, or whether, the row was stored.
        /// </summary>
        public Task Update(Guid categoryId, decimal position)
        {
            return Task.Factory.StartNew(() =>
            {
                using (_tenantDatabase.DatabaseConnection.Lock())
                    _tenantDatabase.DatabaseConnection.InsertOrReplace(new CategoryOrderPosition()
                    {
                        Position = position,
                        CategoryId = categoryId
                    });
            });
        }
    }
}
