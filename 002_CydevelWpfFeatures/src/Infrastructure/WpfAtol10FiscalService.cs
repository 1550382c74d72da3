using Cydevel.Core.Features.Fiscal;
using Fiscal;

namespace Cydevel.Wpf.Features.Infrastructure
{
    /// <summary>
    /// The driver of an Atol register (driver version 10) connected to this computer.
    /// </summary>
    internal sealed class WpfAtol10FiscalService : FiscalService, ILocalFiscalService
    {
        public PrinterDriver Driver => PrinterDriver.Atol10;
    }
}
