using Cydevel.Core.Features.Sale.Domain;

namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// How a refund is paid back, split by channel.
    /// </summary>
    public class RefundPayment
    {
        public decimal Cash { get; set; }

        public decimal Cashless { get; set; }

        public decimal Bonus { get; set; }

        public decimal Other { get; set; }

        public OtherPaymentType OtherPaymentType { get; set; }
    }
}
