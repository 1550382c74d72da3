// Stand-in for PilotNt's ISberbankPaymentService: the Sberbank pinpad as the Core calls it.
using System;
using System.Threading.Tasks;
using PilotNt.PilotNtApi;

namespace PilotNt
{
    public interface ISberbankPaymentService
    {
        /// <summary>
        /// Charges the card. The amount is in kopecks; printCheck receives the slip text.
        /// </summary>
        Task<SberbankResult<PaymentResponse>> Payment(uint amount, Func<string, Task<CheckPrintingResult>> printCheck);

        /// <summary>
        /// Returns money to the card of the operation with the given reference number.
        /// </summary>
        Task<SberbankResult<PaymentResponse>> Refund(uint amount, Func<string, Task<CheckPrintingResult>> printCheck, string rrn);

        /// <summary>
        /// Closes the terminal day; the result is the report slip.
        /// </summary>
        Task<SberbankResult<string>> CloseDay();
    }
}
