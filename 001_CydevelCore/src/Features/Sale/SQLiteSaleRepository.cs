/*
 * Stores and loads sales and their line items in the account's SQLite database, converting between
 * database entities and domain Sale objects through EntityConverter. Synchronous reads hold the
 * connection lock, while asynchronous reads and all writes go through a
 * SQLiteDatabaseAsyncDecorator that wraps the same database. Each read first loads sale rows
 * filtered by department, user and the completed or deferred flags, newest SellTimeUtc first. It
 * then loads each sale's items by SaleId and attaches them before conversion. The completed and
 * deferred reads also delete sales that have no items and leave them out of the result, and a sale
 * first reaches the database through InsertOrUpdateSale or InsertOrUpdateSaleItem.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Database.AccountDatabase;
using Cydevel.Core.Database.AccountDatabase.Entities;
using static Cydevel.Core.Features.DemoMode.DemoData;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Sale.Domain;
using Microsoft.Extensions.Logging;
using SQLite.Net;
using Database.Mobile;
using Database.Mobile.Sqlite;
using SQLite.Net.Async;

namespace Cydevel.Core.Features.Sale
{
	/// <summary>
	/// Repository behind ISaleRepository, with both blocking and Task-based variants of most reads.
	/// </summary>
	internal sealed class SQLiteSaleRepository : ISaleRepository
    {
        /// <summary>
        /// Synchronous access to the account database, used under DatabaseConnection.Lock() by the
        /// blocking reads.
        /// </summary>
        private readonly IAccountDatabase _accountDatabase;
        private readonly ITimeConverter _timeConverter;
        /// <summary>
        /// Async wrapper built in the constructor over the same account database, so both paths see
        /// the same rows.
        /// </summary>
        private readonly SQLiteDatabaseAsyncDecorator _accountDatabaseAsync;

        #region Construction

        public SQLiteSaleRepository(
            IAccountDatabase accountDatabase, ITimeConverter timeConverter)
        {
            _accountDatabase = accountDatabase;
            _timeConverter = timeConverter;

            if (accountDatabase == null)
                throw new ArgumentNullException(nameof(accountDatabase));

            if (timeConverter == null)
                throw new ArgumentNullException(nameof(timeConverter));

            // Built only after both null checks pass, so a null database throws before any
            // decorator exists.
            _accountDatabaseAsync = new SQLiteDatabaseAsyncDecorator(accountDatabase);
        }

        #endregion

        #region Non-public methods

        /// <summary>
        /// Loads open sales, meaning not completed and not deferred, for one department and user,
        /// newest first, with their items attached.
        /// </summary>
        private IReadOnlyCollection<Domain.Sale> GetUncompletedSales(
            Guid departmentServerId, Guid userServerId)
        {
	        List<Database.AccountDatabase.Entities.Sale> saleEntities;
	        // The sale query and every item query run under one lock, so the item lists match the
	        // sale rows read.
	        using (_accountDatabase.DatabaseConnection.Lock())
	        {
		        saleEntities = _accountDatabase.DatabaseConnection.Table<Database.AccountDatabase.Entities.Sale>()
		                                       .Where(
			                                       saleEntity => saleEntity.DepartmentServerId == departmentServerId
			                                                     && saleEntity.UserServerId == userServerId
			                                                     && userServerId != Account.UserId
			                                                     && !saleEntity.IsCompleted
			                                                     && !saleEntity.IsDeferred)
		                                       .OrderByDescending(saleEntity => saleEntity.SellTimeUtc)
		                                       .ToList();

		        foreach (Database.AccountDatabase.Entities.Sale saleEntity in saleEntities)
		        {
			        var items = _accountDatabase.DatabaseConnection.Table<Database.AccountDatabase.Entities.SaleItem>()
			                                    .Where(item => item.SaleId == saleEntity.Id)
			                                    .ToList();
			        // Items are kept in the reverse of the order the item query returned them.
			        items.Reverse();
			        saleEntity.Items = items;
		        }
	        }

            return (from t in saleEntities 
                select EntityConverter.ToDomain(t)).ToArray();
        }

        /// <summary>
        /// Async counterpart of GetUncompletedSales that filters only on department, user and the
        /// two flags, and runs one item query per sale.
        /// </summary>
        private async Task<IReadOnlyCollection<Cydevel.Core.Features.Sale.Domain.Sale>> GetUncompletedSalesAsync(Guid departmentServerId, Guid userServerId)
        {
            List<Cydevel.Core.Database.AccountDatabase.Entities.Sale> saleEntities = await _accountDatabaseAsync.DatabaseConnection.Table<Cydevel.Core.Database.AccountDatabase.Entities.Sale>().Where(saleEntity => saleEntity.DepartmentServerId == departmentServerId && saleEntity.UserServerId == userServerId && !saleEntity.IsCompleted && !saleEntity.IsDeferred).OrderByDescending(saleEntity => saleEntity.SellTimeUtc).ToListAsync();

            foreach (var saleEntity in saleEntities)
	        {
		        var items = await _accountDatabaseAsync.DatabaseConnection.Table<Cydevel.Core.Database.AccountDatabase.Entities.SaleItem>()
		                                               .Where(item => item.SaleId == saleEntity.Id).ToListAsync();
		        items.Reverse();
		        saleEntity.Items = items;
	        }

            return (from t in saleEntities 
                    select EntityConverter.ToDomain(t)).ToArray();
        }

        /// <summary>
        /// Completed, non-deferred sales of a user across all departments, newest first, with items
        /// attached.
        /// </summary>
        public async Task<IReadOnlyCollection<Cydevel.Core.Features.Sale.Domain.Sale>> GetCompletedSalesAsync(Guid userServerId)
        {
            List<Cydevel.Core.Database.AccountDatabase.Entities.Sale> saleEntities = await _accountDatabaseAsync.DatabaseConnection.Table<Cydevel.Core.Database.AccountDatabase.Entities.Sale>().Where(
                saleEntity => saleEntity.UserServerId == userServerId
                              && saleEntity.IsCompleted
                              && !saleEntity.IsDeferred).OrderByDescending(
                saleEntity => saleEntity.SellTimeUtc).ToListAsync();

            foreach (var saleEntity in saleEntities)
	        {
		        var items = await _accountDatabaseAsync.DatabaseConnection.Table<Cydevel.Core.Database.AccountDatabase.Entities.SaleItem>()
		                                               .Where(item => item.SaleId == saleEntity.Id).ToListAsync();
		        items.Reverse();
		        saleEntity.Items = items;

                // A completed sale with no items is deleted from the database here, through the
                // synchronous connection, during the read.
                if (saleEntity.Items.Count == 0)
                    _accountDatabase.DatabaseConnection.Delete(saleEntity);
	        }

            // Sales with no items were deleted above and are dropped here too, so for three sales
            // where one has no items, two are returned.
            return (from t in saleEntities.Where(e => e.Items.Count > 0)
                    select EntityConverter.ToDomain(t)).ToArray();
        }

        /// <summary>
        /// Same as the overload above, narrowed to one department.
        /// </summary>
        public async Task<IReadOnlyCollection<Domain.Sale>> GetCompletedSalesAsync(Guid departmentServerId, Guid userServerId)
        {
            List<Cydevel.Core.Database.AccountDatabase.Entities.Sale> saleEntities =
                await _accountDatabaseAsync.DatabaseConnection.Table<Cydevel.Core.Database.AccountDatabase.Entities.Sale>().Where(
                    saleEntity => saleEntity.UserServerId == userServerId
                                  && saleEntity.DepartmentServerId == departmentServerId
                                  && saleEntity.IsCompleted
                                  && !saleEntity.IsDeferred).OrderByDescending(
                    saleEntity => saleEntity.SellTimeUtc).ToListAsync();

            foreach (var saleEntity in saleEntities)
            {
                var items = await _accountDatabaseAsync.DatabaseConnection.Table<Cydevel.Core.Database.AccountDatabase.Entities.SaleItem>()
                                                       .Where(item => item.SaleId == saleEntity.Id).ToListAsync();
                items.Reverse();
                saleEntity.Items = items;

                // Empty sales are removed from storage as they are found, so calling this read
                // changes the database.
                if (saleEntity.Items.Count == 0)
                    _accountDatabase.DatabaseConnection.Delete(saleEntity);
            }

            return (from t in saleEntities.Where(e => e.Items.Count > 0)
                    select EntityConverter.ToDomain(t)).ToArray();
        }

        /// <summary>
        /// Deferred sales for one department and user, newest first, whatever their completed flag.
        /// </summary>
        public IReadOnlyCollection<Domain.Sale> GetDeferredSales(
            Guid departmentServerId, Guid userServerId)
        {
	        List<Database.AccountDatabase.Entities.Sale> saleEntities;
	        using (_accountDatabase.DatabaseConnection.Lock())
	        {
		        saleEntities = _accountDatabase.DatabaseConnection.Table<Database.AccountDatabase.Entities.Sale>()
		                                       .Where(
			                                       saleEntity => saleEntity.UserServerId == userServerId
			                                                     && userServerId != Account.UserId
			                                                     && saleEntity.DepartmentServerId == departmentServerId
			                                                     && saleEntity.IsDeferred)
		                                       .OrderByDescending(saleEntity => saleEntity.SellTimeUtc)
		                                       .ToList();
	        }

            // A second lock scope loads items and deletes sales that have none, so another caller
            // may take the lock between the two scopes.
            using (_accountDatabase.DatabaseConnection.Lock())
            {
                foreach (var saleEntity in saleEntities)
                {
                    var items = _accountDatabase.DatabaseConnection.Table<Database.AccountDatabase.Entities.SaleItem>()
                                                .Where(item => item.SaleId == saleEntity.Id).ToList();
                    items.Reverse();
                    saleEntity.Items = items;

                    if (saleEntity.Items.Count == 0)
                        _accountDatabase.DatabaseConnection.Delete(saleEntity);
                }
            }

            // Only sales that still have items are converted, matching the deletions above.
            return (from t in saleEntities.Where(e => e.Items.Count > 0)
                select EntityConverter.ToDomain(t)).ToArray();
        }

        /// <summary>
        /// Blocking version of GetCompletedSalesAsync(Guid), including the deletion of sales that
        /// have no items.
        /// </summary>
        public IReadOnlyCollection<Domain.Sale> GetCompletedSales(Guid userServerId)
        {
	        List<Database.AccountDatabase.Entities.Sale> saleEntities;
	        using (_accountDatabase.DatabaseConnection.Lock())
	        {
		        saleEntities = _accountDatabase.DatabaseConnection.Table<Database.AccountDatabase.Entities.Sale>()
		                                       .Where(saleEntity => saleEntity.UserServerId == userServerId
		                                                            && saleEntity.IsCompleted
		                                                            && !saleEntity.IsDeferred)
		                                       .OrderByDescending(saleEntity => saleEntity.SellTimeUtc)
		                                       .ToList();
	        }

            using (_accountDatabase.DatabaseConnection.Lock())
            {
                foreach (var saleEntity in saleEntities)
                {
                    var items = _accountDatabase.DatabaseConnection.Table<Database.AccountDatabase.Entities.SaleItem>()
                                                .Where(item => item.SaleId == saleEntity.Id).ToList();
                    items.Reverse();
                    saleEntity.Items = items;

                    if (saleEntity.Items.Count == 0)
                        _accountDatabase.DatabaseConnection.Delete(saleEntity);
                }
            }

            return (from t in saleEntities.Where(e => e.Items.Count > 0)
                select EntityConverter.ToDomain(t)).ToArray();
        }

        /// <summary>
        /// Blocking version of the department-filtered GetCompletedSalesAsync, with the same two
        /// lock scopes as GetDeferredSales.
        /// </summary>
        public IReadOnlyCollection<Domain.Sale> GetCompletedSales(Guid departmentServerId, Guid userServerId)
        {
            List<Database.AccountDatabase.Entities.Sale> saleEntities;
            using (_accountDatabase.DatabaseConnection.Lock())
            {
	            saleEntities = _accountDatabase.DatabaseConnection.Table<Database.AccountDatabase.Entities.Sale>()
	                                           .Where(saleEntity => saleEntity.UserServerId == userServerId
	                                                                && saleEntity.DepartmentServerId == departmentServerId
	                                                                && saleEntity.IsCompleted
	                                                                && !saleEntity.IsDeferred)
	                                           .OrderByDescending(saleEntity => saleEntity.SellTimeUtc)
	                                           .ToList();
            }

            using (_accountDatabase.DatabaseConnection.Lock())
            {
                foreach (var saleEntity in saleEntities)
                {
                    var items = _accountDatabase.DatabaseConnection.Table<Database.AccountDatabase.Entities.SaleItem>()
                                                .Where(item => item.SaleId == saleEntity.Id).ToList();
                    items.Reverse();
                    saleEntity.Items = items;

                    if (saleEntity.Items.Count == 0)
                        _accountDatabase.DatabaseConnection.Delete(saleEntity);
                }
            }

            return (from t in saleEntities.Where(e => e.Items.Count > 0) 
                select EntityConverter.ToDomain(t)).ToArray();
        }

        /// <summary>
        /// Removes the sale row and all of its item rows in one transaction, so neither is left
        /// behind if the other fails.
        /// </summary>
        public async Task DeleteSale(Domain.Sale sale)
        {
            if (sale == null)
                throw new ArgumentNullException(nameof(sale));

            await _accountDatabaseAsync.DatabaseConnection.RunInTransactionAsync(connection =>
            {
                connection.Delete<Database.AccountDatabase.Entities.Sale>(sale.Id);
                RemoveAllSaleItemsForSale(connection, sale);
            });
        }

        /// <summary>
        /// Empties both the Sale and SaleItem tables for every user and department in a single
        /// transaction.
        /// </summary>
        public async Task Clean()
        {
            await _accountDatabaseAsync.DatabaseConnection.RunInTransactionAsync(connection =>
                {
                    connection.DeleteAll<Database.AccountDatabase.Entities.Sale>();
                    connection.DeleteAll<Database.AccountDatabase.Entities.SaleItem>();
                });
        }

        /// <summary>
        /// Builds a new in-memory sale with a fresh Id; nothing is written until it is saved by
        /// InsertOrUpdateSale or InsertOrUpdateSaleItem.
        /// </summary>
        public Domain.Sale CreateSale(Guid departmentServerId, Guid userServerId)
        {
            return new Domain.Sale(Guid.NewGuid(), departmentServerId, userServerId);
        }

        /// <summary>
        /// Deletes every SaleItem row whose SaleId is the sale's Id, one row at a time on the given
        /// transaction connection.
        /// </summary>
        private static void RemoveAllSaleItemsForSale(SQLiteConnection connection, Domain.Sale sale)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));

            if (sale == null)
                throw new ArgumentNullException(nameof(sale));

            var itemEntities = connection.Table<Database.AccountDatabase.Entities.SaleItem>()
                                         .Where(item => item.SaleId == sale.Id);
            foreach (var itemEntity in itemEntities)
                connection.Delete(itemEntity);
        }

        /// <summary>
        /// Same as the overload above, keyed by a bare sale Id, for callers that have only the Id.
        /// </summary>
        private static void RemoveAllSaleItemsForSale(SQLiteConnection connection, Guid saleId)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));

            var itemEntities = connection.Table<Database.AccountDatabase.Entities.SaleItem>()
                                         .Where(item => item.SaleId == saleId);
            foreach (var itemEntity in itemEntities)
                connection.Delete(itemEntity);
        }
        #endregion

        #region ISaleRepository Members

        /// <summary>
        /// Returns the newest open sale for the department and user, or a new unsaved sale with a
        /// fresh Id when there is none.
        /// </summary>
        public Cydevel.Core.Features.Sale.Domain.Sale GetOrCreateCurrentSale(Guid departmentServerId, Guid userServerId)
        {
            try
            {
                return
                    GetUncompletedSales(departmentServerId, userServerId).FirstOrDefault()
                    ?? new Domain.Sale(Guid.NewGuid(), departmentServerId, userServerId);
            }
            catch (Exception e)
            {
                // When loading fails with a PaymentValidationException, the sale it names is
                // deleted with its items so the next attempt can skip it; other exceptions only
                // lead to the retry.
                if (e is Cydevel.Core.Features.Sale.Domain.Sale.PaymentValidationException validationException)
                    DeleteInvalidSale(validationException.SaleId);
                // This retry is not guarded, so a second failure, including another invalid sale,
                // reaches the caller.
                return GetUncompletedSales(departmentServerId, userServerId).FirstOrDefault()
                       ?? new Domain.Sale(Guid.NewGuid(), departmentServerId, userServerId);
            }
        }

        /// <summary>
        /// Deletes a sale and its items by Id and blocks the calling thread until the async
        /// transaction finishes, which lets the synchronous catch block above use it.
        /// </summary>
        private void DeleteInvalidSale(Guid saleId)
        {
            _accountDatabaseAsync.DatabaseConnection.RunInTransactionAsync(connection =>
            {
                connection.Delete<Database.AccountDatabase.Entities.Sale>(saleId);
                RemoveAllSaleItemsForSale(connection, saleId);
            }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Async form of GetOrCreateCurrentSale without the retry: the first sale in newest-first
        /// order, or a new unsaved sale.
        /// </summary>
        public async Task<Cydevel.Core.Features.Sale.Domain.Sale> GetOrCreateCurrentSaleAsync(Guid departmentServerId, Guid userServerId)
        {
            var sales = await GetUncompletedSalesAsync(departmentServerId, userServerId);
            return
                sales.FirstOrDefault()
                ??
                new Domain.Sale(Guid.NewGuid(), departmentServerId, userServerId);
        }

        /// <summary>
        /// Saves one item and keeps the sale row's payment columns in step, creating the sale row
        /// if it does not exist yet.
        /// </summary>
        public async Task InsertOrUpdateSaleItem(Cydevel.Core.Features.Sale.Domain.Sale sale, Domain.SaleItem saleItem)
        {
            if (sale == null)
                throw new ArgumentNullException(nameof(sale));

            if (saleItem == null)
                throw new ArgumentNullException(nameof(saleItem));

            // Built before the transaction, so the item entity is tied to sale.Id.
            var itemEntity = EntityConverter.ToEntity(saleItem, sale.Id);

            await _accountDatabaseAsync.DatabaseConnection.RunInTransactionAsync(connection =>
            {
                var sqlUpdateSalePaymentProperties = "UPDATE Sale SET CashPayment=?, CashlessPayment=?, BonusPayment=? WHERE Id=?";
                // The update doubles as an existence check. For a new sale's first item it changes
                // 0 rows, so the sale is inserted. For the second item it changes 1 row, and only
                // the item is written.
                var updatedRows = connection.Execute(sqlUpdateSalePaymentProperties, sale.Payment.Cash, sale.Payment.Cashless, sale.Payment.Bonus, sale.Id);

                if (updatedRows == 0)
                    connection.Insert(EntityConverter.ToEntity(sale, false));
                
                // Replaces the item row with the same key or adds it, so calling again with the
                // same item updates it.
                connection.InsertOrReplace(itemEntity);
            });
        }

        /// <summary>
        /// Removes one item by its Id and rewrites the sale row, so totals or payments held on the
        /// sale are saved along with the removal.
        /// </summary>
        public async Task DeleteSaleItem(Cydevel.Core.Features.Sale.Domain.Sale sale, Guid saleItemId)
        {
            if (sale == null)
                throw new ArgumentNullException(nameof(sale));
            // An empty Guid is rejected before any database work.
            if (saleItemId == Guid.Empty)
                throw new ArgumentException(nameof(saleItemId));

            var saleEntity = EntityConverter.ToEntity(sale, false);

            await _accountDatabaseAsync.DatabaseConnection.RunInTransactionAsync(connection =>
            {
                // InsertOrReplace also creates the sale row if it was never saved.
                connection.InsertOrReplace(saleEntity);
                connection.Delete<Database.AccountDatabase.Entities.SaleItem>(saleItemId);
            });
        }

        /// <summary>
        /// Writes the sale row. When rewriteSaleItems is true it also replaces all stored items
        /// with the ones on the sale.
        /// </summary>
        public async Task InsertOrUpdateSale(Cydevel.Core.Features.Sale.Domain.Sale sale, bool rewriteSaleItems = false, bool isDeferred = false)
        {
            if (sale == null)
                throw new ArgumentNullException(nameof(sale));

            // The converter flag follows rewriteSaleItems, and saleEntity.Items is inserted below
            // only when the flag is true.
            var saleEntity = EntityConverter.ToEntity(sale, rewriteSaleItems);

            await _accountDatabaseAsync.DatabaseConnection.RunInTransactionAsync(connection =>
            {
                    connection.InsertOrReplace(saleEntity);
                    if (rewriteSaleItems)
                    {
                        // Old items are removed first, so items dropped from the domain sale do
                        // not stay behind and a fresh insert cannot clash with stored keys.
                        RemoveAllSaleItemsForSale(connection, sale);
                        
                        connection.InsertAll(saleEntity.Items);
                    }
            });
        }
        #endregion
    }
}
