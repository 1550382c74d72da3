using System;
using SQLite.Net.Attributes;

namespace Cydevel.Core.Database.TenantDatabase.Entities
{
    /// <summary>
    /// When one store's stock amounts were last synchronised; null means never.
    /// </summary>
    public sealed class StoreAmountsSynchronizationResult
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public Guid StoreServerId { get; set; }

        public DateTime? LastSynchronizationDateTime { get; set; }
    }
}
