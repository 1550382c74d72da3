using System;
using System.Collections.Generic;
using Cydevel.Core.Features.Sale.Domain;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace Cydevel.Core.Database.AccountDatabase.Entities
{
    /// <summary>
    /// A stored sale, in the layout of AccountDatabaseMigrationBase.V58Entities.Sale. Its items
    /// live in the SaleItem table, linked by SaleId; Items is filled by the repository.
    /// </summary>
    public class Sale
    {
        public string EvotorReceiptUuid { get; set; }

        public OtherPaymentType OtherPaymentType { get; set; }

        public string Comment { get; set; }

        public decimal OtherPayment { get; set; }

        /// <summary>
        /// An empty id gets a new Guid when the row is inserted.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public Guid Id { get; set; }

        [Indexed("UserIndex", 3)]
        public Guid DepartmentServerId { get; set; }

        [Indexed("UserIndex", 1)]
        public Guid UserServerId { get; set; }

        [Indexed("UserIndex", 2)]
        public bool IsCompleted { get; set; }

        public DateTime SellTimeUtc { get; set; }

        public decimal CashPayment { get; set; }

        public decimal CashlessPayment { get; set; }

        public decimal BonusPayment { get; set; }

        public string TransactionNumber { get; set; }

        public string TransactionRef { get; set; }

        public DiscountType DiscountType { get; set; }

        public decimal Discount { get; set; }

        /// <summary>
        /// No referral is stored as NULL, and blank text reads back as no referral.
        /// </summary>
        public string ReferralJson
        {
            get { return Referral == null ? null : JsonConvert.SerializeObject(Referral); }
            set { Referral = string.IsNullOrWhiteSpace(value) ? null : JsonConvert.DeserializeObject<Referral>(value); }
        }

        public string CustomerEmailOrPhone { get; set; }

        [Ignore]
        public Referral Referral { get; set; }

        public string SendingError { get; set; }

        [Indexed("UserIndex", 4)]
        public bool IsDeferred { get; set; }

        public DateTime DeferTimeUtc { get; set; }

        /// <summary>
        /// The receipt number the server gives a sale; not a column, so a stored sale has none.
        /// </summary>
        [Ignore]
        public long? Number { get; set; }

        [Ignore]
        public List<SaleItem> Items { get; set; } = new List<SaleItem>();

        /// <summary>
        /// What has been paid back for this sale; not a column. Refunds are made only of sales the
        /// server has, so a stored sale has none and this stays null.
        /// </summary>
        [Ignore]
        public Helpers.Payment Refund { get; set; }

        /// <summary>
        /// What has been paid back in money (bonuses left out), as StatisticSale counts it.
        /// </summary>
        public decimal GetRefundsPrice()
        {
            return Refund == null ? decimal.Zero : Refund.Cash + Refund.Cashless + Refund.Other;
        }
    }
}
