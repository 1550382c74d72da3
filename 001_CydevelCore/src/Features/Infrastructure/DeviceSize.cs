/*
 * Screen size classes, ordered from phone up to big tablet.
 */
namespace Cydevel.Core.Features.Infrastructure
{
    public enum DeviceSize
    {
        Phone,
        PhoneSmallTablet,
        SmallTablet,
        BigTablet,
    }
}
