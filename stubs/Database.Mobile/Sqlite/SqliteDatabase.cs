// Stand-in for the maker's Database.Mobile.Sqlite library (Database.Mobile.Sqlite.SqliteDatabase).
using System;
using System.Threading;
using SQLite.Net;

namespace Database.Mobile.Sqlite
{
    /// <summary>
    /// A database file with its upgrade chain. The file is opened on the first use of
    /// DatabaseConnection, after the derived constructor has run: a file without tables is
    /// created through OnCreateImpl and marked with the newest version; any other file is
    /// migrated from its stored version (or, where none is stored, from
    /// GetDatabaseVersionWithoutDataBaseSettings) up to the newest.
    /// </summary>
    public abstract class SqliteDatabase : ISqliteDatabase
    {
        private readonly IDatabaseConnector<SQLiteConnectionWithLock> _databaseConnector;
        private readonly string _databaseName;
        private readonly IMigration<SQLiteConnectionWithLock> _migration;
        private readonly Lazy<SQLiteConnectionWithLock> _connection;

        protected SqliteDatabase(IDatabaseConnector<SQLiteConnectionWithLock> databaseConnector, string databaseName,
            IMigration<SQLiteConnectionWithLock> migration)
        {
            _databaseConnector = databaseConnector ?? throw new ArgumentNullException(nameof(databaseConnector));
            _databaseName = databaseName ?? throw new ArgumentNullException(nameof(databaseName));
            _migration = migration ?? throw new ArgumentNullException(nameof(migration));
            _connection = new Lazy<SQLiteConnectionWithLock>(Open, LazyThreadSafetyMode.ExecutionAndPublication);
        }

        public SQLiteConnectionWithLock DatabaseConnection => _connection.Value;

        /// <summary>
        /// Creates the tables of a new database, in the newest layout.
        /// </summary>
        protected abstract void OnCreateImpl(SQLiteConnectionWithLock databaseConnection);

        /// <summary>
        /// The version of an existing database that has no stored version.
        /// </summary>
        protected abstract int GetDatabaseVersionWithoutDataBaseSettings(SQLiteConnectionWithLock databaseConnection);

        private SQLiteConnectionWithLock Open()
        {
            var connection = _databaseConnector.Connect(_databaseName);
            using (connection.Lock())
            {
                var tables = connection.ExecuteScalar<long>(
                    "select count(*) from sqlite_master where type = 'table' and name not like 'sqlite_%'");
                if (tables == 0)
                {
                    connection.RunInTransaction(() =>
                    {
                        OnCreateImpl(connection);
                        DatabaseVersionStore.Write(connection, _migration.Version);
                    });
                }
                else
                {
                    var version = DatabaseVersionStore.Read(connection) ?? GetDatabaseVersionWithoutDataBaseSettings(connection);
                    _migration.Migrate(connection, version);
                }
            }

            return connection;
        }
    }
}
