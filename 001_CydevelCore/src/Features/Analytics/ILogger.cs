/*
 * Declares logging around a unit of work: each LogMethod variant takes a name, two parameter
 * dictionaries and the action to run, and the generic forms also take a function that turns the
 * result into further parameters. The WithTime variants take a name and an action or task and
 * return a value of its result type, one with a formatter of the result to text. Log records a
 * single named entry whose dictionaries default to null. The log and error files can be read back
 * as bytes or lines.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cydevel.Core.Features.Analytics
{
    public interface ILogger
    {
        void LogMethod(
            string name,
            IReadOnlyDictionary<string, object> simpleParams,
            IReadOnlyDictionary<string, object> objectParams,
            Action action);

        T LogMethod<T>(
            string name,
            IReadOnlyDictionary<string, object> simpleParams,
            IReadOnlyDictionary<string, object> objectParams,
            Func<T, IReadOnlyDictionary<string, object>> resultParams,
            Func<T> action);

        Task LogMethodAsync(
            string name,
            IReadOnlyDictionary<string, object> simpleParams,
            IReadOnlyDictionary<string, object> objectParams,
            Func<Task> action);

        Task<T> LogMethodAsync<T>(
            string name,
            IReadOnlyDictionary<string, object> simpleParams,
            IReadOnlyDictionary<string, object> objectParams,
            Func<T, IReadOnlyDictionary<string, object>> resultParams,
            Func<Task<T>> action);

        void Log(
            string name,
            IReadOnlyDictionary<string, object> simpleParams = null,
            IReadOnlyDictionary<string, object> objectParams = null);

        T LogActionWithTime<T>(string name, Func<T> action);
        void LogActionWithTime(string name, Action action);
        Task<T> LogTaskWithTime<T>(string name, Task<T> action);
        Task<T> LogTaskWithTime<T>(string name, Task<T> action, Func<T, string> resultText);
        Task LogTaskWithTime(string name, Task action);

        /// <summary>
        /// Accepts a ConfiguredTaskAwaitable rather than a Task, and needLogWithTime defaults to
        /// true.
        /// </summary>
        Task<T> LogConfiguredTaskWithTimeAsync<T>(string name, System.Runtime.CompilerServices.ConfiguredTaskAwaitable<T> action, bool needLogWithTime = true);

        Task<byte[]> GetLogFileAsBytes();
        Task<string[]> GetLogFileAsStrings();
        Task<string[]> GetErrorsFileAsStrings();
    }
}
