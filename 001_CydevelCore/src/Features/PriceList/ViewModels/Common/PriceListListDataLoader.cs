/*
 * Loads products for sale from the repository in pages, for a partial data loader whose base
 * constructor receives 10000 and 20. Each page is passed to the price list's ToPriceListItemList
 * before it is handed back. An empty page signals the end.
 */
using System;
using System.Collections.Generic;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Sale;
using Cydevel.Core.Helpers.DataList;

namespace Cydevel.Core.Features.PriceList.ViewModels.Common
{
    public sealed class PriceListListDataLoader : ListDataLoaderPartial<Product, object>
    {
        private readonly IPriceList _priceList;
        private readonly IProductRepository _productRepository;

        public PriceListListDataLoader(IPriceList priceList, IProductRepository productRepository) : base(10000, 20)
        {
            _priceList = priceList;
            _productRepository = productRepository
                                 ?? throw new ArgumentNullException(nameof(productRepository));
        }

        protected override IOperationStatus<object> GetDataPart(int offset, int count, out bool isEnd, out IReadOnlyList<Product> loadedDataPart)
        {
            var result = _productRepository.GetProductsForSaleByParts(offset, count);
            // The return value of ToPriceListItemList is discarded; only the call on the loaded
            // page matters here.
            _priceList.ToPriceListItemList(result);
            // The end is reached only when the count is exactly zero, so a page shorter than count
            // still leads to one more call.
            isEnd = result.Count == 0;
            loadedDataPart = result;
            return new OkStatus<object>();
        }
    }
}
