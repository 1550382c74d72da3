using System;
using System.Collections.Generic;
using System.Linq;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.TenantDatabase.Entities;
using Cydevel.Core.Helpers.DataList;

namespace Cydevel.Core.Features.PriceList
{
    /// <summary>
    /// Groups products by unit of measure. The top level lists one folder per unit that some
    /// product has; a unit folder lists the products having a unit of that title, since units of
    /// different products share titles, not ids.
    /// </summary>
    internal sealed class ProductsGroupByUnit : ProductsGroupBy
    {
        public ProductsGroupByUnit(IListData<ProductUnit> allCriteria,
            IListData<Product> products,
            Func<Guid> getSavedCurrentCriterion,
            Func<Guid, System.Threading.Tasks.Task> saveCurrentCriterion)
            : base(new TransformedListData<ProductUnit, IFolder>(allCriteria,
                    t =>
                    {
                        var list = new List<IFolder>(t.Count);
                        list.AddRange(t
                            .Select(x =>
                            {
                                var id = x.Id;
                                var parentId = Guid.Empty; // top level, as a top-level category
                                return new Folder<ProductUnit>(in x, in id, in parentId, x.Title, null, false, FolderType.ProductUnit, false);
                            }));
                        return list;
                    }),
                products,
                getSavedCurrentCriterion,
                saveCurrentCriterion)
        {
        }

        public override ProductsGroupByMode Mode => ProductsGroupByMode.ByUnit;

        private static bool HasUnit(Product product, string unitTitle) =>
            product.Units != null && product.Units.Any(u => u.Title == unitTitle);

        /// <summary>
        /// Unit folders exist only at the top level.
        /// </summary>
        protected override IReadOnlyList<IFolder> FilterCriteria(IReadOnlyList<IFolder> criteria, IReadOnlyList<Product> products, Guid criterion)
        {
            if (criterion != ProductUnit.RootUnitId)
                return new IFolder[0];

            return criteria.Where(t => products.Any(p => HasUnit(p, t.Title))).ToList();
        }

        protected override IReadOnlyList<Product> FilterProductsByCriterion(IReadOnlyList<Product> products,
            Guid criterion,
            string criterionTitle)
        {
            // The "all" entry returns the input list itself without copying it.
            if (criterion == ProductUnit.AllUnitsId) return products;

            if (criterionTitle == null) return new Product[0];

            return products.Where(t => HasUnit(t, criterionTitle)).ToList();
        }
    }
}
