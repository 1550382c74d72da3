/*
 * Exposes the app's version strings, a version code and a client secret string.
 */
namespace Cydevel.Core.Features.Infrastructure
{
    public interface IAppVersionService
    {
        string Version { get; }

        string VersionForApiKey { get; }

        string ClientSecret { get; }

        string VersionCode { get; }
    }
}
