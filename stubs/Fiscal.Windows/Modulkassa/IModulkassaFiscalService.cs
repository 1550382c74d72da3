// Stand-in for Fiscal.Modulkassa.IModulkassaFiscalService: the fiscal service of a Modulkassa register.
namespace Fiscal.Modulkassa
{
    public interface IModulkassaFiscalService : IFiscalService
    {
    }
}
