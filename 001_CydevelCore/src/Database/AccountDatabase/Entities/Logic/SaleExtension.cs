using System;

namespace Cydevel.Core.Database.AccountDatabase.Entities.Logic
{
    /// <summary>
    /// Figures of a stored sale, worked out by the domain sale it stands for.
    /// </summary>
    public static class SaleExtension
    {
        /// <summary>
        /// The receipt discount as a fraction of the items' total: a percent discount as it is,
        /// an absolute one divided by the total (0 for an empty total).
        /// </summary>
        public static decimal GetPercentDiscount(this Sale sale)
        {
            if (sale == null)
                throw new ArgumentNullException(nameof(sale));
            return sale.ToDomain().PercentDiscount;
        }

        /// <summary>
        /// The number of item lines, not their summed quantities.
        /// </summary>
        public static decimal GetItemsCount(this Sale sale)
        {
            if (sale == null)
                throw new ArgumentNullException(nameof(sale));
            return sale.Items?.Count ?? 0;
        }
    }
}
