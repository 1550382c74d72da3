/*
 * Sort order for the stocktake price list. None is the default.
 */
namespace Cydevel.Core.Features.Stocktake
{
    public enum StocktakePriceListSortMode
    {
        None,
        ByName,
        ByNameDesc,
    }
}
