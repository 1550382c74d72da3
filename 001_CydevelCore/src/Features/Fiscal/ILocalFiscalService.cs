using Fiscal;

namespace Cydevel.Core.Features.Fiscal
{
    /// <summary>
    /// A fiscal register driver that runs on this device; <see cref="Driver"/> tells which
    /// register it talks to.
    /// </summary>
    public interface ILocalFiscalService : IFiscalService
    {
        PrinterDriver Driver { get; }
    }
}
