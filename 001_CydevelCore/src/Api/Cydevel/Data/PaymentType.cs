/*
 * Groups payment breakdowns for sales, refunds and their total.
 */
namespace Cydevel.Core.Api.Cydevel.Data
{
    public class PaymentType
    {
        public PaymentData Sales { get; set; }

        public PaymentData Refunds { get; set; }

        public PaymentData Total { get; set; }
    }
}
