// Stand-in for the Fiscal library's ReceiptCorrectionData (what a correction receipt carries).
using System;

namespace Fiscal.Data
{
    public sealed class ReceiptCorrectionData
    {
        /// <summary>
        /// The correction as the Atol driver takes it.
        /// </summary>
        public AtolData Atol { get; set; }

        public sealed class AtolData
        {
            public CorrectionType CorrectionType { get; set; }
            public Payment Payment { get; set; }
            public CorrectionReasonType CorrectionReasonType { get; set; }
            public string Name { get; set; }
            public string CorrectionReason { get; set; }
            public DateTime CorrectionReasonDocumentDate { get; set; }
            public string CorrectionReasonDocumentNumber { get; set; }
            public TaxNumber TaxNumber { get; set; }
            public string CashierName { get; set; }
            public string CashierInn { get; set; }
            public string TradePoint { get; set; }
        }
    }
}
