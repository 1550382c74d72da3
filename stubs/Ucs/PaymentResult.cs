// Stand-in for Ucs's PaymentResult: the answer to a card payment or refund.
namespace Ucs
{
    public sealed class PaymentResult
    {
        /// <summary>
        /// Retrieval reference number of the bank operation.
        /// </summary>
        public string Rrn { get; set; }

        /// <summary>
        /// Amount in minor units (kopecks).
        /// </summary>
        public int Amount { get; set; }

        public string Slip { get; set; }

        public CheckPrintingResult PrintCheckResult { get; set; }
    }
}
