/*
 * Describes a partner stored as an SQLite row. Its outlets and suppliers are kept out of the table
 * by [Ignore] and persisted as JSON text columns instead. Those text properties are themselves
 * left out of JSON output, so serialized JSON carries the arrays and not their text copies.
 */
using System;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace Cydevel.Core.Api.Cydevel.Data
{
    public class Partner
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        public bool InternetFranchiseAllowed { get; set; }

        public bool IsBlocked { get; set; }

        public Guid ReserveStoreId { get; set; }

        public Guid SalePriceListId { get; set; }

        [Ignore]
        public Outlet[] Outlets { get; set; }
        
        [Ignore]
        public Supplier[] Suppliers { get; set; }

        [JsonIgnore]
        public string OutletsJson
        {
            // A null array is written as "[]", and blank text reads back as an empty array.
            get => JsonConvert.SerializeObject(Outlets ?? new Outlet[0]);
            set => Outlets = string.IsNullOrWhiteSpace(value) ? new Outlet[0] : JsonConvert.DeserializeObject<Outlet[]>(value);
        }
        
        [JsonIgnore]
        public string SuppliersJson
        {
            get => JsonConvert.SerializeObject(Suppliers ?? new Supplier[0]);
            set => Suppliers = string.IsNullOrWhiteSpace(value) ? new Supplier[0] : JsonConvert.DeserializeObject<Supplier[]>(value);
        }
        
        [Obsolete]
        public bool IsEqualTo(Partner other)
        {
            // Compares only the scalar fields, leaving outlets and suppliers out; other must not
            // be null.
            return Id == other.Id && ReserveStoreId == other.ReserveStoreId &&
                   InternetFranchiseAllowed == other.InternetFranchiseAllowed && IsBlocked == other.IsBlocked &&
                   SalePriceListId == other.SalePriceListId;
        }
    }
}
