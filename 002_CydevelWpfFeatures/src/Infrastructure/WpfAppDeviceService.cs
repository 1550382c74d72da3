/*
 * Reports fixed device traits for the desktop: a big landscape tablet in split-screen mode, of
 * regular device type, with no camera.
 */
using Cydevel.Core.Features.Infrastructure;

namespace Cydevel.Wpf.Features.Infrastructure
{
    internal sealed class WpfAppDeviceService : IAppDeviceService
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
