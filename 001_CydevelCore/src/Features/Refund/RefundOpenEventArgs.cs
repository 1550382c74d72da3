using System;
using Cydevel.Core.Api.Cydevel.Data;

namespace Cydevel.Core.Features.Refund
{
    /// <summary>
    /// Request to open the refund of one item of a sale.
    /// </summary>
    public sealed class RefundOpenEventArgs : EventArgs
    {
        public RefundOpenEventArgs(StatisticSale sale, int saleItemIndex)
        {
            Sale = sale ?? throw new ArgumentNullException(nameof(sale));
            SaleItemIndex = saleItemIndex;
        }

        public StatisticSale Sale { get; }

        /// <summary>
        /// Index of the item in Sale.Items.
        /// </summary>
        public int SaleItemIndex { get; }
    }
}
