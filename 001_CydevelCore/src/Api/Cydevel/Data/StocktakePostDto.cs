using System;

namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// The server's answer to a new stocktake: the stocktake it opened.
    /// </summary>
    public class StocktakePostDto
    {
        public Guid Id { get; set; }

        public StocktakingState Status { get; set; }

        public Guid StoreId { get; set; }

        public Guid InspectorId { get; set; }

        public bool IsPartial { get; set; }
    }
}
