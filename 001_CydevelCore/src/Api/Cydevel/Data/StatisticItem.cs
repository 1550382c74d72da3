using System;
using Cydevel.Core.Helpers;
using Newtonsoft.Json;

namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// One line of a sold receipt, as the statistics return it.
    /// </summary>
    public class StatisticItem
    {
        public long Id { get; set; }

        public Guid ProductId { get; set; }

        public string Title { get; set; }

        public string Article { get; set; }

        public string[] Barcodes { get; set; }

        public string UnitTitle { get; set; }

        public decimal BaseToUnitRatio { get; set; }

        public decimal PricePerUnit { get; set; }

        public decimal Amount { get; set; }

        public decimal Discount { get; set; }

        public bool IsRefunded { get; set; }

        public bool IsPriceSetManually { get; set; }

        public StatisticItemComponent[] Components { get; set; }

        public bool IsMarked { get; set; }

        public bool IsExcisable { get; set; }

        public string MarkingCode { get; set; }

        /// <summary>
        /// Set on the client when the cashier skips scanning this item's code for a refund.
        /// </summary>
        [JsonIgnore]
        public bool MarkingCodeSkipped { get; set; }

        public bool IsComposite { get; set; }

        public string PictureUrl { get; set; }

        public string PictureUrlWithBigSize()
        {
            return PictureUrl.PictureUrlWithBigSize();
        }
    }
}
