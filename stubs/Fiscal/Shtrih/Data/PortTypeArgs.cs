// Stand-in for the Fiscal library's PortTypeArgs (a Shtrih port type with its display name).
namespace Fiscal.Shtrih.Data
{
    public sealed class PortTypeArgs
    {
        public PortTypeArgs(PortType portType, string portTypeName)
        {
            PortType = portType;
            PortTypeName = portTypeName;
        }

        public PortType PortType { get; }

        public string PortTypeName { get; }
    }
}
