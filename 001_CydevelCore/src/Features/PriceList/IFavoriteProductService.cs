/*
 * Tells whether a product is a favorite and changes that state. The change event carries the
 * changed favorite record.
 */
using System;
using Cydevel.Core.Database.TenantDatabase.Entities;

namespace Cydevel.Core.Features.PriceList
{
    public interface IFavoriteProductService
    {
        bool GetIsProductFavorite(Guid productId);

        void SetProductFavoriteState(ProductFavorite productFavorite);

        event EventHandler<ProductFavorite> ProductFavoriteStateChanged;
    }
}
