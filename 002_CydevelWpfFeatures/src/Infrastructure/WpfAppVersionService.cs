/*
 * Reports the executing assembly's version as major.minor.build, a "windows_"-prefixed form of it
 * for the API key, a fixed client secret and an empty version code.
 */
using System;
using System.Reflection;
using Cydevel.Core.Features.Infrastructure;

namespace Cydevel.Wpf.Features.Infrastructure
{
    internal sealed class WpfAppVersionService : IAppVersionService
    {
        public string Version
        {
            get
            {
                var version = Assembly.GetExecutingAssembly().GetName().Version;
                return $"{version.Major}.{version.Minor}.{version.Build}";
            }
        }

        /// <summary>
        /// This always returns null, so VersionForApiKey always takes the branch that parses
        /// Version.
        /// </summary>
        private static string WpfVersionForApiKey => null;

        public string VersionForApiKey
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(WpfVersionForApiKey))
                {
                    return "windows_" + WpfVersionForApiKey;
                }

                var version = System.Version.TryParse(Version, out var parsedVersion)
                    ? $"{parsedVersion.Major}.{parsedVersion.Minor}.{parsedVersion.Build}"
                    : Version;
                return "windows_" + version;
            }
        }

        public string ClientSecret => "YOUR_CLIENT_SECRET";

        public string VersionCode => string.Empty;
    }
}
