/*
 * One order line: a product identifier with its price and amount.
 */
using System;

namespace Cydevel.Core.Api.Cydevel.Data
{
    public class OrderItem
    {
        public Guid ProductId { get; set; }

        public decimal Price { get; set; }

        public decimal Amount { get; set; }
    }
}
