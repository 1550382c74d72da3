/*
 * Network connection state: none, mobile data or Wi-Fi.
 */
namespace Cydevel.Core.Features.Infrastructure
{
    public enum ConnectivityStatus
    {
        Disconnected,
        Mobile,
        Wifi,
    }
}
