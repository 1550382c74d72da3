using System;
using System.Threading.Tasks;
using Nito.AsyncEx;

namespace Cydevel.Core.Helpers
{
    /// <summary>
    /// Runs work while holding the lock and releases it when the work ends, also when it throws.
    /// The forms taking asynchronous work hold the lock until that work completes.
    /// </summary>
    public static class AsyncLockExtensions
    {
        public static void Lock(this AsyncLock asyncLock, Action action)
        {
            using (asyncLock.Lock())
            {
                action();
            }
        }

        public static T Lock<T>(this AsyncLock asyncLock, Func<T> func)
        {
            using (asyncLock.Lock())
            {
                return func();
            }
        }

        public static Task Lock(this AsyncLock asyncLock, Func<Task> func)
        {
            return asyncLock.LockAsync(func);
        }

        public static async Task LockAsync(this AsyncLock asyncLock, Func<Task> func)
        {
            using (await asyncLock.LockAsync().ConfigureAwait(false))
            {
                await func().ConfigureAwait(false);
            }
        }

        public static async Task<T> LockAsync<T>(this AsyncLock asyncLock, Func<Task<T>> func)
        {
            using (await asyncLock.LockAsync().ConfigureAwait(false))
            {
                return await func().ConfigureAwait(false);
            }
        }
    }
}
