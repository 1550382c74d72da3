/*
 * Describes a sales outlet that is stored as an SQLite row and also exchanged as JSON. The extra
 * price list ids are kept out of the table by [Ignore] and persisted through
 * AdditionalPriceListIdsJson instead, a text column that is itself left out of JSON output.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace Cydevel.Core.Api.Cydevel.Data
{
    public class Outlet
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        public string Country { get; set; }

        public string City { get; set; }

        public string Address { get; set; }

        public string Title { get; set; }

        public string PictureUrl { get; set; }

        public bool IsPickupPoint { get; set; }

        public Guid StoreId { get; set; }

        public Guid PriceListId { get; set; }

        public bool AllowSubzeroSales { get; set; }

        public bool IsAllowSubzeroSalesForProduct(Product product)
        {
            // A service may always sell below zero; any other product, or a null product, depends
            // on the outlet's own flag.
            return product is {IsService: true} || AllowSubzeroSales;
        }

        [Ignore] public Guid[] AdditionalPriceListIds { get; set; }

        [JsonIgnore]
        public string AdditionalPriceListIdsJson
        {
            // Null ids are written as an empty JSON array, so the column holds "[]" rather than
            // "null".
            get => JsonConvert.SerializeObject(AdditionalPriceListIds ?? new Guid[0]);
            // Blank or null text reads back as an empty array rather than null.
            set => AdditionalPriceListIds = string.IsNullOrWhiteSpace(value) ? new Guid[0] : JsonConvert.DeserializeObject<Guid[]>(value);
        }
        
        [Obsolete]
        public static bool IsEqualsTo(Outlet a, Outlet b)
        {
            if (a == null)
            {
                throw new ArgumentNullException(nameof(a));
            }

            if (b == null)
            {
                throw new ArgumentNullException(nameof(b));
            }

            // The extra price list ids are compared as sorted sequences, so [B, A] equals [A, B];
            // both arrays must be non-null for OrderBy. Address and PictureUrl take no part in the
            // comparison.
            return a.Id == b.Id && a.IsPickupPoint == b.IsPickupPoint && a.City == b.City && a.Country == b.Country &&
                   a.StoreId == b.StoreId && a.Title == b.Title && a.PriceListId == b.PriceListId &&
                   a.AdditionalPriceListIds.OrderBy(t => t).SequenceEqual(b.AdditionalPriceListIds.OrderBy(t => t))
                   && a.AllowSubzeroSales == b.AllowSubzeroSales;
        }
    }
}
