/*
 * Extends the synchronized product list with categories, units keyed by string, the partner
 * service, and product lookups by server id, barcode or article. Changes to categories, units and
 * the local base are published as events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.TenantDatabase.Entities;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Partner;
using Cydevel.Core.Helpers.DataList;

namespace Cydevel.Core.Features.PriceList
{
    public interface IPriceList : ISyncListData<Product>
    {
        event EventHandler LocalBaseCleaned;

        IReadOnlyList<Category> Categories { get; }

        IDictionary<string, ProductUnit> Units { get; }

        IPartnerService PartnerService { get; }

        Task ReloadDataAsync();

        void ToPriceListItemList(Product product);

        void ToPriceListItemList(IEnumerable<Product> products);

        Product GetPriceListItemByServerId(Guid itemServerId);

        /// <summary>
        /// filterByInSale defaults to false; the method returns an array because one barcode can
        /// match several products.
        /// </summary>
        Product[] GetPriceListItemsByBarcode(Barcode barcode, bool filterByInSale = false);

        Product GetPriceListItemByArticle(string article);

        Task<IReadOnlyList<Product>> GetReadyList();

        event EventHandler CategoriesChanged;

        event EventHandler UnitsChanged;
    }
}
