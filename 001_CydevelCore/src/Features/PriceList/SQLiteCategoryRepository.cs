/*
 * Reads and replaces the stored category table through two paths over the same tenant database.
 * Synchronous reads hold the connection lock while the rows are materialised, and asynchronous
 * reads and the save go through the async decorator built in the constructor. A save clears the
 * table and inserts the new list within one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Database.Mobile.Sqlite;
using Cydevel.Core.Database.TenantDatabase;
using Cydevel.Core.Database.TenantDatabase.Entities;

namespace Cydevel.Core.Features.PriceList
{
    /// <summary>
    /// Categories in the tenant database. The server sends the whole tree on every sync, so a save
    /// replaces all stored categories.
    /// </summary>
    internal sealed class SQLiteCategoryRepository : ICategoryRepository
    {
        private readonly ITenantDatabase _tenantDatabase;
        private readonly SQLiteDatabaseAsyncDecorator _databaseAsync;

        public SQLiteCategoryRepository(ITenantDatabase tenantDatabase)
        {
            _tenantDatabase = tenantDatabase ?? throw new ArgumentNullException(nameof(tenantDatabase));
            _databaseAsync = new SQLiteDatabaseAsyncDecorator(tenantDatabase);
        }

        public IReadOnlyList<Category> GetCategories()
        {
            // The lock stays held until ToList has pulled every row, so the query never runs on
            // the shared connection outside it.
            using (_tenantDatabase.DatabaseConnection.Lock())
            {
                return _tenantDatabase.DatabaseConnection.Table<Category>().ToList();
            }
        }

        public async Task<IReadOnlyList<Category>> GetCategoriesAsync()
        {
            // No Lock is taken here; this read goes through the async decorator instead.
            return await _databaseAsync.DatabaseConnection.Table<Category>().ToListAsync().ConfigureAwait(false);
        }

        public Task SaveCategories(IEnumerable<Category> categories)
        {
            if (categories == null)
                throw new ArgumentNullException(nameof(categories));

            // The caller's sequence is enumerated once, before the transaction starts, so an
            // exception it throws surfaces before any row is deleted.
            var list = categories.ToList();
            return _databaseAsync.DatabaseConnection.RunInTransactionAsync(connection =>
            {
                // Deleting first leaves no row from the previous tree, so an empty list leaves the
                // table empty.
                connection.DeleteAll<Category>();
                connection.InsertAll(list);
            });
        }
    }
}
