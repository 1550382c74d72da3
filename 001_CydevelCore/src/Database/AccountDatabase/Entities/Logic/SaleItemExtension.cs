using System;

namespace Cydevel.Core.Database.AccountDatabase.Entities.Logic
{
    public static class SaleItemExtension
    {
        /// <summary>
        /// The line's discount in money: an absolute discount as it is, a percent one converted on
        /// the line's gross price, as the domain item does it.
        /// </summary>
        public static decimal GetAbsoluteDiscount(this SaleItem saleItem)
        {
            if (saleItem == null)
                throw new ArgumentNullException(nameof(saleItem));
            return saleItem.ToDomain().AbsoluteDiscount;
        }
    }
}
