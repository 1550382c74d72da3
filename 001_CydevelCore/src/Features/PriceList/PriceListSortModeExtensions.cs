/*
 * Supplies the radio choices for sorting the price list, each pairing a resource label with a
 * PriceListSortMode value.
 */
using System.Collections.Generic;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.PriceList
{
    /// <summary>
    /// A new list is built on every read, so a caller may change its copy without affecting later
    /// reads, and the labels are fetched from the resources each time.
    /// </summary>
    public static class PriceListSortModeExtensions
    {
        /// <summary>
        /// The sort choices offered in the price list, in the order of the enum.
        /// </summary>
        public static List<RadioItem<PriceListSortMode>> PriceListSortModeRadioItems
            => new List<RadioItem<PriceListSortMode>>
            {
                new RadioItem<PriceListSortMode>(CommonResources.sort_without_sort, PriceListSortMode.None),
                new RadioItem<PriceListSortMode>(CommonResources.sort_by_name_asc, PriceListSortMode.ByName),
                new RadioItem<PriceListSortMode>(CommonResources.sort_by_name_desc, PriceListSortMode.ByNameDesc),
                new RadioItem<PriceListSortMode>(CommonResources.sort_by_price_asc, PriceListSortMode.ByPrice),
                new RadioItem<PriceListSortMode>(CommonResources.sort_by_price_desc, PriceListSortMode.ByPriceDesc),
                new RadioItem<PriceListSortMode>(CommonResources.sort_by_amount_asc, PriceListSortMode.ByCount),
                new RadioItem<PriceListSortMode>(CommonResources.sort_by_amount_desc, PriceListSortMode.ByCountDesc),
            };
    }
}
