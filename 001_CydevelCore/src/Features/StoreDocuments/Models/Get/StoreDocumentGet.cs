using System;
using Cydevel.Core.Features.Infrastructure;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Cydevel.Core.Features.StoreDocuments.Models.Get
{
    /// <summary>
    /// A store document as the server lists it: type, number, status, stores, cost and dates.
    /// The tenant and time converter are set on the client for display.
    /// </summary>
    public class StoreDocumentGet
    {
        public Guid Id { get; set; }

        public string Number { get; set; }

        public StoreDocumentType DocumentType { get; set; }

        public StoreDocumentStatus Status { get; set; }

        public Guid? FromStoreId { get; set; }

        public string FromStoreTitle { get; set; }

        public Guid? ToStoreId { get; set; }

        public string ToStoreTitle { get; set; }

        public string Comment { get; set; }

        public decimal TotalCostOfSales { get; set; }

        /// <summary>
        /// UTC time the document was applied to the stock; null while it is not applied.
        /// </summary>
        public DateTime? AppliedOn { get; set; }

        /// <summary>
        /// UTC time of the last edit.
        /// </summary>
        public DateTime LastEditOn { get; set; }

        [JsonIgnore]
        public Database.ApplicationDatabase.Entities.Tenant Tenant { get; set; }

        [JsonIgnore]
        public ITimeConverter TimeConverter { get; set; }

        public DateTime GetLocalLastEditDatetime(ITimeConverter timeConverter)
        {
            if (timeConverter == null)
                throw new ArgumentNullException(nameof(timeConverter));

            return timeConverter.ToLocalTime(LastEditOn);
        }

        public event EventHandler<StoreDocumentGet> Clicked;

        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        public void ClickedCommand()
        {
            Clicked?.Invoke(this, this);
        }
    }
}
