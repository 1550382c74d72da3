/*
 * Implements ten platform interfaces in one object, so the container can hand out the same
 * instance for each. Beeps and logging do nothing, and device and port queries return empty
 * results. Opening a file, loading an image, showing the keyboard and setting the image session
 * header are recorded in properties a test can read. Themes hold two fixed entries, and
 * SelectedTheme stays null until something sets it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Keyboard;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Fiscal.Atol10;

namespace Cydevel.Core.Tests.Roots
{
    /// <summary>
    /// The remaining platform services of the WPF part, in their plainest form: a desktop with no
    /// ports, printers, keyboard or analytics.
    /// </summary>
    public sealed class TestPlatformServices : IBeepService, IAppThemeService, IFileService, IWifiService, IPrinterService,
        IBluetoothPortService, ISerialPortService, IKeyboardManager, IAnalyticsManager, IImageService
    {
        public List<string> OpenedFiles { get; } = new List<string>();

        public void ScannerBeep(bool vibrate)
        {
        }

        public void ItemAddedBeep(bool vibrate)
        {
        }

        public List<AppTheme> Themes { get; } = new List<AppTheme>
        {
            new AppTheme("Red", AppThemeEnum.Red, 0, "#F44336", "#D32F2F"),
            new AppTheme("Blue", AppThemeEnum.Blue, 1, "#2196F3", "#1976D2")
        };

        public AppTheme SelectedTheme { get; set; }

        public void OpenFile(string path) => OpenedFiles.Add(path);

        /// <summary>
        /// Reports only the loopback address.
        /// </summary>
        public List<string> GetAllIpAddresses() => new List<string> { "127.0.0.1" };

        public IReadOnlyList<string> GetPrinterNames() => new List<string>();

        /// <summary>
        /// An empty array of device rows, so device pickers list nothing.
        /// </summary>
        public Task<string[][]> GetAvailableDevices() => Task.FromResult(new string[0][]);

        public Dictionary<int, string> GetAvailablePortsWpf() => new Dictionary<int, string>();

        public int[][] GetAvailablePortsDroid() => new int[0][];

        /// <summary>
        /// Completes with null instead of a port description.
        /// </summary>
        public Task<AtolComPort> GetAtolComPortsWpf() => Task.FromResult<AtolComPort>(null);

        public bool IsKeyboardShown { get; private set; }

        /// <summary>
        /// Only the flag changes; nothing is shown.
        /// </summary>
        public void ShowKeyboard() => IsKeyboardShown = true;

        public void HideKeyboard() => IsKeyboardShown = false;

        /// <summary>
        /// All analytics overloads discard their input.
        /// </summary>
        public void LogException(string description, bool fatal)
        {
        }

        public void LogEvent(string categoryName, string eventName, string login, IReadOnlyDictionary<GoogleAnalyticsDimension, string> parameters = null)
        {
        }

        public void LogTiming(string categoryName, long intervalInMilliseconds, string login)
        {
        }

        public void LogEvent(string category, string action, string label, long value)
        {
        }

        public void LogTiming(string category, long intervalMillis, string variable, string label)
        {
        }

        public List<string> LoadedImages { get; } = new List<string>();

        public string ImageAuthorizationHeader { get; private set; }

        /// <summary>
        /// The view object is ignored; only the url is recorded. Avatar loads go into the same
        /// list.
        /// </summary>
        public void LoadImage(string url, object imageView) => LoadedImages.Add(url);

        public void LoadAvatarImage(string url, object imageView) => LoadedImages.Add(url);

        /// <summary>
        /// Keeps the last session id given, unchanged.
        /// </summary>
        public void SetAuthorizationHeader(string sessionId) => ImageAuthorizationHeader = sessionId;

    }
}
