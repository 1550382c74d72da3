/*
 * Reports fixed device traits: a landscape, split-screen, big-tablet-sized Windows device of the
 * regular type with no camera. Code that branches on device shape always takes these paths.
 */
using Cydevel.Core.Features.Infrastructure;

namespace Cydevel.Core.Tests.Roots
{
    /// <summary>A desktop device, as the Windows program reports itself.</summary>
    public sealed class TestAppDeviceService : IAppDeviceService
    {
        public bool IsTablet => true;

        public DeviceSize DeviceSize => DeviceSize.BigTablet;

        public bool IsSplitScreenMode => true;

        public bool HasCamera => false;

        public Platform Platform => Platform.Windows;

        public DeviceType DeviceType => DeviceType.Regular;

        public bool IsLandscapeOrientation => true;
    }
}
