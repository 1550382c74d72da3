/*
 * Records one history entry: when it happened, who made it, and a text description.
 */
using System;

namespace Cydevel.Core.Api.Cydevel.Data
{
    public class HistoryEvent
    {
        public DateTime EventTime { get; set; }

        public string Author { get; set; }

        public string Description { get; set; }
    }
}
