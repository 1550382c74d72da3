using System;
using Cydevel.Core.Helpers;

namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// A return of a quantity of one product of a sale, with its discount share and how the
    /// money went back.
    /// </summary>
    public class Returns
    {
        public Guid SaleId { get; set; }

        public Guid ProductId { get; set; }

        public decimal Amount { get; set; }

        /// <summary>
        /// Absolute discount that the returned quantity carried.
        /// </summary>
        public decimal Discount { get; set; }

        public Payment Refund { get; set; }
    }
}
