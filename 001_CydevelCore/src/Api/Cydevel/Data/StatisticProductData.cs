using System;

namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// The product a rating line is about.
    /// </summary>
    public class StatisticProductData
    {
        public Guid Id { get; set; }

        public string Title { get; set; }

        public string Article { get; set; }
    }
}
