using System;
using Cydevel.Core.Features.PriceList;
using JetBrains.Annotations;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace Cydevel.Core.Features.StoreDocuments.Models.Post
{
    /// <summary>
    /// One line of a store document, in the unit it was entered in.
    /// </summary>
    public sealed class StoreDocumentItem
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        public Guid StoreDocumentId { get; set; }

        public Guid ProductId { get; set; }

        public string UnitTitle { get; set; }

        public decimal Amount { get; set; }

        public decimal BaseToUnitRatio { get; set; }

        public decimal PricePerUnit { get; set; }

        public decimal PricePerBaseUnit { get; set; }

        public decimal Total { get; set; }

        /// <summary>
        /// The price list the item is shown against; set on the client.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public IPriceList PriceList { get; set; }

        /// <summary>
        /// Whether the item's price is shown; set on the client.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public bool PriceVisible { get; set; }

        public event EventHandler<StoreDocumentItem> Clicked;

        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        public void ClickedCommand()
        {
            Clicked?.Invoke(this, this);
        }
    }
}
