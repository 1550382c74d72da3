/*
 * A price-list tab: products filtered by the tab, search results over folder elements, a grouping
 * and a settable search query, with an event raised after search filtering.
 */
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Helpers.DataList;

namespace Cydevel.Core.Features.PriceList
{
    public interface ITab
    {
        IListData<Product> ProductsFilteredByTab { get; }
        IListData<IFolderElement> ProductsFilteredBySearch { get; }
        event System.EventHandler ProductsFilteredBySearchFiltered;
        IProductsGroupBy ProductsGroupBy { get; }
        string SearchQuery { get; set; }
    }
}
