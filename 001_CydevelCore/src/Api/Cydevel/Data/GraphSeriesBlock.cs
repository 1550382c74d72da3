/*
 * One point of a price series: a decimal price at a DateTime.
 */
using System;

namespace Cydevel.Core.Api.Cydevel.Data
{
    public class GraphSeriesBlock
    {
        public decimal Price { get; set; }

        public DateTime Date { get; set; }
    }
}
