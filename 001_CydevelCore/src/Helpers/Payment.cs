/*
 * Holds a payment split into cash, cashless, bonus and other amounts, with OtherPaymentType
 * describing the Other amount.
 */
using Cydevel.Core.Features.Sale.Domain;

namespace Cydevel.Core.Helpers
{
    public class Payment
    {
        public decimal Cash { get; set; }

        public decimal Cashless { get; set; }

        public decimal Bonus { get; set; }

        public decimal Other { get; set; }

        public OtherPaymentType OtherPaymentType { get; set; }
    }
}
