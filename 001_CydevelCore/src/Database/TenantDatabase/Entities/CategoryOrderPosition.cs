using System;
using SQLite.Net.Attributes;

namespace Cydevel.Core.Database.TenantDatabase.Entities
{
    /// <summary>
    /// The position the user gave a category; one row per category, keyed by CategoryId.
    /// </summary>
    public class CategoryOrderPosition
    {
        [PrimaryKey]
        public Guid CategoryId { get; set; }

        public decimal Position { get; set; }
    }
}
