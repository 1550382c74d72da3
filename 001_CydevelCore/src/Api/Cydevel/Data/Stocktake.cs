using System;
using System.Collections.Generic;
using SQLite.Net.Attributes;

namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// A stocktake of one store, kept in the account database while it is taken and sent to the
    /// server when its state changes. Its items live in their own table.
    /// </summary>
    public class Stocktake
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        public StocktakingState State { get; set; }

        public Guid InspectorId { get; set; }

        public Guid StoreId { get; set; }

        [Ignore]
        public List<StocktakeItem> Items { get; set; }

        public string StoreTitle { get; set; }

        public Guid? TradePointServerId { get; set; }

        public bool IsPartial { get; set; }
    }
}
