using System;
using SQLite.Net.Attributes;

namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// A counted product of a stocktake, kept in its own table of the account database and
    /// linked to the stocktake by StocktakeId.
    /// </summary>
    public class StocktakeItem
    {
        [PrimaryKey]
        [AutoIncrement]
        public int SurrogateId { get; set; }

        [Indexed]
        public Guid StocktakeId { get; set; }

        public Guid ProductId { get; set; }

        public decimal Amount { get; set; }
    }
}
