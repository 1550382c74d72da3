/*
 * Writes every analytics call to the injected logger as a named entry instead of sending it
 * anywhere. Each method builds a dictionary keyed by its own parameter names through nameof, so
 * renaming a parameter renames the logged key. Both LogEvent overloads log under "Analytics.Event"
 * and both LogTiming overloads under "Analytics.Timing", so the two shapes of each can be told
 * apart only by their keys.
 */
using System;
using System.Collections.Generic;
using Cydevel.Core.Features.Analytics;

namespace Cydevel.Wpf.Features.Analytics
{
    /// <summary>
    /// The desktop has no analytics backend: events, exceptions and timings go to the log.
    /// </summary>
    internal sealed class WpfAnalyticsManager : IAnalyticsManager
    {
        private readonly ILogger _logger;

        public WpfAnalyticsManager(ILogger logger)
        {
            // A null logger fails here, at construction, rather than on the first logged call.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void LogException(string description, bool fatal)
        {
            _logger.Log("Analytics.Exception", new Dictionary<string, object>
            {
                [nameof(description)] = description,
                [nameof(fatal)] = fatal
            });
        }

        public void LogEvent(string categoryName, string eventName, string login,
                             IReadOnlyDictionary<GoogleAnalyticsDimension, string> parameters = null)
        {
            var simpleParams = new Dictionary<string, object>
            {
                [nameof(categoryName)] = categoryName,
                [nameof(eventName)] = eventName,
                [nameof(login)] = login
            };
            // With no dimensions, only the three fixed keys are logged.
            if (parameters != null)
            {
                foreach (var parameter in parameters)
                {
                    // Each dimension's key is its enum name from ToString. The indexer is used
                    // rather than Add, so a dimension whose name matched one of the fixed keys
                    // would replace that value instead of throwing.
                    simpleParams[parameter.Key.ToString()] = parameter.Value;
                }
            }

            _logger.Log("Analytics.Event", simpleParams);
        }

        public void LogTiming(string categoryName, long intervalInMilliseconds, string login)
        {
            _logger.Log("Analytics.Timing", new Dictionary<string, object>
            {
                [nameof(categoryName)] = categoryName,
                [nameof(intervalInMilliseconds)] = intervalInMilliseconds,
                [nameof(login)] = login
            });
        }

        public void LogEvent(string category, string action, string label, long value)
        {
            _logger.Log("Analytics.Event", new Dictionary<string, object>
            {
                [nameof(category)] = category,
                [nameof(action)] = action,
                [nameof(label)] = label,
                [nameof(value)] = value
            });
        }

        public void LogTiming(string category, long intervalMillis, string variable, string label)
        {
            _logger.Log("Analytics.Timing", new Dictionary<string, object>
            {
                [nameof(category)] = category,
                [nameof(intervalMillis)] = intervalMillis,
                [nameof(variable)] = variable,
                [nameof(label)] = label
            });
        }
    }
}
