using System;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// A refund of a sale, of one item (ItemId) or of the whole sale (ItemId null). It is sent to
    /// the server and, until sent, kept in the account database, the payment as JSON.
    /// </summary>
    public class Refund
    {
        public Guid SaleId { get; set; }

        public long? ItemId { get; set; }

        /// <summary>
        /// Quantity refunded of the item; null for the whole sale.
        /// </summary>
        public decimal? Amount { get; set; }

        [Ignore]
        public RefundPayment Payment { get; set; }

        [JsonIgnore]
        public string PaymentJson
        {
            get => JsonConvert.SerializeObject(Payment ?? new RefundPayment());
            set => Payment = string.IsNullOrWhiteSpace(value) ? new RefundPayment() : JsonConvert.DeserializeObject<RefundPayment>(value);
        }

        /// <summary>
        /// The user who made the refund; local only.
        /// </summary>
        [JsonIgnore]
        public Guid UserServerId { get; set; }

        /// <summary>
        /// Local row key; each new refund needs its own value.
        /// </summary>
        [JsonIgnore]
        [PrimaryKey]
        public Guid SurrogateId { get; set; }
    }
}
