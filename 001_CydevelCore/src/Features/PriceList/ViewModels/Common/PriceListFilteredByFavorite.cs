/*
 * Narrows a product list to the favorite products. The filter runs again whenever the favorite
 * service raises ProductFavoriteStateChanged, and Dispose detaches that handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.TenantDatabase.Entities;
using Cydevel.Core.Helpers.DataList;

namespace Cydevel.Core.Features.PriceList.ViewModels.Common
{
    public sealed class PriceListFilteredByFavorite : FilteredListData<Product>, IDisposable
    {
        private IFavoriteProductService _favoriteProductService;

        public PriceListFilteredByFavorite(IListData<Product> sourceDataList, IFavoriteProductService favoriteProductService)
            : base(sourceDataList)
        {
            if (sourceDataList == null) throw new ArgumentNullException(nameof(sourceDataList));

            _favoriteProductService = favoriteProductService ?? throw new ArgumentNullException(nameof(favoriteProductService));
            favoriteProductService.ProductFavoriteStateChanged += FavoriteProductServiceOnProductFavoriteStateChanged;

            OnFiltered();
        }

        public void Dispose()
        {
            _favoriteProductService.ProductFavoriteStateChanged -= FavoriteProductServiceOnProductFavoriteStateChanged;
        }

        /// <summary>
        /// The ProductFavorite argument is ignored; any change to a favorite triggers a full
        /// refilter of the source.
        /// </summary>
        private void FavoriteProductServiceOnProductFavoriteStateChanged(object sender, ProductFavorite productFavorite)
        {
            OnListChanged();
            OnFiltered();
        }
        protected override IReadOnlyList<Product> Filter(IReadOnlyList<Product> source)
        {
            // Reads IsFavorite from each product itself; the service is not queried here.
            return source.Where(t => t.IsFavorite).ToList();
        }

        public override bool FilteringEnabled => true;
    }
}
