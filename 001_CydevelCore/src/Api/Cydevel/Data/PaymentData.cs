/*
 * Splits a payment into cash, cashless, bonus and other amounts, with the kind of other payment
 * and a transaction's type, number and reference as strings.
 */
using Cydevel.Core.Features.Sale.Domain;

namespace Cydevel.Core.Api.Cydevel.Data
{
    public class PaymentData
    {
        public decimal Cash { get; set; }

        public decimal Cashless { get; set; }

        public decimal Bonus { get; set; }

        public decimal Other { get; set; }
        
        public OtherPaymentType OtherPaymentType { get; set; }

        public string TransactionType { get; set; }

        public string TransactionNumber { get; set; }

        public string TransactionRef { get; set; }
    }
}
