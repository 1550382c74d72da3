/*
 * Links a product to the composite product it belongs to, with its unit, amount and slot number.
 */
using System;

namespace Cydevel.Core.Api.Cydevel.Data
{
    public sealed class Component
    {
        public Guid CompositeProductId { get; set; }

        public Guid ProductId { get; set; }

        public ComponentUnit Unit { get; set; }

        public decimal Amount { get; set; }

        public int SlotNumber { get; set; }
    }
}
