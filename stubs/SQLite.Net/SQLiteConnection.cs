// Stand-in for SQLite.Net-PCL's SQLite.Net.SQLiteConnection, working on a file through Microsoft.Data.Sqlite.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;
using SQLite.Net.Interop;

namespace SQLite.Net
{
    /// <summary>
    /// An open database file. Every call holds the connection's lock, so calls from several
    /// threads run one after another.
    /// </summary>
    public class SQLiteConnection : IDisposable
    {
        private readonly SqliteConnection _connection;
        private int _transactionDepth;

        public SQLiteConnection(ISQLitePlatform sqlitePlatform, string databasePath)
        {
            Platform = sqlitePlatform ?? throw new ArgumentNullException(nameof(sqlitePlatform));
            DatabasePath = databasePath ?? throw new ArgumentNullException(nameof(databasePath));
            var connectionString = new SqliteConnectionStringBuilder
            {
                DataSource = databasePath,
                Mode = SqliteOpenMode.ReadWriteCreate,
                Pooling = false,
            };
            _connection = new SqliteConnection(connectionString.ToString());
            _connection.Open();
        }

        public ISQLitePlatform Platform { get; }

        public string DatabasePath { get; }

        internal object SyncRoot { get; } = new object();

        /// <summary>
        /// Creates the table of T with its indexes. Where the table is there already, the columns
        /// it lacks are added to it. Returns the number of columns added or, for a new table, 0.
        /// </summary>
        public int CreateTable<T>()
        {
            var map = TableMapping.Get(typeof(T));
            lock (SyncRoot)
            {
                var existing = GetColumnNames(map.TableName);
                var added = 0;
                if (existing.Count == 0)
                {
                    Execute("create table if not exists \"" + map.TableName + "\"(\n"
                            + string.Join(",\n", map.Columns.Select(c => c.Declaration)) + ")");
                }
                else
                {
                    foreach (var column in map.Columns.Where(c => !existing.Contains(c.Name)))
                    {
                        Execute("alter table \"" + map.TableName + "\" add column " + column.Declaration);
                        added++;
                    }
                }

                var indexes = map.Columns
                    .SelectMany(c => c.Indices.Select(i => new { Name = i.Name ?? map.TableName + "_" + c.Name, i.Order, Column = c.Name }))
                    .GroupBy(i => i.Name);
                foreach (var index in indexes)
                {
                    var columns = index.OrderBy(i => i.Order).Select(i => "\"" + i.Column + "\"");
                    Execute("create index if not exists \"" + index.Key + "\" on \"" + map.TableName + "\"(" + string.Join(", ", columns) + ")");
                }

                return added;
            }
        }

        public int DropTable<T>()
        {
            return Execute("drop table if exists \"" + TableMapping.Get(typeof(T)).TableName + "\"");
        }

        /// <summary>
        /// Inserts the object; an auto-increment integer key is left to SQLite and written back
        /// into the object, an empty auto-increment Guid key gets a new Guid. Returns the number of
        /// rows added; null adds none.
        /// </summary>
        public int Insert(object obj)
        {
            return Insert(obj, false);
        }

        /// <summary>
        /// Inserts the object with every column, its key included, replacing a row with that key.
        /// </summary>
        public int InsertOrReplace(object obj)
        {
            return Insert(obj, true);
        }

        public int InsertAll(IEnumerable objects)
        {
            if (objects == null)
                throw new ArgumentNullException(nameof(objects));
            var count = 0;
            RunInTransaction(() =>
            {
                foreach (var obj in objects)
                    count += Insert(obj);
            });
            return count;
        }

        /// <summary>
        /// Writes every column but the key to the row with the object's key; returns the rows
        /// changed. A type without a key throws.
        /// </summary>
        public int Update(object obj)
        {
            if (obj == null)
                return 0;
            var map = TableMapping.Get(obj.GetType());
            var pk = map.RequirePK("update");
            var columns = map.Columns.Where(c => !c.IsPK).ToArray();
            if (columns.Length == 0)
                return 0;
            var sql = "update \"" + map.TableName + "\" set " + string.Join(", ", columns.Select(c => "\"" + c.Name + "\" = ?"))
                      + " where \"" + pk.Name + "\" = ?";
            var args = columns.Select(c => c.GetValue(obj)).Concat(new[] { pk.GetValue(obj) }).ToArray();
            return Execute(sql, args);
        }

