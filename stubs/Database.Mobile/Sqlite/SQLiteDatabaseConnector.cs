// Stand-in for the maker's Database.Mobile.Sqlite library (Database.Mobile.Sqlite.SQLiteDatabaseConnector).
using System;
using SQLite.Net;
using SQLite.Net.Interop;

namespace Database.Mobile.Sqlite
{
    /// <summary>
    /// Opens SQLite files on the platform the program registers.
    /// </summary>
    public sealed class SQLiteDatabaseConnector : IDatabaseConnector<SQLiteConnectionWithLock>
    {
        private readonly ISQLitePlatform _sqlitePlatform;

        public SQLiteDatabaseConnector(ISQLitePlatform sqlitePlatform)
        {
            _sqlitePlatform = sqlitePlatform ?? throw new ArgumentNullException(nameof(sqlitePlatform));
        }

        public SQLiteConnectionWithLock Connect(string databasePath)
        {
            if (string.IsNullOrWhiteSpace(databasePath))
                throw new ArgumentNullException(nameof(databasePath));
            return new SQLiteConnectionWithLock(_sqlitePlatform, databasePath);
        }
    }
}
