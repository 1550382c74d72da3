namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// One product's line in the product rating: the product and its quantity and money.
    /// </summary>
    public class StatisticProduct
    {
        public StatisticProductData Data { get; set; }

        /// <summary>
        /// Quantity, in the unit named by its UnitTitle.
        /// </summary>
        public StatisticProductValue Amount { get; set; }

        public StatisticProductValue Money { get; set; }
    }
}
