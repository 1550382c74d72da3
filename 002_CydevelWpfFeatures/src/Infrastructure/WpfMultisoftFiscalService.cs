/*
 * Gives the base NullFiscalService the Multisoft driver kind, which is all this class adds, so it
 * can be offered as IMultisoftFiscalService.
 */
using Cydevel.Core.Features.Fiscal;
using Fiscal;
using Fiscal.Multisoft;

namespace Cydevel.Wpf.Features.Infrastructure
{
    /// <summary>
    /// Реализация <see cref="IMultisoftFiscalService"/>.
    /// </summary>
    internal sealed class WpfMultisoftFiscalService : NullFiscalService, IMultisoftFiscalService
    {
        public WpfMultisoftFiscalService() : base(PrinterDriver.Multisoft)
        {
        }
    }
}
