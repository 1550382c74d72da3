// Stand-in for SQLite.Net-PCL's SQLite.Net.SQLiteConnectionWithLock.
using System;
using System.Threading;
using System.Threading.Tasks;
using SQLite.Net.Interop;

namespace SQLite.Net
{
    /// <summary>
    /// A connection whose lock callers can hold across several calls. The lock is the one every
    /// call takes, and the thread that holds it may take it again.
    /// </summary>
    public class SQLiteConnectionWithLock : SQLiteConnection
    {
        public SQLiteConnectionWithLock(ISQLitePlatform sqlitePlatform, string databasePath)
            : base(sqlitePlatform, databasePath)
        {
        }

        /// <summary>
        /// Takes the lock until the returned object is disposed, which must happen on the same
        /// thread.
        /// </summary>
        public IDisposable Lock()
        {
            return new LockWrapper(SyncRoot);
        }

        private readonly object _queueGate = new object();
        private Task _queueTail = Task.CompletedTask;

        /// <summary>
        /// Runs the work on a pool thread under the lock, after every work queued on this
        /// connection before it, so asynchronous writes land in the order they were asked for.
        /// </summary>
        internal Task<TResult> Enqueue<TResult>(Func<SQLiteConnectionWithLock, TResult> work)
        {
            lock (_queueGate)
            {
                var task = _queueTail.ContinueWith(_ =>
                {
                    using (Lock())
                        return work(this);
                }, CancellationToken.None, TaskContinuationOptions.DenyChildAttach, TaskScheduler.Default);
                _queueTail = task;
                return task;
            }
        }

        private sealed class LockWrapper : IDisposable
        {
            private readonly object _lockPoint;
            private bool _disposed;

            public LockWrapper(object lockPoint)
            {
                _lockPoint = lockPoint ?? throw new ArgumentNullException(nameof(lockPoint));
                Monitor.Enter(_lockPoint);
            }

            public void Dispose()
            {
                if (_disposed)
                    return;
                _disposed = true;
                Monitor.Exit(_lockPoint);
            }
        }
    }
}
