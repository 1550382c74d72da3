// Stand-in for SQLite.Net-PCL's SQLite.Net.Async.AsyncTableQuery<T>.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace SQLite.Net.Async
{
    /// <summary>
    /// A table query whose results are read on a pool thread under the connection's lock.
    /// </summary>
    public sealed class AsyncTableQuery<T> where T : class
    {
        private readonly Func<SQLiteConnectionWithLock> _connectionFunc;
        private readonly Func<SQLiteConnection, TableQuery<T>> _query;

        internal AsyncTableQuery(Func<SQLiteConnectionWithLock> connectionFunc, Func<SQLiteConnection, TableQuery<T>> query)
        {
            _connectionFunc = connectionFunc ?? throw new ArgumentNullException(nameof(connectionFunc));
            _query = query ?? throw new ArgumentNullException(nameof(query));
        }

        public AsyncTableQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            return Then(query => query.Where(predicate));
        }

        public AsyncTableQuery<T> OrderByDescending<TValue>(Expression<Func<T, TValue>> orderExpression)
        {
            return Then(query => query.OrderByDescending(orderExpression));
        }

        public AsyncTableQuery<T> Take(int n)
        {
            return Then(query => query.Take(n));
        }

        public AsyncTableQuery<T> Skip(int n)
        {
            return Then(query => query.Skip(n));
        }

        public Task<List<T>> ToListAsync()
        {
            return Run(query => query.ToList());
        }

        public Task<T> FirstOrDefaultAsync()
        {
            return Run(query => query.FirstOrDefault());
        }

        /// <summary>
        /// Each call composes a function rather than building a TableQuery, so the chain is
        /// replayed on the connection only when a query runs. The library instead wraps an already
        /// built TableQuery.
        /// </summary>
        private AsyncTableQuery<T> Then(Func<TableQuery<T>, TableQuery<T>> next)
        {
            var query = _query;
            return new AsyncTableQuery<T>(_connectionFunc, connection => next(query(connection)));
        }

        private Task<TResult> Run<TResult>(Func<TableQuery<T>, TResult> work)
        {
            var query = _query;
            return _connectionFunc().Enqueue(connection => work(query(connection)));
        }
    }
}
