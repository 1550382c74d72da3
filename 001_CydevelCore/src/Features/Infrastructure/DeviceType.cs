/*
 * Hardware the app runs on: a regular device or one of four named terminals.
 */
namespace Cydevel.Core.Features.Infrastructure
{
    public enum DeviceType
    {
        Regular,
        Evotor,
        Multipos,
        Sigma,
        Modulkassa,
    }
}
