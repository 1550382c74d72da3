// Stand-in for the Fiscal library's Payment (one payment line of a receipt).
namespace Fiscal.Data
{
    public sealed class Payment
    {
        public Payment(PaymentType type, decimal sum, decimal change)
        {
            Type = type;
            Sum = sum;
            Change = change;
        }

        public PaymentType Type { get; }

        public decimal Sum { get; }

        /// <summary>
        /// Cash handed back to the buyer.
        /// </summary>
        public decimal Change { get; }
    }
}
