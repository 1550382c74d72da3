// Stand-in for the Fiscal library's AtolJsonSettings (Atol 10 connection settings kept as JSON).
namespace Fiscal.Atol10.Data
{
    public sealed class AtolJsonSettings
    {
        public string AccessPassword { get; set; }
        public bool AutoDisableBluetooth { get; set; }
        public bool AutoEnableBluetooth { get; set; }
        public string BaudRate { get; set; }
        public int Bits { get; set; }
        public string ComFile { get; set; }
        public string IPAddress { get; set; }
        public string IPPort { get; set; }
        public string LibraryPath { get; set; }
        public string MACAddress { get; set; }
        public string Model { get; set; }
        public int OfdChannel { get; set; }
        public int Parity { get; set; }
        public int Port { get; set; }
        public int StopBits { get; set; }
        public string UsbDevicePath { get; set; }
        public string UserPassword { get; set; }

        /// <summary>
        /// Automatic model over USB at 115200 baud, 8 data bits, no parity, one stop bit.
        /// </summary>
        public static AtolJsonSettings GetDefaultSettings() => new AtolJsonSettings
        {
            AccessPassword = string.Empty,
            BaudRate = "115200",
            Bits = 8,
            ComFile = "1",
            IPAddress = "192.168.1.10",
            IPPort = "5555",
            MACAddress = string.Empty,
            Model = "500",
            OfdChannel = 0,
            Parity = 0,
            Port = 1,
            StopBits = 0,
            UserPassword = string.Empty,
        };
    }
}
