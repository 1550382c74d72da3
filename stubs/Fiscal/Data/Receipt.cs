// Stand-in for the Fiscal library's Receipt (what the register prints for a sale or refund).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fiscal.Data
{
    public sealed class Receipt
    {
        public Receipt(
            List<ReceiptPosition> positions,
            decimal discount,
            List<Payment> payments,
            string cashierName,
            string comment,
            string tradePoint,
            string saleNumber,
            string customerEmailOrPhone,
            string cashierInn,
            string address,
            Guid saleId)
        {
            Positions = positions ?? new List<ReceiptPosition>();
            Discount = discount;
            Payments = payments ?? new List<Payment>();
            CashierName = cashierName;
            Comment = comment;
            TradePoint = tradePoint;
            SaleNumber = saleNumber;
            CustomerEmailOrPhone = customerEmailOrPhone;
            CashierInn = cashierInn;
            Address = address;
            SaleId = saleId;
        }

        public List<ReceiptPosition> Positions { get; }
        public decimal Discount { get; }
        public List<Payment> Payments { get; }
        public string CashierName { get; }
        public string Comment { get; }
        public string TradePoint { get; }
        public string SaleNumber { get; }
        public string CustomerEmailOrPhone { get; }
        public string CashierInn { get; }
        public string Address { get; }
        public Guid SaleId { get; }

        /// <summary>
        /// Sum of the positions less the receipt discount.
        /// </summary>
        public decimal Total => Positions.Sum(t => t.Total) - Discount;

        /// <summary>
        /// Cash that stays in the drawer: cash paid less the change handed back.
        /// </summary>
        public decimal CashTotal => Payments.Where(t => t.Type == PaymentType.Cash).Sum(t => t.Sum - t.Change);
    }
}
