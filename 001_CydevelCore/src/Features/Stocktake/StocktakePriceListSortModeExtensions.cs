/*
 * Builds the radio choices for sorting the stocktake price list, each pairing a localized label
 * with a sort mode.
 */
using System.Collections.Generic;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.Stocktake
{
    /// <summary>
    /// The property builds a new list on every read, so a caller may change its copy without
    /// affecting other screens.
    /// </summary>
    public static class StocktakePriceListSortModeExtensions
    {
        /// <summary>
        /// The sort choices offered in the stocktake price list, in the order of the enum.
        /// </summary>
        public static List<RadioItem<StocktakePriceListSortMode>> StocktakePriceListSortModeRadioItems
            => new List<RadioItem<StocktakePriceListSortMode>>
            {
                new RadioItem<StocktakePriceListSortMode>(CommonResources.sort_without_sort, StocktakePriceListSortMode.None),
                new RadioItem<StocktakePriceListSortMode>(CommonResources.sort_by_name_asc, StocktakePriceListSortMode.ByName),
                new RadioItem<StocktakePriceListSortMode>(CommonResources.sort_by_name_desc, StocktakePriceListSortMode.ByNameDesc),
            };
    }
}
