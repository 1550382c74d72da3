namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// Totals of one kind of receipts (sales, refunds or both) in one time slot.
    /// </summary>
    public class SeriesBlock
    {
        /// <summary>
        /// Number of items.
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// Average receipt.
        /// </summary>
        public decimal Average { get; set; }

        /// <summary>
        /// Number of receipts.
        /// </summary>
        public decimal Count { get; set; }

        /// <summary>
        /// Sum of money.
        /// </summary>
        public decimal Price { get; set; }
    }
}
