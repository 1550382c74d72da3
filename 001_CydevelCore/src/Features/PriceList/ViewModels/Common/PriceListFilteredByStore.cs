/*
 * Keeps the products whose Amount for a quantity of one is positive, and also keeps services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Helpers.DataList;

namespace Cydevel.Core.Features.PriceList.ViewModels.Common
{
    public sealed class PriceListFilteredByStore : FilteredListData<Product>
    {
        public PriceListFilteredByStore(IListData<Product> sourceDataList) : base(sourceDataList)
        {
            if (sourceDataList == null) throw new ArgumentNullException(nameof(sourceDataList));

            OnFiltered();
        }

        protected override IReadOnlyList<Product> Filter(IReadOnlyList<Product> source)
        {
            // A product with an Amount(decimal.One) result of zero or less survives only when
            // IsService is true.
            return source.Where(t => t.Amount(decimal.One) > 0 || t.IsService).ToList();
        }

        public override bool FilteringEnabled => true;
    }
}
