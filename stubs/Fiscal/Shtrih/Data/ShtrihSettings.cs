// Stand-in for the Fiscal library's ShtrihSettings (Shtrih connection settings kept as JSON).
namespace Fiscal.Shtrih.Data
{
    public sealed class ShtrihSettings
    {
        public PortType PortType { get; set; }
        public string PortName { get; set; }
        public ProtocolType ProtocolType { get; set; }
        public BaudRate BaudRate { get; set; } = BaudRate.B115200;
        public bool SearchByPortEnabled { get; set; }
        public bool SearchByBaudRateEnabled { get; set; }

        public static ShtrihSettings GetDefaultSettings() => new ShtrihSettings
        {
            PortType = PortType.Serial,
            PortName = "COM1",
            ProtocolType = ProtocolType.Standard,
            BaudRate = BaudRate.B115200,
            SearchByPortEnabled = true,
            SearchByBaudRateEnabled = true,
        };
    }
}
