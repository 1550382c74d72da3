using System;
using SQLite.Net.Attributes;

namespace Cydevel.Core.Database.TenantDatabase.Entities
{
    /// <summary>
    /// The price list and stocktake choices of one partner: the category shown on each tab, the
    /// unit grouped by and the grouping mode.
    /// </summary>
    public sealed class PartnerSettings
    {
        [PrimaryKey]
        public Guid PartnerId { get; set; }

        public Guid PriceListAllTabCategoryId { get; set; }

        public Guid PriceListFavoritesTabCategoryId { get; set; }

        public Guid PriceListStoreTabCategoryId { get; set; }

        public Guid StocktakeCategoryId { get; set; }

        public Guid PriceListAllTabGroupByUnitId { get; set; }

        public Guid PriceListFavoritesTabGroupByUnitId { get; set; }

        public Guid PriceListStoreTabGroupByUnitId { get; set; }

        public Guid StocktakeGroupByUnitId { get; set; }

        public ProductsGroupByMode ProductsGroupByMode { get; set; }

        /// <summary>
        /// Every member is a value type, so the shallow copy shares no state with the original.
        /// </summary>
        public PartnerSettings Copy()
        {
            return (PartnerSettings)MemberwiseClone();
        }
    }
}
