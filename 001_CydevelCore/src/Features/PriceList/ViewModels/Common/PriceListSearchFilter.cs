/*
 * Searches products by passing the query to Product.Match, except when the query is empty.
 */
using System.Collections.Generic;
using System.Linq;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Sale;
using Cydevel.Core.Helpers.DataList;

namespace Cydevel.Core.Features.PriceList.ViewModels.Common
{
    public sealed class PriceListSearchFilter : IListSearchFilter<Product>
    {
        public IReadOnlyList<Product> SearchFilter(IReadOnlyList<Product> source, string searchQuery)
        {
            // Only the exact empty string skips matching; a null or whitespace-only query still
            // goes to Product.Match.
            if (searchQuery != string.Empty)
            {
                return Product.Match(source, searchQuery).ToList();
            }

            return source;
        }
    }
}
