/*
 * Logger that records nothing: each wrapper only runs or returns the given action or task, so code
 * written against ILogger behaves the same with logging switched off. It keeps no state, opens no
 * file and leaves the global Serilog logger alone.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Cydevel.Core.Features.Analytics
{
    /// <summary>
    /// Заглушка логгера. Для тестов и отключенного логирования
    /// </summary>
    public sealed class NullLogger : ILogger
    {
        /// <summary>
        /// Runs the action directly; exceptions propagate unchanged because there is no error entry
        /// to write.
        /// </summary>
        public void LogMethod(string name, IReadOnlyDictionary<string, object> simpleParams, IReadOnlyDictionary<string, object> objectParams, Action action)
        {
            action();
        }

        public T LogMethod<T>(string name, IReadOnlyDictionary<string, object> simpleParams, IReadOnlyDictionary<string, object> objectParams, Func<T, IReadOnlyDictionary<string, object>> resultParams, Func<T> action)
        {
            return action();
        }

        /// <summary>
        /// Returns the action's task without awaiting it, so the caller awaits exactly the task the
        /// action produced.
        /// </summary>
        public Task LogMethodAsync(string name, IReadOnlyDictionary<string, object> simpleParams, IReadOnlyDictionary<string, object> objectParams, Func<Task> action)
        {
            return action();
        }

        public Task<T> LogMethodAsync<T>(string name, IReadOnlyDictionary<string, object> simpleParams, IReadOnlyDictionary<string, object> objectParams, Func<T, IReadOnlyDictionary<string, object>> resultParams, Func<Task<T>> action)
        {
            return action();
        }

        /// <summary>
        /// Like LogMethodAsync, these return the action's task unchanged.
        /// </summary>
        public Task LogValueTaskMethodAsync(string name, IReadOnlyDictionary<string, object> simpleParams, IReadOnlyDictionary<string, object> objectParams, Func<Task> action)
        {
            return action();
        }

        public Task<T> LogValueTaskMethodAsync<T>(string name, IReadOnlyDictionary<string, object> simpleParams, IReadOnlyDictionary<string, object> objectParams, Func<T, IReadOnlyDictionary<string, object>> resultParams, Func<Task<T>> action)
        {
            return action();
        }

        /// <summary>
        /// Discards the name and parameters; nothing is formatted or serialized, so object
        /// parameters cost nothing here.
        /// </summary>
        public void Log(string name, IReadOnlyDictionary<string, object> simpleParams = null, IReadOnlyDictionary<string, object> objectParams = null)
        {
        }

        public T LogActionWithTime<T>(string name, Func<T> action)
        {
            return action.Invoke();
        }

        public void LogActionWithTime(string name, Action action)
        {
            action.Invoke();
        }

        public Task<T> LogTaskWithTime<T>(string name, Task<T> action)
        {
            return action;
        }

        /// <summary>
        /// Returns the same task instance with no timing, and resultText is never called.
        /// </summary>
        public Task<T> LogTaskWithTime<T>(string name, Task<T> action, Func<T, string> resultText)
        {
            return action;
        }

        public Task LogTaskWithTime(string name, Task action)
        {
            return action;
        }

        /// <summary>
        /// Awaits the awaitable whatever needLog is, so its ConfigureAwait setting still governs
        /// the continuation.
        /// </summary>
        public async Task<T> LogConfiguredTaskWithTimeAsync<T>(string name, ConfiguredTaskAwaitable<T> action, bool needLog)
        {
            return await action;
        }

        public Task<byte[]> GetLogFileAsBytes()
        {
            return null;
        }

        public Task<string[]> GetLogFileAsStrings()
        {
            return null;
        }

        /// <summary>
        /// Get-only with no initializer or assignment, so both always read null.
        /// </summary>
        public Guid? LastLoggedSaleBeforeSending { get; }
        public Guid? LastLoggedSaleAfterSending { get; }

        public Task<string[]> GetErrorsFileAsStrings()
        {
            return null;
        }
    }
}
