namespace Cydevel.Core.Features.Analytics
{
    /// <summary>
    /// The platform's analytics backend: it sends what <see cref="GoogleAnalyticsService"/> logs.
    /// </summary>
    public interface IAnalyticsManager : IGoogleAnalyticsImplService
    {
    }
}
