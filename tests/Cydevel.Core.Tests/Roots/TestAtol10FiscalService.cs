using Cydevel.Core.Features.Fiscal;
using Fiscal;

namespace Cydevel.Core.Tests.Roots
{
    /// <summary>The Atol 10 register over the printer stand-in, as the WPF part joins it.</summary>
    public sealed class TestAtol10FiscalService : FiscalService, ILocalFiscalService
    {
        public PrinterDriver Driver => PrinterDriver.Atol10;
    }
}
