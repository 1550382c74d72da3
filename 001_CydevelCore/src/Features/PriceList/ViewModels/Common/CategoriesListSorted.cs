/*
 * Orders a category list by TruePosition and then by Title. The order is applied again whenever
 * the order position service raises CategoryOrderPositionChanged, and Dispose detaches that
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cydevel.Core.Database.TenantDatabase.Entities;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Helpers.DataList;

namespace Cydevel.Core.Features.PriceList.ViewModels.Common
{
    public sealed class CategoriesListSorted : FilteredListData<Category>, IDisposable
    {
        private readonly ICategoryOrderPositionService _categoryOrderPositionService;

        public CategoriesListSorted(IListData<Category> sourceDataList, ICategoryOrderPositionService categoryOrderPositionService) : base(sourceDataList)
        {
            if (sourceDataList == null) throw new ArgumentNullException(nameof(sourceDataList));

            _categoryOrderPositionService = categoryOrderPositionService
                ?? throw new ArgumentNullException(nameof(categoryOrderPositionService));

            _categoryOrderPositionService.CategoryOrderPositionChanged += OnCategoryOrderPositionChanged;

            OnFiltered();
        }

        private void OnCategoryOrderPositionChanged(object sender, EventArgs e)
        {
            OnListChanged();
            OnFiltered();
        }

        protected override IReadOnlyList<Category> Filter(IReadOnlyList<Category> source)
        {
            // Title only breaks ties in TruePosition. For example, (1,"B"), (1,"A"), (0,"C")
            // become C, A, B. Items tied on both keys keep their source order, because OrderBy is
            // stable.
            return source.OrderBy(y => y.TruePosition).ThenBy(t => t.Title).ToList();
        }

        public override bool FilteringEnabled => true;

        public void Dispose()
        {
            _categoryOrderPositionService.CategoryOrderPositionChanged -= OnCategoryOrderPositionChanged;
        }
    }
}
