/*
 * Store document line item as received for display, with product, units, amounts and prices. The
 * formatted properties are excluded from SQLite and JSON. They depend on the caller assigning
 * Tenant, which supplies the currency symbol. ClickedCommand raises Clicked with the item's Id.
 */
using System;
using Cydevel.Core.Features.Infrastructure;
using JetBrains.Annotations;
using SQLite.Net.Attributes;
using Newtonsoft.Json;
using Cydevel.Core.Database.ApplicationDatabase.Entities;

namespace Cydevel.Core.Features.StoreDocuments.Models.Get
{
    public sealed class StoreDocumentItemFullGet
    {
        public Uri PicturePath { get; set; }
        public Uri PictureUrl { get; set; }
        public string Article { get; set; }
        public string Title { get; set; }
        public string Categories { get; set; }
        public bool IsFranchisingGoods { get; set; }
        public Guid Id { get; set; }
        public Guid ProductId { get; set; }
        public StoreDocumentUnitGet[] Units { get; set; }
        public decimal Amount { get; set; }
        public decimal AmountInBaseUnit { get; set; }
        public decimal BaseToUnitRatio { get; set; }
        public string UnitTitle { get; set; }
        public string AccountingUnitTitle { get; set; }
        public decimal Total { get; set; }
        public Guid AccountingUnitId { get; set; }

        public decimal PricePerBaseUnit { get; set; }
        public decimal PricePerUnit { get; set; }

        /// <summary>
        /// Not stored or serialized, so it is null until the caller assigns it.
        /// </summary>
        [IgnoreAttribute]
        [JsonIgnore]
        public Database.ApplicationDatabase.Entities.Tenant Tenant { get; set; }

        /// <summary>
        /// Combines the formatted count, " x " and the formatted unit price. For example, Amount 2
        /// and PricePerUnit 10 give the two formatted values joined by " x ", followed by the
        /// currency symbol. With a null Tenant, nothing is appended after the price.
        /// </summary>
        [IgnoreAttribute]
        [JsonIgnore]
        public string AmountValue => ValuesConverter.GetFormatCount(Amount) + " x " + ValuesConverter.GetFormatPrice(PricePerUnit) + Tenant?.GetCurrencySymbol();
        
        /// <summary>
        /// With a null Tenant, the formatted total is given an empty currency symbol.
        /// </summary>
        [IgnoreAttribute]
        [JsonIgnore]
        public string Price => ValuesConverter.GetFormatPriceWithCurrency(Total, Tenant?.GetCurrencySymbol() ?? string.Empty);

        /// <summary>
        /// Reading this requires PictureUrl to be set; a null value throws.
        /// </summary>
        [IgnoreAttribute]
        [JsonIgnore]
        public string Image => PictureUrl.ToString();

        public event EventHandler<Guid> Clicked; 

        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        public void ClickedCommand()
        {
            // Sends the item's Id rather than the item itself.
            Clicked?.Invoke(this, Id);
        }
    }
}
