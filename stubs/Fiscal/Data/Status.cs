// Stand-in for the Fiscal library's Status (state of the register).
using System;

namespace Fiscal.Data
{
    public sealed class Status
    {
        public bool SessionOpened { get; set; }

        public DateTime? SessionOpenedAt { get; set; }

        public int ReceiptsInSession { get; set; }

        public int ReceiptNumber { get; set; }
    }
}
