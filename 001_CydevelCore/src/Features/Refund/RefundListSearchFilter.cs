/*
 * A sale matches when the text of its number contains the trimmed query, or when any item's title,
 * article or barcode contains it in the current culture. A null source throws, and a blank query
 * returns the same list instance unfiltered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Helpers.DataList;

namespace Cydevel.Core.Features.Refund
{
    /// <summary>
    /// Finds sales by their number, or by the title, article or barcode of one of their items,
    /// ignoring case. A blank query keeps every sale.
    /// </summary>
    public sealed class RefundListSearchFilter : IListSearchFilter<StatisticSale>
    {
        public IReadOnlyList<StatisticSale> SearchFilter(IReadOnlyList<StatisticSale> source, string searchQuery)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (string.IsNullOrWhiteSpace(searchQuery))
                return source;

            var query = searchQuery.Trim();
            return source.Where(sale => Matches(sale, query)).ToList();
        }

        private static bool Matches(StatisticSale sale, string query)
        {
            // The number is compared by its default string form with a plain Contains, so the
            // query "12" matches sale 3120.
            if (sale.Number.ToString().Contains(query))
                return true;

            return sale.Items != null && sale.Items.Any(item =>
                Contains(item.Title, query) ||
                Contains(item.Article, query) ||
                (item.Barcodes != null && item.Barcodes.Any(barcode => Contains(barcode, query))));
        }

        /// <summary>
        /// Null or empty fields never match; IndexOf is used because it takes the case-insensitive
        /// comparison.
        /// </summary>
        private static bool Contains(string text, string query)
            => !string.IsNullOrEmpty(text) && text.IndexOf(query, StringComparison.CurrentCultureIgnoreCase) >= 0;
    }
}
