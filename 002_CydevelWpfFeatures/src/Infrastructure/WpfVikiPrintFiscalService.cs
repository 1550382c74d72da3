using Cydevel.Core.Features.Fiscal;
using Fiscal;

namespace Cydevel.Wpf.Features.Infrastructure
{
    /// <summary>
    /// The driver of a VikiPrint register connected to this computer.
    /// </summary>
    internal sealed class WpfVikiPrintFiscalService : FiscalService, ILocalFiscalService
    {
        public PrinterDriver Driver => PrinterDriver.VikiPrint;
    }
}
