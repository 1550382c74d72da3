/*
 * Finds a product by server id and pages through products for sale using offset and limit.
 */
using System;
using System.Collections.Generic;
using Cydevel.Core.Api.Cydevel.Data;

namespace Cydevel.Core.Features.PriceList
{
    public interface IProductRepository
    {
        Product GetItemByServerId(Guid serverId);

        IReadOnlyList<Product> GetProductsForSaleByParts(int offset, int limit);
    }
}
