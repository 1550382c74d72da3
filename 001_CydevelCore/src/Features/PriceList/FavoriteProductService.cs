using System;
using System.Collections.Generic;
using System.Linq;
using Cydevel.Core.Database.TenantDatabase.Entities;

namespace Cydevel.Core.Features.PriceList
{
    /// <summary>
    /// Cache of favourite flags keyed by product id, loaded from the repository on first use and
    /// then updated in place.
    /// </summary>
    internal sealed class FavoriteProductService : IFavoriteProductService
    {
        private readonly IProductFavoriteRepository _productRepository;
        private readonly Lazy<Dictionary<Guid, ProductFavorite>> _favorites;

        public FavoriteProductService(IProductFavoriteRepository productRepository)
        {
            _productRepository = productRepository ?? throw new ArgumentNullException(nameof(productRepository));
            _favorites = new Lazy<Dictionary<Guid, ProductFavorite>>(() => _productRepository.GetAll().ToDictionary(x => x.ProductId, x => x));
        }

        public void SetProductFavoriteState(ProductFavorite productFavorite)
        {
            _favorites.Value.TryGetValue(productFavorite.ProductId, out var value);
            // No write and no event when the stored flag already matches.
            if (value != null && value.IsFavorite == productFavorite.IsFavorite)
            {
                return;
            }

            if (value == null)
            {
                value = new ProductFavorite()
                {
                    IsFavorite = productFavorite.IsFavorite,
                    ProductId = productFavorite.ProductId
                };
                _favorites.Value.Add(value.ProductId, value);
            }
            else
            {
                value.IsFavorite = productFavorite.IsFavorite;
            }

            _productRepository.Update(productFavorite.ProductId, productFavorite.IsFavorite);
            OnProductFavoriteStateChanged(productFavorite);
        }

        /// <summary>
        /// A product with no stored row counts as not favourite.
        /// </summary>
        public bool GetIsProductFavorite(Guid productId)
        {
            return _favorites.Value.TryGetValue(productId, out var value) && value.IsFavorite;
        }

        public event EventHandler<ProductFavorite> ProductFavoriteStateChanged;

        private void OnProductFavoriteStateChanged(ProductFavorite productFavorite)
        {
            ProductFavoriteStateChanged?.Invoke(this, productFavorite);
        }
    }
}
