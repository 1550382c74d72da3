using System;
using System.Linq;
using Cydevel.Core.Features.Sale.Domain;

namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// A sold receipt as the statistics return it: its number and outlet, how it was paid, what
    /// has been refunded of it so far, and its items.
    /// </summary>
    public class StatisticSale
    {
        public Guid Id { get; set; }

        /// <summary>
        /// Receipt number given by the server.
        /// </summary>
        public long? Number { get; set; }

        public Guid OutletId { get; set; }

        public string OutletTitle { get; set; }

        public Guid SellerId { get; set; }

        /// <summary>
        /// UTC time of the sale.
        /// </summary>
        public DateTime SoldOn { get; set; }

        public decimal PaymentCash { get; set; }

        public decimal PaymentCashless { get; set; }

        public decimal PaymentBonus { get; set; }

        public decimal PaymentOther { get; set; }

        public OtherPaymentType PaymentOtherPaymentType { get; set; }

        public string PaymentTransactionNumber { get; set; }

        public decimal RefundCash { get; set; }

        public decimal RefundCashless { get; set; }

        public decimal RefundOther { get; set; }

        public decimal RefundBonus { get; set; }

        public OtherPaymentType RefundOtherPaymentType { get; set; }

        public string CustomerEmailOrPhone { get; set; }

        public StatisticItem[] Items { get; set; }

        /// <summary>
        /// What the items cost after their discounts.
        /// </summary>
        public decimal GetItemsTotalPrice()
        {
            return (Items ?? new StatisticItem[0]).Sum(t => t.PricePerUnit * t.Amount - t.Discount);
        }

        /// <summary>
        /// What has been paid back so far in money; bonuses are in RefundBonus.
        /// </summary>
        public decimal GetRefundsPrice()
        {
            return RefundCash + RefundCashless + RefundOther;
        }
    }
}
