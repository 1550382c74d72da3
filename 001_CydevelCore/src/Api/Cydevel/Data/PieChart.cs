/*
 * Groups pie chart breakdowns separately for sales, refunds and total.
 */
namespace Cydevel.Core.Api.Cydevel.Data
{
    public class PieChart
    {
        public PieChartSales Sales { get; set; }

        public PieChartSales Refunds { get; set; }

        public PieChartSales Total { get; set; }
    }
}
