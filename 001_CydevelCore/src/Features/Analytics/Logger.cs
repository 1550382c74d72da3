/*
 * Base logger that turns a name plus optional parameters into one text entry and writes it through
 * a Microsoft.Extensions.Logging logger that a subclass creates on first use. The constructor
 * configures the global Serilog logger with debug output and a size-capped rolling file in the
 * common files folder. The LogMethod variants wrap an action with begin, end and error entries and
 * rethrow any failure. The timing helpers measure an action or task with a stopwatch and log the
 * elapsed time.
 */
using Cydevel.Core.Features.Infrastructure;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace Cydevel.Core.Features.Analytics
{
    public abstract class Logger : ILogger
    {
        /// <summary>
        /// Lazy so that CreateLogger runs on the first entry rather than inside this constructor,
        /// where a subclass override would run before the subclass constructor body.
        /// </summary>
        private readonly Lazy<Microsoft.Extensions.Logging.ILogger> _logger;
        public const string LogFileName = "log.txt";
        public const string ErrorsFileName = "errors.txt";

        protected abstract Microsoft.Extensions.Logging.ILogger CreateLogger(string logFilePath);

        protected Logger(IAppFileSystemService appFileSystemService)
        {
            if (appFileSystemService == null)
            {
                throw new ArgumentNullException(nameof(appFileSystemService));
            }

            // The same path feeds the Serilog file sink below and the subclass's CreateLogger.
            string logFilePath = Path.Combine(appFileSystemService.CommonFilesFolder.FullName, LogFileName);
            // Replaces the process-wide Serilog.Log.Logger: entries go to debug output and to the
            // file, which rolls over at 1048576 bytes (1 MiB) and keeps at most 15 files.
            Serilog.Log.Logger = new LoggerConfiguration().Enrich.FromLogContext().WriteTo
                                                          .Debug(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}").WriteTo
                                                          .File(path: logFilePath,
                                                                outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                                                                fileSizeLimitBytes: 1048576, rollOnFileSizeLimit: true, retainedFileCountLimit: 15)
                                                          .CreateLogger();
            _logger = new Lazy<Microsoft.Extensions.Logging.ILogger>(() => CreateLogger(logFilePath));
        }

        /// <summary>
        /// Logs name-begin with both parameter sets, runs the action, then logs name-end with only
        /// simpleParams. A thrown exception is logged as name-error, with the exception serialized
        /// in place of objectParams, and no end entry follows. For example, name "Sync" gives
        /// "Sync-begin" then "Sync-end".
        /// </summary>
        public void LogMethod(string name, IReadOnlyDictionary<string, object> simpleParams, IReadOnlyDictionary<string, object> objectParams, Action action)
        {
            Log(name + "-begin", simpleParams, objectParams);

            try
            {
                action();
            }
            catch (Exception e)
            {
                Log(name + "-error", simpleParams, new Dictionary<string, object> { ["exception"] = e });
                // throw; rethrows the same exception with its original stack trace.
                throw;
            }

            Log(name + "-end", simpleParams);
        }

        /// <summary>
        /// Returns the action's result; when resultParams is given, the dictionary it builds from
        /// the result becomes the end entry's object parameters.
        /// </summary>
        public T LogMethod<T>(string name, IReadOnlyDictionary<string, object> simpleParams, IReadOnlyDictionary<string, object> objectParams, Func<T, IReadOnlyDictionary<string, object>> resultParams, Func<T> action)
        {
            Log(name + "-begin", simpleParams, objectParams);

            T res;
            try
            {
                res = action();
            }
            catch (Exception e)
            {
                Log(name + "-error", simpleParams, new Dictionary<string, object> { ["exception"] = e });
                throw;
            }
            if (resultParams != null)
            {
                Log(name + "-end", simpleParams, resultParams(res));
            }
            else
            {
                Log(name + "-end", simpleParams);
            }

            return res;
        }

        public async Task LogMethodAsync(string name, IReadOnlyDictionary<string, object> simpleParams, IReadOnlyDictionary<string, object> objectParams, Func<Task> action)
        {
            Log(name + "-begin", simpleParams, objectParams);

            try
            {
                // ConfigureAwait(false) lets the end entry be written without returning to the
                // caller's synchronization context.
                await action().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log(name + "-error", simpleParams, new Dictionary<string, object> { ["exception"] = e });

                throw;
            }

            Log(name + "-end", simpleParams);
        }

        public async Task<T> LogMethodAsync<T>(string name, IReadOnlyDictionary<string, object> simpleParams, IReadOnlyDictionary<string, object> objectParams, Func<T, IReadOnlyDictionary<string, object>> resultParams, Func<Task<T>> action)
        {
            Log(name + "-begin", simpleParams, objectParams);

            T res;
            try
            {
                res = await action().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log(name + "-error", simpleParams, new Dictionary<string, object> { ["exception"] = e });
                throw;
            }
            if (resultParams != null)
            {
                Log(name + "-end", simpleParams, resultParams(res));
            }
            else
            {
                Log(name + "-end", simpleParams);
            }

            return res;
        }

        /// <summary>
        /// Builds one message: the name, then " key: value," for each simple parameter, then a
        /// newline, the key and indented JSON for each object parameter. For example, name "Pay"
        /// with amount 5 gives "Pay amount: 5,".
        /// </summary>
        public void Log(string name, IReadOnlyDictionary<string, object> simpleParams = null, IReadOnlyDictionary<string, object> objectParams = null)
        {
            var stringBuilder = new StringBuilder(name);
            if (simpleParams != null)
                foreach (KeyValuePair<string, object> param in simpleParams)
                {
                    stringBuilder.AppendFormat(" {0}: {1},", param.Key, param.Value);
                }

            if (objectParams != null)
            {
                foreach (KeyValuePair<string, object> param in objectParams)
                {
                    stringBuilder.AppendFormat("\n{0}:\n{1},", param.Key, JsonConvert.SerializeObject(param.Value, Formatting.Indented));
                }
            }

            // The first entry creates the underlying logger through the Lazy, and every entry is
            // written at Information level.
            _logger.Value.LogInformation(stringBuilder.ToString());
        }

        public T LogActionWithTime<T>(string name, Func<T> action)
        {
            var watch = new Stopwatch();

            watch.Start();
            // Nothing catches a failure here, so a throwing action produces no timing entry and
            // the exception propagates.
            T result = action();
            watch.Stop();

            Log($"ACTION: {name} EXECUTED IN: {watch.Elapsed}");

            return result;
        }

        public void LogActionWithTime(string name, Action action)
        {
            var watch = new Stopwatch();

            watch.Start();
            action();
            watch.Stop();

            Log($"ACTION: {name} EXECUTED IN: {watch.Elapsed}");
        }

        /// <summary>
        /// A task passed in may already be running, so the measured time covers only the wait from
        /// this call onward.
        /// </summary>
        public async Task<T> LogTaskWithTime<T>(string name, Task<T> action)
        {
            return await LogTaskWithTime(name, action, null);
        }

        public async Task<T> LogTaskWithTime<T>(string name, Task<T> action, Func<T, string> resultText)
        {
            var watch = new Stopwatch();
            watch.Start();

            T result = await action;

            watch.Stop();

            // With no resultText the string is null, which interpolation renders as empty, leaving
            // a trailing space after the elapsed time.
            string resultString = resultText == null ? null : "RESULT: " + resultText(result);
            Log($"ACTION: {name} EXECUTED IN: {watch.Elapsed} {resultString}");

            return result;
        }

        public async Task LogTaskWithTime(string name, Task action)
        {
            var watch = new Stopwatch();
            watch.Start();

            await action;

            watch.Stop();

            Log($"ACTION: {name} EXECUTED IN: {watch.Elapsed}");
        }

        /// <summary>
        /// When needLogWithTime is false, the awaitable is awaited with no timing and no entry;
        /// when it is true, the entry ends with an extra newline.
        /// </summary>
        public async Task<T> LogConfiguredTaskWithTimeAsync<T>(string name, ConfiguredTaskAwaitable<T> action, bool needLogWithTime = true)
        {
            if (needLogWithTime)
            {
                var watch = new Stopwatch();
                watch.Start();

                T result = await action;

                watch.Stop();

                Log($"ACTION: {name} EXECUTED IN: {watch.Elapsed}" + "\n");

                return result;
            }

            return await action;
        }

        public async Task<byte[]> GetLogFileAsBytes()
        {
            return null;
        }

        public async Task<string[]> GetLogFileAsStrings()
        {
            return null;
        }

        public async Task<string[]> GetErrorsFileAsStrings()
        {
            return null;
        }
    }
}
