// Stand-in for Ucs's IUcsService: the UCS pinpad as the Core calls it.
using System;
using System.Threading.Tasks;

namespace Ucs
{
    public interface IUcsService
    {
        /// <summary>
        /// Charges the card. The amount is in kopecks; printCheck receives the slip text.
        /// </summary>
        Task<UcsResult<PaymentResult>> Payment(int amount, Func<string, Task<CheckPrintingResult>> printCheck);

        /// <summary>
        /// Returns money to the card: the refund amount, the original operation's reference
        /// number and the original amount, all amounts in kopecks.
        /// </summary>
        Task<UcsResult<PaymentResult>> Refund(int amount, Func<string, Task<CheckPrintingResult>> printCheck, string rrn, int originalAmount);

        /// <summary>
        /// Closes the terminal day; the result is the report slip.
        /// </summary>
        Task<UcsResult<string>> CloseDay();

        Task<UcsResult<string>> ShortReport();

        Task<UcsResult<string>> FullReport();

        /// <summary>
        /// Copy of the slip of the operation with the given four-digit number.
        /// </summary>
        Task<UcsResult<string>> CheckCopy(string checkNumber);
    }
}
