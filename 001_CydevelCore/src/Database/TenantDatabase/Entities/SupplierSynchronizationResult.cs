using System;
using SQLite.Net.Attributes;

namespace Cydevel.Core.Database.TenantDatabase.Entities
{
    /// <summary>
    /// One synchronisation time per supplier; a row exists only after a synchronisation.
    /// </summary>
    public class SupplierSynchronizationResult
    {
        [PrimaryKey]
        public Guid SupplierId { get; set; }

        public DateTime LastSynchronizationDateTime { get; set; }
    }
}
