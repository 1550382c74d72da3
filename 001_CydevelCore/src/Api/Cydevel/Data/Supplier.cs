using System;
using SQLite.Net.Attributes;

namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// A supplier of the partner's goods; only its id is kept.
    /// </summary>
    public sealed class Supplier
    {
        [PrimaryKey]
        public Guid Id { get; set; }
    }
}
