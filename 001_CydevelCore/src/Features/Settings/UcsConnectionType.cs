/*
 * Lists three connection kinds for a UCS terminal: USB, COM and TCPIP.
 */
namespace Cydevel.Core.Features.Settings
{
    public enum UcsConnectionType
    {
        USB,
        COM,
        TCPIP,
    }
}
