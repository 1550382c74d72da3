/*
 * Persists price-list data: products, per-store amounts, outlet price lists and units. It offers
 * bulk updates and removal of items by supplier.
 */
using System;
using System.Collections.Generic;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.AccountDatabase.Entities;


namespace Cydevel.Core.Features.PriceList
{
    public interface IPriceListRepository
    {
        void Clean();

        Dictionary<Guid, StoreProductAmount> GetProductAmountsForStore(Guid storeServerId);

        /// <summary>
        /// Each outer Guid maps to an inner dictionary keyed by a product-and-unit id pair, so one
        /// product can carry a separate price for each unit.
        /// </summary>
        Dictionary<Guid, Dictionary<(Guid productId, Guid unitId), Price>> GetPriceLists();

        void RemoveItemsBySuppliers(IReadOnlyList<Guid> forRemove);

        void UpdateItemsBase(IReadOnlyList<Product> updates);

        void UpdateTradePointItemAmount(IReadOnlyList<StoreProductAmount> storeItemAmounts);

        void UpdateTradePointItemPrice(IReadOnlyList<Price> tradePointItemPrices);

        List<ProductUnit> GetProductsUnits();

        /// <summary>
        /// Outlet price lists can be read for all outlets or for a single one.
        /// </summary>
        void UpdateOutletPricesLists(IReadOnlyList<OutletPricesList> pricesLists);

        List<OutletPricesList> GetOutletsPricesLists();

        List<OutletPricesList> GetOutletPricesLists(Outlet outlet);
    }
}
