/*
 * A price point whose date is a double rather than a DateTime.
 */
namespace Cydevel.Core.Api.Cydevel.Data
{
    public class PlotSeriesBlock
    {
        public decimal Price { get; set; }

        public double Date { get; set; }
    }
}
