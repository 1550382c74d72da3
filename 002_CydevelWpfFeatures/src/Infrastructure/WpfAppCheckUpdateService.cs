/*
 * Turns the Windows version record fetched through the network manager into a CurrentVersionInfo
 * status. A failed request gives None, and an expiry date on the current entry gives Expires with
 * the days left, ahead of any update check. Otherwise UpdateNeeded is returned only when the
 * installed version from the app version service compares lower than the latest one, and None in
 * every other case. CompareVersions normalises both version strings before System.Version compares
 * them.
 */
using System;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Cydevel.Core.Api;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Helpers;

namespace Cydevel.Wpf.Features.Infrastructure
{
    internal sealed class WpfAppCheckUpdateService : IAppCheckUpdateService
    {
        public WpfAppCheckUpdateService(
            IAppVersionService appVersionService,
            INetworkManager networkManager)
        {
            _appVersionService = appVersionService ?? throw new ArgumentNullException(nameof(appVersionService));
            _networkManager = networkManager ?? throw new ArgumentNullException(nameof(networkManager));
        }

        public async Task<CurrentVersionInfo> GetVersionInfo()
        {
            var response = await _networkManager.GetWindowsVersionInfo();

            if (response.Failure)
            {
                return new CurrentVersionInfo { Status = CurrentVersionInfo.VersionStatus.None };
            }

            if (response.Value.Current.Expires.HasValue)
            {
                // TimeSpan.Days keeps whole days, truncated: an expiry 2 days 20 hours away gives
                // 2, and a date already passed gives zero or less.
                return new CurrentVersionInfo
                {
                    Status = CurrentVersionInfo.VersionStatus.Expires,
                    Expires = response.Value.Current.Expires.Value,
                    DaysToExpires = (response.Value.Current.Expires.Value - DateTime.Now).Days
                };
            }

            if (!string.IsNullOrWhiteSpace(_appVersionService.Version)
                && response.Value.Latest != null
                && !string.IsNullOrWhiteSpace(response.Value.Latest.Version)
                && CompareVersions(_appVersionService.Version, response.Value.Latest.Version) == -1)
            {
                return new CurrentVersionInfo { Status = CurrentVersionInfo.VersionStatus.UpdateNeeded };
            }

            return new CurrentVersionInfo { Status = CurrentVersionInfo.VersionStatus.None };
        }

        private int CompareVersions(string a, string b)
        {
            if (string.IsNullOrWhiteSpace(a))
            {
                throw new ArgumentException(nameof(a));
            }

            if (string.IsNullOrWhiteSpace(b))
            {
                throw new ArgumentException(nameof(b));
            }

            // Strips the prefix and keeps the first run of up to four dotted numbers, so
            // "windows_1.4.2 beta" becomes "1.4.2". Text with no digit leaves an empty string,
            // which Version.Parse rejects with an exception.
            a = a.Replace("windows_", "");
            b = b.Replace("windows_", "");

            a = _versionRegex.Match(a).Value;
            b = _versionRegex.Match(b).Value;

            var aVersion = Version.Parse(a);
            var bVersion = Version.Parse(b);

            return aVersion.CompareTo(bVersion);
        }

        private readonly IAppVersionService _appVersionService;
        private readonly INetworkManager _networkManager;

        private readonly Regex _versionRegex = new Regex(@"(\d+\.){0,3}\d+");
    }
}
