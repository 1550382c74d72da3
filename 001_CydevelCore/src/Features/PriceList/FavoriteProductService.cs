/*
 * Tracks which products are marked favorite, caching the repository's rows in a dictionary keyed
 * by product id that is loaded on first use. A state change updates or adds the cached entry,
 * passes the new flag to the repository and raises an event; setting a state equal to the cached
 * one does nothing. Products with no cached entry read as not favorite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cydevel.Core.Database.TenantDatabase.Entities;

namespace Cydevel.Core.Features.PriceList
{
    internal sealed class FavoriteProductService : IFavoriteProductService
    {
        private readonly IProductFavoriteRepository _productFavoriteRepository;
        private readonly Lazy<Dictionary<Guid, ProductFavorite>> _favorites;

        public FavoriteProductService(IProductFavoriteRepository productFavoriteRepository)
        {
            _productFavoriteRepository = productFavoriteRepository ?? throw new ArgumentNullException(nameof(productFavoriteRepository));
            _favorites = new Lazy<Dictionary<Guid, ProductFavorite>>(() => _productFavoriteRepository.GetAll().ToDictionary(x => x.ProductId, x => x));
        }

        public void SetProductFavoriteState(ProductFavorite productFavorite)
        {
            _favorites.Value.TryGetValue(productFavorite.ProductId, out var value);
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

            // The task Update returns is discarded here, so the event below does not wait for the
            // repository.
            _productFavoriteRepository.Update(productFavorite.ProductId, productFavorite.IsFavorite);
            OnProductFavoriteStateChanged(productFavorite);
        }

        public bool GetIsProductFavorite(Guid productId)
        {
            return _favorites.Value.TryGetValue(productId, out var value) && value.IsFavorite;
        }

        public event EventHandler<ProductFavorite> ProductFavoriteStateChanged;

        private void OnProductFavoriteStateChanged(ProductFavorite productFavorite)
        {
            // Subscribers receive the argument passed to SetProductFavoriteState, not the cached
            // instance.
            ProductFavoriteStateChanged?.Invoke(this, productFavorite);
        }
    }
}
