/*
 * One pie chart slice: an amount with its payment type and, separately, an other-payment kind.
 */
using Cydevel.Core.Features.Sale.Domain;

namespace Cydevel.Core.Api.Cydevel.Data
{
    public sealed class PieChartValues
    {
        public decimal Amount { get; set; }

        public PieChartPaymentType PaymentType { get; set; }
        public OtherPaymentType OtherPaymentType { get; set; }
    }
}
