/*
 * Exposes read-only facts about the running device: size class, split-screen and orientation
 * state, camera presence, platform and hardware type.
 */
namespace Cydevel.Core.Features.Infrastructure
{
    public interface IAppDeviceService
    {
        bool IsTablet { get; }

        DeviceSize DeviceSize { get; }

        bool IsSplitScreenMode { get; }

        bool HasCamera { get; }

        Platform Platform { get; }

        DeviceType DeviceType { get; }

        bool IsLandscapeOrientation { get; }
    }
}
