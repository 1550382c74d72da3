/*
 * Gives the base NullFiscalService the Modulkassa driver kind, which is all this class adds, so it
 * can be offered as IModulkassaFiscalService.
 */
using Cydevel.Core.Features.Fiscal;
using Fiscal;
using Fiscal.Modulkassa;

namespace Cydevel.Wpf.Features.Infrastructure
{
    /// <summary>
    /// Реализация <see cref="IModulkassaFiscalService"/>.
    /// </summary>
    internal sealed class WpfModulkassaFiscalService : NullFiscalService, IModulkassaFiscalService
    {
        public WpfModulkassaFiscalService() : base(PrinterDriver.Modulkassa)
        {
        }
    }
}
