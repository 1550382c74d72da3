// Stand-in for PilotNt's SberbankPaymentService: a pinpad that approves the amount it is asked
// for (unless told to refuse the next card), numbers its operations and keeps the day's totals
// until the day is closed.
using System;
using System.Threading.Tasks;
using PilotNt.PilotNtApi;

namespace PilotNt
{
    public sealed class SberbankPaymentService : ISberbankPaymentService
    {
        private readonly object _lock = new object();
        private long _lastRrn;
        private int _paymentsCount;
        private int _refundsCount;
        private ulong _paymentsTotal;
        private ulong _refundsTotal;
        private string _declineNext;

        /// <summary>
        /// When set, the next payment or refund is refused with this message, as the bank refuses a
        /// card; the operation after it is approved again.
        /// </summary>
        public string DeclineNext
        {
            get { lock (_lock) return _declineNext; }
            set { lock (_lock) _declineNext = value; }
        }

        public Task<SberbankResult<PaymentResponse>> Payment(uint amount, Func<string, Task<CheckPrintingResult>> printCheck)
            => Operate("PAYMENT", amount, printCheck, null);

        public Task<SberbankResult<PaymentResponse>> Refund(uint amount, Func<string, Task<CheckPrintingResult>> printCheck, string rrn)
            => Operate("REFUND", amount, printCheck, rrn);

        /// <summary>
        /// The totals live only in this object's counters, so they start at zero for each new
        /// instance and again after each close.
        /// </summary>
        public Task<SberbankResult<string>> CloseDay()
        {
            lock (_lock)
            {
                var report = "SBERBANK\nDAY CLOSED\n" +
                             $"Payments: {_paymentsCount} = {Format(_paymentsTotal)}\n" +
                             $"Refunds: {_refundsCount} = {Format(_refundsTotal)}\n" +
                             $"Total: {Format(_paymentsTotal - Math.Min(_paymentsTotal, _refundsTotal))}";
                _paymentsCount = _refundsCount = 0;
                _paymentsTotal = _refundsTotal = 0;
                return Task.FromResult(new SberbankResult<string>(true, report));
            }
        }

        private async Task<SberbankResult<PaymentResponse>> Operate(string title, uint amount, Func<string, Task<CheckPrintingResult>> printCheck, string rrn)
        {
            if (amount == 0)
                return new SberbankResult<PaymentResponse>(false, null, "The amount must be positive");

            PaymentResponse response;
            lock (_lock)
            {
                if (_declineNext != null)
                {
                    var reason = _declineNext;
                    _declineNext = null;
                    return new SberbankResult<PaymentResponse>(false, null, reason);
                }

                // The RRN and authorization code come from a local counter, not from a bank. The
                // 7th approved operation gets RRN 000000000007 and code 000007, and a declined
                // operation uses no number.
                _lastRrn++;
                if (rrn == null)
                {
                    _paymentsCount++;
                    _paymentsTotal += amount;
                }
                else
                {
                    _refundsCount++;
                    _refundsTotal += amount;
                }

                response = new PaymentResponse
                {
                    Rrn = _lastRrn.ToString("D12"),
                    AuthorizationCode = (_lastRrn % 1000000).ToString("D6"),
                    Amount = amount
                };
            }

            response.Slip = "SBERBANK\n" + title + "\n" +
                            (string.IsNullOrEmpty(rrn) ? string.Empty : "Original RRN: " + rrn + "\n") +
                            "Amount: " + Format(amount) + "\n" +
                            "RRN: " + response.Rrn + "\n" +
                            "Auth code: " + response.AuthorizationCode + "\n" +
                            "APPROVED";
            response.PrintCheckResult = printCheck != null
                ? await printCheck(response.Slip).ConfigureAwait(false)
                : new CheckPrintingResult { CheckPrintingSuccess = true };
            return new SberbankResult<PaymentResponse>(true, response);
        }

        private static string Format(ulong kopecks) => (kopecks / 100) + "." + (kopecks % 100).ToString("D2");
    }
}
