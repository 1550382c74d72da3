// Stand-in for PilotNt.PilotNtApi's answer to a card payment or refund.
namespace PilotNt.PilotNtApi
{
    public sealed class PaymentResponse
    {
        /// <summary>
        /// Retrieval reference number of the bank operation.
        /// </summary>
        public string Rrn { get; set; }

        public string AuthorizationCode { get; set; }

        /// <summary>
        /// Amount in minor units (kopecks).
        /// </summary>
        public uint Amount { get; set; }

        public string Slip { get; set; }

        public CheckPrintingResult PrintCheckResult { get; set; }
    }
}
