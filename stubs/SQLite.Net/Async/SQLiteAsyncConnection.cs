// Stand-in for SQLite.Net-PCL's SQLite.Net.Async.SQLiteAsyncConnection.
using System;
using System.Collections;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace SQLite.Net.Async
{
    /// <summary>
    /// Runs each call on a pool thread, holding the lock of the connection the factory gives, in the
    /// order the calls were made on that connection.
    /// </summary>
    public class SQLiteAsyncConnection
    {
        private readonly Func<SQLiteConnectionWithLock> _sqliteConnectionFunc;

        public SQLiteAsyncConnection(Func<SQLiteConnectionWithLock> sqliteConnectionFunc)
        {
            _sqliteConnectionFunc = sqliteConnectionFunc ?? throw new ArgumentNullException(nameof(sqliteConnectionFunc));
        }

        public AsyncTableQuery<T> Table<T>() where T : class
        {
            return new AsyncTableQuery<T>(_sqliteConnectionFunc, connection => connection.Table<T>());
        }

        public Task<int> InsertAllAsync(IEnumerable items)
        {
            return Run(connection => connection.InsertAll(items));
        }

        public Task<int> InsertOrReplaceAsync(object item)
        {
            return Run(connection => connection.InsertOrReplace(item));
        }

        public Task<int> UpdateAsync(object item)
        {
            return Run(connection => connection.Update(item));
        }

        public Task<int> DeleteAsync(object item)
        {
            return Run(connection => connection.Delete(item));
        }

        public Task<int> DeleteAllAsync<T>()
        {
            return Run(connection => connection.DeleteAll<T>());
        }

        /// <summary>
        /// The first row that matches; the task fails when there is none.
        /// </summary>
        public Task<T> GetAsync<T>(Expression<Func<T, bool>> predicate) where T : class
        {
            return Run(connection => connection.Get(predicate));
        }

        /// <summary>
        /// Runs the action in one transaction on the connection: it is committed if the action
        /// returns and rolled back if it throws, and the task then fails with the exception.
        /// </summary>
        public Task RunInTransactionAsync(Action<SQLiteConnection> action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            return Run(connection =>
            {
                connection.RunInTransaction(() => action(connection));
                return 0;
            });
        }

        private Task<TResult> Run<TResult>(Func<SQLiteConnectionWithLock, TResult> work)
        {
            return _sqliteConnectionFunc().Enqueue(work);
        }
    }
}
