/*
 * Keeps sync timestamps per supplier, per price list and per store, each read or write under the
 * connection lock. Supplier rows store a missing time as DateTime.MinValue, and ToTime turns that
 * back into null. A supplier with such a row and a supplier with no row both read as no time, but
 * only the first is counted by HasAnySuppliersWithoutLastSynchronizationTime. Price list and store
 * timestamps are replaced by a delete and an insert in one transaction, which keeps one row per
 * key.
 */
using System;
using System.Linq;
using Cydevel.Core.Database.TenantDatabase;
using Cydevel.Core.Database.TenantDatabase.Entities;

namespace Cydevel.Core.Features.PriceList
{
    /// <summary>
    /// Sync times in the tenant database. A supplier that must be synced from scratch keeps a row
    /// with DateTime.MinValue, which reads back as no time.
    /// </summary>
    internal sealed class SQLiteSynchronizationTimeRepository : ISynchronizationTimeRepository
    {
        private readonly ITenantDatabase _tenantDatabase;

        public SQLiteSynchronizationTimeRepository(ITenantDatabase tenantDatabase)
        {
            _tenantDatabase = tenantDatabase ?? throw new ArgumentNullException(nameof(tenantDatabase));
        }

        public DateTime? GetSupplierLastSynchronizationTime(Guid supplierId)
        {
            using (_tenantDatabase.DatabaseConnection.Lock())
            {
                // Find looks the row up by key and gives null when there is none; ToTime maps both
                // null and MinValue to null.
                var result = _tenantDatabase.DatabaseConnection.Find<SupplierSynchronizationResult>(supplierId);
                return ToTime(result?.LastSynchronizationDateTime);
            }
        }

        /// <summary>
        /// The latest time any supplier was synced; null before the first sync.
        /// </summary>
        public DateTime? GetLastSynchronizationTime()
        {
            using (_tenantDatabase.DatabaseConnection.Lock())
            {
                // Rows are projected to nullable so that Max over no rows yields null instead of
                // throwing. For example, rows holding MinValue and 10:00 give 10:00, while rows
                // holding only MinValue give MinValue, which ToTime turns into null.
                return ToTime(_tenantDatabase.DatabaseConnection.Table<SupplierSynchronizationResult>()
                    .Select(t => (DateTime?)t.LastSynchronizationDateTime)
                    .Max());
            }
        }

        public DateTime? GetLastSynchronizationPriceListPricesTime(Guid priceListId)
        {
            using (_tenantDatabase.DatabaseConnection.Lock())
            {
                // FirstOrDefault gives null when the price list has no row; a stored value is
                // returned as it is, without the MinValue mapping.
                return _tenantDatabase.DatabaseConnection.Table<PriceListPricesSynchronizationResult>()
                    .Where(t => t.PriceListId == priceListId)
                    .FirstOrDefault()?.LastSynchronizationDateTime;
            }
        }

        public DateTime? GetLastSynchronizationTradePointAmountsTime(Guid storeServerId)
        {
            using (_tenantDatabase.DatabaseConnection.Lock())
            {
                // As with price lists, a store with no row reads as null.
                return _tenantDatabase.DatabaseConnection.Table<StoreAmountsSynchronizationResult>()
                    .Where(t => t.StoreServerId == storeServerId)
                    .FirstOrDefault()?.LastSynchronizationDateTime;
            }
        }

        public bool HasAnySuppliersWithoutLastSynchronizationTime()
        {
            using (_tenantDatabase.DatabaseConnection.Lock())
            {
                // Only a supplier whose row was saved with a null time matches; a supplier whose
                // row was deleted by ResetSupplierLastSynchrnozationTime does not.
                return _tenantDatabase.DatabaseConnection.Table<SupplierSynchronizationResult>()
                    .Any(t => t.LastSynchronizationDateTime == DateTime.MinValue);
            }
        }

        public void SaveLastSynchronizationTime(Guid supplierId, DateTime? time)
        {
            using (_tenantDatabase.DatabaseConnection.Lock())
            {
                // InsertOrReplace overwrites the previous row of the supplier. A null time still
                // writes a row, holding MinValue, so the supplier counts as one without a time.
                _tenantDatabase.DatabaseConnection.InsertOrReplace(new SupplierSynchronizationResult
                {
                    SupplierId = supplierId,
                    LastSynchronizationDateTime = time ?? DateTime.MinValue
                });
            }
        }

        public void SavePriceListItemPriceTimestamp(Guid priceListId, DateTime timeStamp)
        {
            using (_tenantDatabase.DatabaseConnection.Lock())
            {
                var connection = _tenantDatabase.DatabaseConnection;
                // The delete and the insert run as one transaction, so the price list ends with
                // exactly the new row.
                connection.RunInTransaction(() =>
                {
                    connection.Table<PriceListPricesSynchronizationResult>().Delete(t => t.PriceListId == priceListId);
                    connection.Insert(new PriceListPricesSynchronizationResult
                    {
                        PriceListId = priceListId,
                        LastSynchronizationDateTime = timeStamp
                    });
                });
            }
        }

        public void SaveTradePointItemAmountTimestamp(Guid storeServerId, DateTime timeStamp)
        {
            using (_tenantDatabase.DatabaseConnection.Lock())
            {
                var connection = _tenantDatabase.DatabaseConnection;
                connection.RunInTransaction(() =>
                {
                    // Same replace-in-one-transaction pattern, keyed by store.
                    connection.Table<StoreAmountsSynchronizationResult>().Delete(t => t.StoreServerId == storeServerId);
                    connection.Insert(new StoreAmountsSynchronizationResult
                    {
                        StoreServerId = storeServerId,
                        LastSynchronizationDateTime = timeStamp
                    });
                });
            }
        }

        /// <summary>
        /// Empty until the catalogue has been synced once.
        /// </summary>
        public bool IsLocalBaseEmpty()
        {
            // This is also true when every supplier row holds MinValue, because ToTime maps that
            // maximum to null.
            return GetLastSynchronizationTime() == null;
        }

        public void ResetSupplierLastSynchrnozationTime(Guid supplierId)
        {
            using (_tenantDatabase.DatabaseConnection.Lock())
            {
                // Unlike saving a null time, this removes the row, so the supplier is no longer
                // counted by HasAnySuppliersWithoutLastSynchronizationTime.
                _tenantDatabase.DatabaseConnection.Delete<SupplierSynchronizationResult>(supplierId);
            }
        }

        public void ClearAllSupplierSynchronizationResults()
        {
            using (_tenantDatabase.DatabaseConnection.Lock())
            {
                _tenantDatabase.DatabaseConnection.DeleteAll<SupplierSynchronizationResult>();
            }
        }

        private static DateTime? ToTime(DateTime? time)
        {
            // MinValue is the stored marker for no time.
            return time == null || time.Value == DateTime.MinValue ? (DateTime?)null : time.Value;
        }
    }
}
