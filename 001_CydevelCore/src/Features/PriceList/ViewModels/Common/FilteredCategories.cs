/*
 * Keeps only the categories whose Id appears in the Categories of at least one product in the
 * price list. The filter runs again each time that product list raises CollectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.TenantDatabase.Entities;
using Cydevel.Core.Helpers.DataList;

namespace Cydevel.Core.Features.PriceList.ViewModels.Common
{
	public sealed class FilteredCategories : FilteredListData<Category>
	{
		private readonly IListData<Product> _priceList;

		public FilteredCategories(IListData<Product> priceList, IListData<Category> sourceDataList) : base(sourceDataList)
		{
			_priceList = priceList
			             ?? throw new ArgumentNullException(nameof(priceList));
			_priceList.CollectionChanged += PriceListOnCollectionChanged;

			OnFiltered();
		}

		private void PriceListOnCollectionChanged(object sender, EventArgs eventArgs)
		{
			OnListChanged();
			OnFiltered();
		}

		protected override IReadOnlyList<Category> Filter(IReadOnlyList<Category> source)
		{
			// For each category, the products are scanned until one contains its Id, so the cost
			// grows with categories times products; a category that no product references is
			// dropped.
			return source.Where(t => _priceList.FirstOrDefault(x => x.Categories.Contains(t.Id)) != null).ToList();
		}

		public override bool FilteringEnabled => true;
	}
}
