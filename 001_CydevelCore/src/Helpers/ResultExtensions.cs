using System;
using System.Threading.Tasks;

namespace Cydevel.Core.Helpers
{
    public static class ResultExtensions
    {
        /// <summary>
        /// Runs func with the result once the task has finished, whether it succeeded or failed.
        /// </summary>
        public static async Task<T> OnBoth<T>(this Task<Result> resultTask, Func<Result, Task<T>> func)
        {
            var result = await resultTask.ConfigureAwait(false);
            return await func(result).ConfigureAwait(false);
        }
    }
}
