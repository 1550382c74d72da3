// Stand-in for the Fiscal library's Shtrih ProtocolType (exchange protocol with the register).
namespace Fiscal.Shtrih.Data
{
    public enum ProtocolType
    {
        Standard,
        Protocol2,
    }
}
