// Stand-in for SQLite.Net-PCL's SQLite.Net.TableQuery<T>; filtering and ordering run over the rows read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SQLite.Net
{
    /// <summary>
    /// A query over one table. The table is read when the query is enumerated, and the
    /// conditions and ordering are applied to the rows read, in the order they were given.
    /// </summary>
    public sealed class TableQuery<T> : IEnumerable<T> where T : class
    {
        private readonly SQLiteConnection _connection;
        private readonly Func<IEnumerable<T>, IEnumerable<T>> _apply;

        internal TableQuery(SQLiteConnection connection)
            : this(connection, rows => rows)
        {
        }

        private TableQuery(SQLiteConnection connection, Func<IEnumerable<T>, IEnumerable<T>> apply)
        {
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
            _apply = apply ?? throw new ArgumentNullException(nameof(apply));
        }

        public TableQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            if (predicate == null)
                throw new ArgumentNullException(nameof(predicate));
            var compiled = predicate.Compile();
            return Then(rows => rows.Where(compiled));
        }

        public TableQuery<T> OrderBy<TValue>(Expression<Func<T, TValue>> orderExpression)
        {
            if (orderExpression == null)
                throw new ArgumentNullException(nameof(orderExpression));
            var compiled = orderExpression.Compile();
            return Then(rows => rows.OrderBy(compiled));
        }

        public TableQuery<T> OrderByDescending<TValue>(Expression<Func<T, TValue>> orderExpression)
        {
            if (orderExpression == null)
                throw new ArgumentNullException(nameof(orderExpression));
            var compiled = orderExpression.Compile();
            return Then(rows => rows.OrderByDescending(compiled));
        }

        /// <summary>
        /// Orders rows that OrderBy or OrderByDescending ranked equal; it must follow one of them.
        /// </summary>
        public TableQuery<T> ThenBy<TValue>(Expression<Func<T, TValue>> orderExpression)
        {
            if (orderExpression == null)
                throw new ArgumentNullException(nameof(orderExpression));
            var compiled = orderExpression.Compile();
            return Then(rows => rows is IOrderedEnumerable<T> ordered
                ? ordered.ThenBy(compiled)
                : throw new InvalidOperationException("ThenBy must follow OrderBy or OrderByDescending."));
        }

        public TableQuery<T> Take(int n)
        {
            return Then(rows => rows.Take(n));
        }

        public TableQuery<T> Skip(int n)
        {
            return Then(rows => rows.Skip(n));
        }

        /// <summary>
        /// Deletes, by key, the rows of this query that match; returns how many were deleted.
        /// </summary>
        public int Delete(Expression<Func<T, bool>> predicate)
        {
            var rows = Where(predicate).ToList();
            var count = 0;
            _connection.RunInTransaction(() =>
            {
                foreach (var row in rows)
                    count += _connection.Delete(row);
            });
            return count;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _apply(_connection.ReadAll<T>()).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private TableQuery<T> Then(Func<IEnumerable<T>, IEnumerable<T>> next)
        {
            var apply = _apply;
            return new TableQuery<T>(_connection, rows => next(apply(rows)));
        }
    }
}
