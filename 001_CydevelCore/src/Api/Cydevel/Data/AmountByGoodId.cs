/*
 * Pairs a product identifier with a decimal amount of that product.
 */
using System;

namespace Cydevel.Core.Api.Cydevel.Data
{
    public class AmountByGoodId
    {
        public Guid ProductId { get; set; }

        public decimal Amount { get; set; }
    }
}
