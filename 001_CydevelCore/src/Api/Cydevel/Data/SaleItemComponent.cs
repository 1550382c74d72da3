using System;
using System.Collections.Generic;

namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// One component chosen for a composite item of a sale, in the unit it was taken in.
    /// </summary>
    public class SaleItemComponent
    {
        public Guid ProductId { get; set; }

        public decimal Amount { get; set; }

        public string UnitTitle { get; set; }

        public decimal BaseToUnitRatio { get; set; }

        /// <summary>
        /// Slot of the composite product that this component fills.
        /// </summary>
        public int SlotNumber { get; set; }

        public bool IsMarked { get; set; }

        public bool IsExcisable { get; set; }

        /// <summary>
        /// Marking codes scanned for this component; null until scanned.
        /// </summary>
        public List<string> MarkingCodes { get; set; }

        /// <summary>
        /// True when both stand for the same component: product, quantity, unit and slot. The
        /// marking codes are not compared.
        /// </summary>
        public bool EqualsToComponent(SaleItemComponent other)
        {
            return other != null
                   && ProductId == other.ProductId
                   && Amount == other.Amount
                   && UnitTitle == other.UnitTitle
                   && BaseToUnitRatio == other.BaseToUnitRatio
                   && SlotNumber == other.SlotNumber;
        }
    }
}
