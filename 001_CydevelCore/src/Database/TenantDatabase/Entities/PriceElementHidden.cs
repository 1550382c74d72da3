using System;
using SQLite.Net.Attributes;

namespace Cydevel.Core.Database.TenantDatabase.Entities
{
    /// <summary>
    /// Keyed by PriceElementId, so there is at most one hidden flag per price element.
    /// </summary>
    public class PriceElementHidden
    {
        [PrimaryKey]
        public Guid PriceElementId { get; set; }

        public bool IsHidden { get; set; }
    }
}
