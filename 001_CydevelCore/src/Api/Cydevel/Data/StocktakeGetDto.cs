using System;

namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// A stocktake in the server's list.
    /// </summary>
    public class StocktakeGetDto
    {
        public Guid Id { get; set; }

        public StocktakingState Status { get; set; }

        public Guid StoreId { get; set; }

        public Guid InspectorId { get; set; }

        public bool IsPartial { get; set; }
    }
}
