/*
 * Declares the calls analytics reporting relies on: exception logging, categorized events with an
 * optional dimension dictionary, and timings, with events and timings tagged by login.
 */
using System.Collections.Generic;

namespace Cydevel.Core.Features.Analytics
{
    public partial interface IGoogleAnalyticsImplService
    {
        void LogException(string description, bool fatal);

        void LogEvent(string categoryName, string eventName, string login,
                      IReadOnlyDictionary<GoogleAnalyticsDimension, string> parameters = null);

        void LogTiming(string categoryName, long intervalInMilliseconds, string login);
    }
}