        public int UpdateAll(IEnumerable objects)
        {
            if (objects == null)
                throw new ArgumentNullException(nameof(objects));
            var count = 0;
            RunInTransaction(() =>
            {
                foreach (var obj in objects)
                    count += Update(obj);
            });
            return count;
        }

        /// <summary>
        /// Deletes the row with the object's key; a type without a key throws.
        /// </summary>
        public int Delete(object objectToDelete)
        {
            if (objectToDelete == null)
                throw new ArgumentNullException(nameof(objectToDelete));
            var map = TableMapping.Get(objectToDelete.GetType());
            var pk = map.RequirePK("delete");
            return Execute("delete from \"" + map.TableName + "\" where \"" + pk.Name + "\" = ?", pk.GetValue(objectToDelete));
        }

        public int Delete<T>(object primaryKey)
        {
            var map = TableMapping.Get(typeof(T));
            var pk = map.RequirePK("delete");
            return Execute("delete from \"" + map.TableName + "\" where \"" + pk.Name + "\" = ?", primaryKey);
        }

        public int DeleteAll<T>()
        {
            return Execute("delete from \"" + TableMapping.Get(typeof(T)).TableName + "\"");
        }

        /// <summary>
        /// The row with this key, or null.
        /// </summary>
        public T Find<T>(object pk) where T : class
        {
            var map = TableMapping.Get(typeof(T));
            var pkColumn = map.RequirePK("find in");
            return Query<T>("select * from \"" + map.TableName + "\" where \"" + pkColumn.Name + "\" = ?", pk).FirstOrDefault();
        }

        /// <summary>
        /// The first row that matches, or null.
        /// </summary>
        public T Find<T>(Expression<Func<T, bool>> predicate) where T : class
        {
            return Table<T>().Where(predicate).FirstOrDefault();
        }

        /// <summary>
        /// The row with this key; throws when there is none.
        /// </summary>
        public T Get<T>(object pk) where T : class
        {
            return Find<T>(pk) ?? throw new InvalidOperationException("Sequence contains no elements");
        }

        /// <summary>
        /// The first row that matches; throws when there is none.
        /// </summary>
        public T Get<T>(Expression<Func<T, bool>> predicate) where T : class
        {
            return Table<T>().Where(predicate).First();
        }

        /// <summary>
        /// A query over the rows of T's table; the rows are read when it is enumerated.
        /// </summary>
        public TableQuery<T> Table<T>() where T : class
        {
            return new TableQuery<T>(this);
        }

