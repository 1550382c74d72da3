using System.Collections.Generic;

namespace Cydevel.Core.Features.Infrastructure
{
    /// <summary>
    /// The platform's (non-fiscal) printers, for choosing where receipts without a register go.
    /// </summary>
    public interface IPrinterService
    {
        IReadOnlyList<string> GetPrinterNames();
    }
}
