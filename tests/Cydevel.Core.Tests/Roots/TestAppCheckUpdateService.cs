/*
 * Turns the server's Windows version info into an update status. A failed request yields None. An
 * expiry date on the running version yields Expires, even when a newer release exists. Otherwise
 * the status is UpdateNeeded only when the latest release parses as a higher Version than the
 * running one.
 */
using System;
using System.Threading.Tasks;
using Cydevel.Core.Api;
using Cydevel.Core.Features.Infrastructure;

namespace Cydevel.Core.Tests.Roots
{
    /// <summary>
    /// The update check as the Windows program makes it: the server's version info for Windows,
    /// an expiry of the running version first, then a newer release.
    /// </summary>
    public sealed class TestAppCheckUpdateService : IAppCheckUpdateService
    {
        private readonly IAppVersionService _appVersionService;
        private readonly INetworkManager _networkManager;

        public TestAppCheckUpdateService(IAppVersionService appVersionService, INetworkManager networkManager)
        {
            _appVersionService = appVersionService ?? throw new ArgumentNullException(nameof(appVersionService));
            _networkManager = networkManager ?? throw new ArgumentNullException(nameof(networkManager));
        }

        public async Task<CurrentVersionInfo> GetVersionInfo()
        {
            var response = await _networkManager.GetWindowsVersionInfo();
            if (response.Failure)
                return new CurrentVersionInfo { Status = CurrentVersionInfo.VersionStatus.None };

            if (response.Value.Current.Expires.HasValue)
                return new CurrentVersionInfo
                {
                    Status = CurrentVersionInfo.VersionStatus.Expires,
                    Expires = response.Value.Current.Expires.Value,
                    DaysToExpires = (response.Value.Current.Expires.Value - DateTime.Now).Days
                };

            // Version compares numerically, so 1.0.10 counts as newer than 1.0.9. A null Latest
            // falls through to None.
            return response.Value.Latest != null && Version.Parse(response.Value.Latest.Version) > Version.Parse(_appVersionService.Version)
                ? new CurrentVersionInfo { Status = CurrentVersionInfo.VersionStatus.UpdateNeeded }
                : new CurrentVersionInfo { Status = CurrentVersionInfo.VersionStatus.None };
        }
    }
}
