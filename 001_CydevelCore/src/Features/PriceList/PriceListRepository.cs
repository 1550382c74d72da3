/*
 * Stores and reads one tenant's synced catalogue: products, prices per price list and unit, stock
 * per store, the outlets' price lists and categories. Writers apply server batches row by row,
 * replacing any stored row with the same key, so applying a batch twice leaves the same data.
 * Readers build dictionaries keyed for direct lookup. Each method takes the connection lock
 * itself, so callers need no particular order between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.AccountDatabase.Entities;
using Cydevel.Core.Database.TenantDatabase;
using Cydevel.Core.Database.TenantDatabase.Entities;
using Category = Cydevel.Core.Database.TenantDatabase.Entities.Category;

namespace Cydevel.Core.Features.PriceList
{
    /// <summary>
    /// Products, prices, stock and price lists in the tenant database. Rows marked as deleted by
    /// the server are removed instead of stored. Every access holds the connection lock, and each
    /// batch is written in one transaction.
    /// </summary>
    internal sealed class PriceListRepository : IPriceListRepository
    {
        private readonly ITenantDatabase _tenantDatabase;

        public PriceListRepository(ITenantDatabase tenantDatabase)
        {
            _tenantDatabase = tenantDatabase ?? throw new ArgumentNullException(nameof(tenantDatabase));
        }

        /// <summary>
        /// Empties the local catalogue together with its sync times, so the next sync downloads
        /// everything again.
        /// </summary>
        public void Clean()
        {
            // The lock is taken before the transaction, so no other call on this connection can
            // run between the deletes.
            using (_tenantDatabase.DatabaseConnection.Lock())
            {
                var connection = _tenantDatabase.DatabaseConnection;
                // All eight tables are cleared in one transaction. If it fails, the catalogue and
                // its sync results are kept together rather than one being emptied without the
                // other.
                connection.RunInTransaction(() =>
                {
                    connection.DeleteAll<Product>();
                    connection.DeleteAll<Price>();
                    connection.DeleteAll<StoreProductAmount>();
                    connection.DeleteAll<OutletPricesList>();
                    connection.DeleteAll<Category>();
                    connection.DeleteAll<PriceListPricesSynchronizationResult>();
                    connection.DeleteAll<StoreAmountsSynchronizationResult>();
                    connection.DeleteAll<SupplierSynchronizationResult>();
                });
            }
        }

        /// <summary>
        /// Keyed by product id.
        /// </summary>
        public Dictionary<Guid, StoreProductAmount> GetProductAmountsForStore(Guid storeServerId)
        {
            using (_tenantDatabase.DatabaseConnection.Lock())
            {
                var result = new Dictionary<Guid, StoreProductAmount>();
                // Only rows of the given store are read. If two rows share a product, the one read
                // later overwrites the earlier in the dictionary.
                foreach (var amount in _tenantDatabase.DatabaseConnection.Table<StoreProductAmount>().Where(t => t.StoreServerId == storeServerId))
                {
                    result[amount.ProductServerId] = amount;
                }

                return result;
            }
        }

        /// <summary>
        /// Groups every stored price by price list id and then by the product and unit pair. For
        /// example, a price of product P in unit U on list L is found at result[L][(P, U)].
        /// </summary>
        public Dictionary<Guid, Dictionary<(Guid productId, Guid unitId), Price>> GetPriceLists()
        {
            using (_tenantDatabase.DatabaseConnection.Lock())
            {
                var result = new Dictionary<Guid, Dictionary<(Guid productId, Guid unitId), Price>>();
                foreach (var price in _tenantDatabase.DatabaseConnection.Table<Price>())
                {
                    // A price list gets its inner dictionary only with its first price, so a list
                    // without prices has no key at all.
                    if (!result.TryGetValue(price.PriceListId, out var prices))
                    {
                        prices = new Dictionary<(Guid productId, Guid unitId), Price>();
                        result[price.PriceListId] = prices;
                    }

                    prices[(price.ProductId, price.UnitId)] = price;
                }

                return result;
            }
        }

        /// <summary>
        /// The suppliers' products go with their prices and stock.
        /// </summary>
        public void RemoveItemsBySuppliers(IReadOnlyList<Guid> forRemove)
        {
            if (forRemove == null)
                throw new ArgumentNullException(nameof(forRemove));
            // An empty list returns before the lock is taken and opens no transaction.
            if (forRemove.Count == 0)
                return;

            using (_tenantDatabase.DatabaseConnection.Lock())
            {
                var connection = _tenantDatabase.DatabaseConnection;
                // The ids are read into a set before any delete. Prices and stock hold only the
                // product id, so once the products are gone they can be matched only through this
                // set.
                var productIds = new HashSet<Guid>(connection.Table<Product>()
                    .Where(t => forRemove.Contains(t.SupplierId))
                    .Select(t => t.Id));
                // If no product matches, nothing is deleted.
                if (productIds.Count == 0)
                    return;

                connection.RunInTransaction(() =>
                {
                    // All three deletes share one transaction, so a product row is never gone
                    // while its prices or stock remain.
                    connection.Table<Product>().Delete(t => productIds.Contains(t.Id));
                    connection.Table<Price>().Delete(t => productIds.Contains(t.ProductId));
                    connection.Table<StoreProductAmount>().Delete(t => productIds.Contains(t.ProductServerId));
                });
            }
        }

        public void UpdateItemsBase(IReadOnlyList<Product> updates)
        {
            // Unlike RemoveItemsBySuppliers, this method ignores null instead of throwing.
            if (updates == null || updates.Count == 0)
                return;

            using (_tenantDatabase.DatabaseConnection.Lock())
            {
                var connection = _tenantDatabase.DatabaseConnection;
                connection.RunInTransaction(() =>
                {
                    foreach (var product in updates)
                    {
                        // A product flagged as deleted is removed by its key. Deleting an id that
                        // is not stored changes nothing.
                        if (product.IsDeleted)
                        {
                            connection.Delete<Product>(product.Id);
                        }
                        else
                        {
                            // Otherwise the row with the same id is overwritten, or added if it is
                            // new.
                            connection.InsertOrReplace(product);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// One row per store and product: a newer amount replaces the stored one.
        /// </summary>
        public void UpdateTradePointItemAmount(IReadOnlyList<StoreProductAmount> storeItemAmounts)
        {
            if (storeItemAmounts == null || storeItemAmounts.Count == 0)
                return;

            using (_tenantDatabase.DatabaseConnection.Lock())
            {
                var connection = _tenantDatabase.DatabaseConnection;
                connection.RunInTransaction(() =>
                {
                    foreach (var amount in storeItemAmounts)
                    {
                        var storeId = amount.StoreServerId;
                        var productId = amount.ProductServerId;
                        // Deleting before inserting keeps at most one row per store and product,
                        // whatever the row's own key is.
                        connection.Table<StoreProductAmount>().Delete(t => t.StoreServerId == storeId && t.ProductServerId == productId);
                        connection.Insert(amount);
                    }
                });
            }
        }

        /// <summary>
        /// One row per price list, product and unit: a newer price replaces the stored one and a
        /// deleted price removes it.
        /// </summary>
        public void UpdateTradePointItemPrice(IReadOnlyList<Price> tradePointItemPrices)
        {
            if (tradePointItemPrices == null || tradePointItemPrices.Count == 0)
                return;

            using (_tenantDatabase.DatabaseConnection.Lock())
            {
                var connection = _tenantDatabase.DatabaseConnection;
                connection.RunInTransaction(() =>
                {
                    foreach (var price in tradePointItemPrices)
                    {
                        var priceListId = price.PriceListId;
                        var productId = price.ProductId;
                        var unitId = price.UnitId;
                        // For example, a price for list L, product P and unit U first removes any
                        // stored (L, P, U) row. A deleted price stops there and leaves no row.
                        connection.Table<Price>().Delete(t => t.PriceListId == priceListId && t.ProductId == productId && t.UnitId == unitId);
                        if (!price.IsDeleted)
                        {
                            connection.Insert(price);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Every unit the stored products use, once per unit id.
        /// </summary>
        public List<ProductUnit> GetProductsUnits()
        {
            using (_tenantDatabase.DatabaseConnection.Lock())
            {
                // Products without units add nothing. When several products list the same unit id,
                // the first one read is kept.
                return _tenantDatabase.DatabaseConnection.Table<Product>()
                    .SelectMany(t => t.Units ?? new ProductUnit[0])
                    .GroupBy(t => t.Id)
                    .Select(t => t.First())
                    .ToList();
            }
        }

        /// <summary>
        /// The server sends every price list, so the stored set is replaced as a whole.
        /// </summary>
        public void UpdateOutletPricesLists(IReadOnlyList<OutletPricesList> pricesLists)
        {
            // An empty list is allowed and leaves the table empty.
            if (pricesLists == null)
                throw new ArgumentNullException(nameof(pricesLists));

            using (_tenantDatabase.DatabaseConnection.Lock())
            {
                var connection = _tenantDatabase.DatabaseConnection;
                connection.RunInTransaction(() =>
                {
                    // The delete and the insert share one transaction, so if the insert fails the
                    // old price lists stay.
                    connection.DeleteAll<OutletPricesList>();
                    connection.InsertAll(pricesLists);
                });
            }
        }

        public List<OutletPricesList> GetOutletsPricesLists()
        {
            using (_tenantDatabase.DatabaseConnection.Lock())
            {
                // ToList runs inside the lock, so the query finishes before another call can use
                // the connection.
                return _tenantDatabase.DatabaseConnection.Table<OutletPricesList>().ToList();
            }
        }

        /// <summary>
        /// The outlet's main price list first, then its additional ones.
        /// </summary>
        public List<OutletPricesList> GetOutletPricesLists(Outlet outlet)
        {
            if (outlet == null)
                throw new ArgumentNullException(nameof(outlet));

            // For example, main list A with additional lists [B, A] gives ids [A, B]. Distinct
            // drops the repeat and keeps first positions, so the main list stays first.
            var ids = new[] { outlet.PriceListId }.Concat(outlet.AdditionalPriceListIds ?? new Guid[0]).Distinct().ToList();
            // The lock is taken and released inside GetOutletsPricesLists, so the matching below
            // works on the returned list without holding it.
            var pricesLists = GetOutletsPricesLists();
            // Ids with no stored price list are dropped rather than returned as null.
            return ids.Select(id => pricesLists.FirstOrDefault(t => t.Id == id))
                .Where(t => t != null)
                .ToList();
        }
    }
}
