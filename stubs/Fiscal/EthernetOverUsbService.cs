// Stand-in for the Fiscal library's EthernetOverUsbService: keeps the COM port it is given.
namespace Fiscal
{
    public sealed class EthernetOverUsbService : IEthernetOverUsbService
    {
        public int WindowsAtolEouServiceComPort { get; set; } = -1;
    }
}
