// Stand-in for Fiscal.Atol10.Windows.WindowsAtolConfigurator: the Windows helpers that find USB fiscal devices and install their drivers.
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Fiscal.Atol10.Windows
{
    /// <summary>
    /// Finds fiscal devices among the USB devices Windows knows (by hardware id, as devcon does),
    /// gives their COM ports and installs their USB drivers. In this stand-in no USB fiscal device
    /// is attached (the Fiscal stand-in's register lives in memory and needs no port or driver), so
    /// searches find nothing, ports are negative and every driver counts as installed.
    /// </summary>
    public static class WindowsAtolConfigurator
    {
        private const int _noPort = -1;

        /// <summary>
        /// Starts the Windows on-screen keyboard.
        /// </summary>
        public static void StartKeyboard()
        {
            Process.Start(new ProcessStartInfo("osk.exe") { UseShellExecute = true });
        }

        /// <summary>
        /// The instance ids of the attached devices whose hardware id matches the devcon pattern.
        /// </summary>
        public static Task<List<string>> DevconFind(string hardwareIdPattern)
        {
            return Task.FromResult(new List<string>());
        }

        /// <summary>
        /// The COM port of the first attached device matching the devcon pattern; -1 if none.
        /// </summary>
        public static Task<int> DevconGetComPort(string hardwareIdPattern)
        {
            return Task.FromResult(_noPort);
        }

        public static Task<bool> IsAtolPrinterConnected()
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Reinstalls the drivers of attached Atol devices that Windows shows with a fault; none here.
        /// </summary>
        public static Task FixAtolDrivers()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The COM ports of the attached Atol register and of its OFD channel; negative when absent.
        /// </summary>
        public static Task<AtolComPort> GetAtolComPorts()
        {
            return Task.FromResult(new AtolComPort { AtolPort = _noPort, AtolOfdPort = _noPort });
        }

        public static Task<DriverInstallResult> InstalUsbDrivers()
        {
            return Task.FromResult(new DriverInstallResult(true, null));
        }

        public static Task<DriverInstallResult> InstalVikiUsbDrivers()
        {
            return Task.FromResult(new DriverInstallResult(true, null));
        }

        public static Task<DriverInstallResult> InstalVikiUsbDriversWin7()
        {
            return Task.FromResult(new DriverInstallResult(true, null));
        }
    }
}
