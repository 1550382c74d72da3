// Stand-in for Ucs's UcsService: a pinpad that approves the amount it is asked for (unless told to
// refuse the next card), keeps the day's operations until the day is closed and reprints a slip by
// its number.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ucs
{
    public sealed class UcsService : IUcsService
    {
        private readonly object _lock = new object();
        private readonly List<PaymentResult> _payments = new List<PaymentResult>();
        private readonly List<PaymentResult> _refunds = new List<PaymentResult>();
        private long _lastRrn;
        private readonly Dictionary<string, string> _slips = new Dictionary<string, string>();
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

        public Task<UcsResult<PaymentResult>> Payment(int amount, Func<string, Task<CheckPrintingResult>> printCheck)
            => Operate("PAYMENT", amount, printCheck, null, _payments);

        public Task<UcsResult<PaymentResult>> Refund(int amount, Func<string, Task<CheckPrintingResult>> printCheck, string rrn, int originalAmount)
        {
            if (originalAmount > 0 && amount > originalAmount)
                return Task.FromResult(new UcsResult<PaymentResult>(false, null, "The refund is larger than the payment"));
            return Operate("REFUND", amount, printCheck, rrn, _refunds);
        }

        public Task<UcsResult<string>> CloseDay()
        {
            lock (_lock)
            {
                var report = "UCS\nDAY CLOSED\n" + Totals();
                _payments.Clear();
                _refunds.Clear();
                return Task.FromResult(new UcsResult<string>(true, report));
            }
        }

        public Task<UcsResult<string>> ShortReport()
        {
            lock (_lock)
                return Task.FromResult(new UcsResult<string>(true, "UCS\nSHORT REPORT\n" + Totals()));
        }

        public Task<UcsResult<string>> FullReport()
        {
            lock (_lock)
            {
                var lines = _payments.Select(t => "Payment " + t.Rrn + " " + Format(t.Amount))
                    .Concat(_refunds.Select(t => "Refund " + t.Rrn + " " + Format(t.Amount)));
                return Task.FromResult(new UcsResult<string>(true, "UCS\nFULL REPORT\n" + string.Join("\n", lines) + "\n" + Totals()));
            }
        }

        public Task<UcsResult<string>> CheckCopy(string checkNumber)
        {
            lock (_lock)
                return Task.FromResult(checkNumber != null && _slips.TryGetValue(checkNumber, out var slip)
                    ? new UcsResult<string>(true, "COPY\n" + slip)
                    : new UcsResult<string>(false, null, "No slip with this number"));
        }

        private async Task<UcsResult<PaymentResult>> Operate(string title, int amount, Func<string, Task<CheckPrintingResult>> printCheck, string rrn, List<PaymentResult> journal)
        {
            if (amount <= 0)
                return new UcsResult<PaymentResult>(false, null, "The amount must be positive");

            PaymentResult result;
            lock (_lock)
            {
                if (_declineNext != null)
                {
                    var reason = _declineNext;
                    _declineNext = null;
                    return new UcsResult<PaymentResult>(false, null, reason);
                }

                _lastRrn++;
                result = new PaymentResult { Rrn = _lastRrn.ToString("D12"), Amount = amount };
                var checkNumber = (_lastRrn % 10000).ToString("D4");
                result.Slip = "UCS\n" + title + " No " + checkNumber + "\n" +
                              (string.IsNullOrEmpty(rrn) ? string.Empty : "Original RRN: " + rrn + "\n") +
                              "Amount: " + Format(amount) + "\nRRN: " + result.Rrn + "\nAPPROVED";
                journal.Add(result);
                _slips[checkNumber] = result.Slip;
            }

            result.PrintCheckResult = printCheck != null
                ? await printCheck(result.Slip).ConfigureAwait(false)
                : new CheckPrintingResult { CheckPrintingSuccess = true };
            return new UcsResult<PaymentResult>(true, result);
        }

        private string Totals()
            => $"Payments: {_payments.Count} = {Format(_payments.Sum(t => t.Amount))}\n" +
               $"Refunds: {_refunds.Count} = {Format(_refunds.Sum(t => t.Amount))}";

        private static string Format(int kopecks) => (kopecks / 100) + "." + (kopecks % 100).ToString("D2");
    }
}
