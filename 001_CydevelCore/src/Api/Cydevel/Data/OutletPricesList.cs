/*
 * A price list row keyed by Guid in SQLite, with a title, an external identifier and a read-only
 * flag.
 */
using System;
using SQLite.Net.Attributes;

namespace Cydevel.Core.Api.Cydevel.Data
{
    public class OutletPricesList
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        public string Title { get; set; }

        public string ExternalId { get; set; }

        public bool Readonly { get; set; }
    }
}
