using System;

namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// A completed sale as it is sent to the server: who sold it where and when, the payment and
    /// the items.
    /// </summary>
    public class Sale
    {
        public Guid Id { get; set; }

        public Guid OutletId { get; set; }

        public Guid SellerId { get; set; }

        /// <summary>
        /// UTC time of the sale.
        /// </summary>
        public DateTime SoldOn { get; set; }

        public PaymentData Payment { get; set; }

        /// <summary>
        /// The loyalty session the sale was made in, null without a card.
        /// </summary>
        public string ReferralSessionId { get; set; }

        public Item[] Items { get; set; }

        public string Comment { get; set; }
    }
}
