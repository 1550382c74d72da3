// Stand-in for the maker's Database.Mobile.Sqlite library (Database.Mobile.Sqlite.SQLiteDatabaseAsyncDecorator).
using System;
using SQLite.Net.Async;

namespace Database.Mobile.Sqlite
{
    /// <summary>
    /// The asynchronous face of a database: its calls run on pool threads under the lock of the
    /// database's connection, which is opened on the first call.
    /// </summary>
    public sealed class SQLiteDatabaseAsyncDecorator
    {
        public SQLiteDatabaseAsyncDecorator(ISqliteDatabase database)
        {
            if (database == null)
                throw new ArgumentNullException(nameof(database));
            DatabaseConnection = new SQLiteAsyncConnection(() => database.DatabaseConnection);
        }

        public SQLiteAsyncConnection DatabaseConnection { get; }
    }
}
