// Stand-in for the maker's Database.Mobile.Sqlite library: a database on an SQLite file.
using SQLite.Net;

namespace Database.Mobile.Sqlite
{
    public interface ISqliteDatabase
    {
        /// <summary>
        /// The open, created or migrated connection to the file.
        /// </summary>
        SQLiteConnectionWithLock DatabaseConnection { get; }
    }
}
