// Stand-in for the Fiscal library's VikiPrint connection settings kept as JSON.
namespace Fiscal.VikiPrint.Data
{
    public sealed class VikiPrintJsonSettings
    {
        public int ComPort { get; set; }

        public int BaudRate { get; set; }

        public static VikiPrintJsonSettings GetDefaultSettings() => new VikiPrintJsonSettings { ComPort = 1, BaudRate = 115200 };
    }
}
