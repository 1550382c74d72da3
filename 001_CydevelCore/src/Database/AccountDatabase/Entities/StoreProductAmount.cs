using System;
using SQLite.Net.Attributes;

namespace Cydevel.Core.Database.AccountDatabase.Entities
{
    /// <summary>
    /// The stock of one product in one store; the table lives in the tenant database. The index
    /// DepAmountId leads with StoreServerId, then ProductServerId.
    /// </summary>
    public class StoreProductAmount
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed(Name = "DepAmountId", Order = 2)]
        public Guid ProductServerId { get; set; }

        [Indexed(Name = "DepAmountId", Order = 1)]
        public Guid StoreServerId { get; set; }

        public decimal Amount { get; set; }
    }
}
