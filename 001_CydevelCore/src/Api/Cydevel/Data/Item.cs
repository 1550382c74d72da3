/*
 * Describes one sale line: its product, unit title and base ratio, several price figures,
 * discount, amount, refund and manual-price flags, its component breakdown and marking data. Every
 * price field is set on its own; nothing here derives one price from another.
 */
using System;

namespace Cydevel.Core.Api.Cydevel.Data
{
    public class Item
    {
        public long Id { get; set; }

        public string UnitTitle { get; set; }

        public decimal BaseToUnitRatio { get; set; }

        public Guid ProductId { get; set; }

        public decimal Price { get; set; }

        public decimal GrossPrice { get; set; }

        public decimal NetPrice { get; set; }

        public decimal Discount { get; set; }

        public decimal Amount { get; set; }

        public bool IsRefunded { get; set; }
        
        public bool IsPriceSetManually { get; set; }

        public SaleItemComponent[] Components { get; set; }

        public bool IsMarked { get; set; }
        
        public bool IsExcisable { get; set; }

        public string MarkingCode { get; set; }
    }
}
