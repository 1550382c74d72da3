/*
 * Supplies fixed version data: version 1.0.0, its API-key form, a client secret and an empty
 * version code.
 */
using Cydevel.Core.Features.Infrastructure;

namespace Cydevel.Core.Tests.Roots
{
    public sealed class TestAppVersionService : IAppVersionService
    {
        public string Version => "1.0.0";

        public string VersionForApiKey => "windows_1.0.0";

        public string ClientSecret => "test-secret";

        public string VersionCode => string.Empty;
    }
}