        /// <summary>
        /// Runs the query and maps each row's columns onto T's columns of the same name.
        /// </summary>
        public List<T> Query<T>(string query, params object[] args) where T : class
        {
            var map = TableMapping.Get(typeof(T));
            var result = new List<T>();
            lock (SyncRoot)
            {
                using (var command = CreateCommand(query, args))
                using (var reader = command.ExecuteReader())
                {
                    var columns = Enumerable.Range(0, reader.FieldCount).Select(i => map.FindColumn(reader.GetName(i))).ToArray();
                    while (reader.Read())
                    {
                        var obj = map.CreateInstance();
                        for (var i = 0; i < columns.Length; i++)
                            columns[i]?.SetValue(obj, reader.GetValue(i));
                        result.Add((T)obj);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Runs a statement whose ? marks take args in order; returns the rows changed.
        /// </summary>
        public int Execute(string query, params object[] args)
        {
            lock (SyncRoot)
            {
                using (var command = CreateCommand(query, args))
                    return command.ExecuteNonQuery();
            }
        }

        public T ExecuteScalar<T>(string query, params object[] args)
        {
            lock (SyncRoot)
            {
                using (var command = CreateCommand(query, args))
                {
                    var value = SQLiteStorage.FromStorage(command.ExecuteScalar(), typeof(T));
                    return value == null ? default(T) : (T)value;
                }
            }
        }

        /// <summary>
        /// Runs the action in a transaction (a savepoint when one is open already): all its writes
        /// stay if it returns, none if it throws, and the exception goes on to the caller.
        /// </summary>
        public void RunInTransaction(Action action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            lock (SyncRoot)
            {
                var savepoint = "S" + _transactionDepth;
                Execute("savepoint " + savepoint);
                _transactionDepth++;
                try
                {
                    action();
                    _transactionDepth--;
                    Execute("release " + savepoint);
                }
                catch
                {
                    _transactionDepth--;
                    Execute("rollback to " + savepoint);
                    Execute("release " + savepoint);
                    throw;
                }
            }
        }

        public void Dispose()
        {
            lock (SyncRoot)
                _connection.Dispose();
        }

        internal List<T> ReadAll<T>() where T : class
        {
            return Query<T>("select * from \"" + TableMapping.Get(typeof(T)).TableName + "\"");
        }

        /// <summary>
        /// The columns of a table, empty when there is no such table.
        /// </summary>
        internal HashSet<string> GetColumnNames(string tableName)
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            lock (SyncRoot)
            {
                using (var command = CreateCommand("select name from pragma_table_info(?)", new object[] { tableName }))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        names.Add(reader.GetString(0));
                }
            }

            return names;
        }

        private int Insert(object obj, bool replace)
        {
            if (obj == null)
                return 0;
            var map = TableMapping.Get(obj.GetType());
            if (map.PK != null && map.PK.IsAutoInc && map.PK.IsGuid && Equals(map.PK.GetValue(obj), Guid.Empty.ToString()))
                map.PK.SetValue(obj, Guid.NewGuid().ToString());
            var columns = replace ? map.Columns : map.Columns.Where(c => !c.IsAutoInc || c.IsGuid).ToArray();
            var verb = replace ? "insert or replace into \"" : "insert into \"";
            var sql = columns.Length == 0
                ? verb + map.TableName + "\" default values"
                : verb + map.TableName + "\"(" + string.Join(", ", columns.Select(c => "\"" + c.Name + "\""))
                  + ") values (" + string.Join(", ", columns.Select(c => "?")) + ")";
            lock (SyncRoot)
            {
                var count = Execute(sql, columns.Select(c => c.GetValue(obj)).ToArray());
                if (map.HasAutoIncPK)
                {
                    var id = ExecuteScalar<long>("select last_insert_rowid()");
                    map.PK.SetValue(obj, id);
                }

                return count;
            }
        }

        /// <summary>
        /// Microsoft.Data.Sqlite binds parameters by name only, so each ? outside quotes becomes
        /// a named parameter taking the next argument.
        /// </summary>
        private SqliteCommand CreateCommand(string query, object[] args)
        {
            if (query == null)
                throw new ArgumentNullException(nameof(query));
            args = args ?? new object[0];
            var command = _connection.CreateCommand();
            var sql = new StringBuilder(query.Length + 8);
            var parameterIndex = 0;
            char quote = '\0';
            foreach (var ch in query)
            {
                if (quote != '\0')
                {
                    if (ch == quote)
                        quote = '\0';
                    sql.Append(ch);
                    continue;
                }

                if (ch == '\'' || ch == '"' || ch == '`')
                    quote = ch;
                else if (ch == '[')
                    quote = ']';
                if (ch == '?')
                {
                    var name = "@p" + (++parameterIndex).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    if (parameterIndex > args.Length)
                        throw new ArgumentException("Fewer arguments than ? marks in: " + query, nameof(args));
                    command.Parameters.AddWithValue(name, SQLiteStorage.ToStorage(args[parameterIndex - 1]));
                    sql.Append(name);
                }
                else
                {
                    sql.Append(ch);
                }
            }

            command.CommandText = sql.ToString();
            return command;
        }
    }
}
