/*
 * Holds two product filters that run once on construction and have no change triggers of their
 * own. The first keeps products whose ProductType is Product. The second keeps products whose
 * CanBeSold is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Helpers.DataList;

namespace Cydevel.Core.Features.PriceList.ViewModels.Common
{
    public sealed class PriceListFilteredByOnlyProductType : FilteredListData<Product>
    {
        public PriceListFilteredByOnlyProductType(IListData<Product> sourceDataList) : base(sourceDataList)
        {
            if (sourceDataList == null) throw new ArgumentNullException(nameof(sourceDataList));

            OnFiltered();
        }
        protected override IReadOnlyList<Product> Filter(IReadOnlyList<Product> source)
        {
            // Any product whose ProductType is some other value is removed.
            return source.Where(t => t.ProductType == ProductType.Product).ToList();
        }

        public override bool FilteringEnabled => true;
    }

    public sealed class PriceListFilteredByCanBeSold : FilteredListData<Product>
    {
        public PriceListFilteredByCanBeSold(IListData<Product> sourceDataList) : base(sourceDataList)
        {
            if (sourceDataList == null) throw new ArgumentNullException(nameof(sourceDataList));

            OnFiltered();
        }
        protected override IReadOnlyList<Product> Filter(IReadOnlyList<Product> source)
        {
            // A product with CanBeSold false is removed, whatever its type or stock.
            return source.Where(t => t.CanBeSold).ToList();
        }

        public override bool FilteringEnabled => true;
    }
}
