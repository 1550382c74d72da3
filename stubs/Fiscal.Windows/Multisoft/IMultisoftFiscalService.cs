// Stand-in for Fiscal.Multisoft.IMultisoftFiscalService: the fiscal service of a Multisoft register.
namespace Fiscal.Multisoft
{
    public interface IMultisoftFiscalService : IFiscalService
    {
    }
}
