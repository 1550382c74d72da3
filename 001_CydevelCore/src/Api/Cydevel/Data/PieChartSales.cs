/*
 * Holds the slices of one pie chart as an array of values.
 */
namespace Cydevel.Core.Api.Cydevel.Data
{
    public sealed class PieChartSales
    {
        public PieChartValues[] Values { get; set; }
    }
}
