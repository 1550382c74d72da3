namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// A rating figure split into sold, refunded and their net total.
    /// </summary>
    public class StatisticProductValue
    {
        public decimal Sales { get; set; }

        public decimal Refunds { get; set; }

        public decimal Total { get; set; }

        /// <summary>
        /// Unit of a quantity; null for money.
        /// </summary>
        public string UnitTitle { get; set; }
    }
}
