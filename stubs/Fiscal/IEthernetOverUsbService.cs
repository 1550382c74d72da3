// Stand-in for the Fiscal library's IEthernetOverUsbService (Atol's Ethernet-over-USB link to the OFD).
namespace Fiscal
{
    public interface IEthernetOverUsbService
    {
        /// <summary>
        /// COM port the Ethernet-over-USB service uses; negative when none is known.
        /// </summary>
        int WindowsAtolEouServiceComPort { get; set; }
    }
}
