/*
 * Supplies the stocktaking product list to the generic list loader: GetData awaits the price
 * list's ready product list and pairs it with an OK status, so every load that completes reports
 * success.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Helpers.DataList;

namespace Cydevel.Core.Features.Stocktake
{
    public sealed class StocktakingPriceListDataLoader : ListDataLoader<Product, object>
    {
        private readonly IPriceList _priceList;

        public StocktakingPriceListDataLoader(IPriceList priceList)
        {
            _priceList = priceList;
        }

        protected override async Task<Tuple<IOperationStatus<object>, IReadOnlyList<Product>>> GetData()
        {
            var products = await _priceList.GetReadyList();
            return new Tuple<IOperationStatus<object>, IReadOnlyList<Product>>(new OkStatus<object>(), products);
        }
    }
}
