/*
 * Declares the contract for a source of four ITab tabs, with two separately settable sort modes:
 * one for price lists and one for stocktaking.
 */
namespace Cydevel.Core.Features.PriceList
{
    public interface ITransformedPriceListService
    {
        PriceListSortMode PriceListSortMode { get; set; }
        Stocktake.StocktakePriceListSortMode StocktakePriceListSortMode { get; set; }
        ITab AllTab { get; }
        ITab FavoriteTab { get; }
        ITab StoreTab { get; }
        ITab StocktakingTab { get; }
    }
}
