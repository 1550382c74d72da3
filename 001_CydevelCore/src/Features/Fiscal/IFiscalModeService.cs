using Fiscal;

namespace Cydevel.Core.Features.Fiscal
{
    /// <summary>
    /// Chooses the local fiscal driver for the register named in the fiscal settings.
    /// </summary>
    public interface IFiscalModeService
    {
        /// <summary>
        /// The driver for the register currently set in the fiscal settings.
        /// </summary>
        IFiscalService GetFiscalService();
    }
}
