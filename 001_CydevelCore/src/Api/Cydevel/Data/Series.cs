using System;

namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// One point of a sales time series: the slot's start and its totals.
    /// </summary>
    public class Series
    {
        public DateTime Time { get; set; }

        public SeriesBlock Sales { get; set; }

        public SeriesBlock Refunds { get; set; }

        public SeriesBlock Total { get; set; }
    }
}
