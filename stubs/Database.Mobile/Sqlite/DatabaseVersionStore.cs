// Stand-in for the maker's Database.Mobile.Sqlite library: where a database keeps its schema version.
using System.Linq;
using SQLite.Net;
using SQLite.Net.Attributes;

namespace Database.Mobile.Sqlite
{
    /// <summary>
    /// The version lives in the one row of the DataBaseSettings table.
    /// </summary>
    internal static class DatabaseVersionStore
    {
        private const int SettingsId = 1;

        /// <summary>
        /// The stored version, or null where the table or its row is missing.
        /// </summary>
        public static int? Read(SQLiteConnection connection)
        {
            if (!connection.IsTableExists(nameof(DataBaseSettings)))
                return null;
            return connection.Query<DataBaseSettings>("select * from \"DataBaseSettings\"")
                .OrderBy(s => s.Id)
                .Select(s => (int?)s.Version)
                .FirstOrDefault();
        }

        public static void Write(SQLiteConnection connection, int version)
        {
            connection.CreateTable<DataBaseSettings>();
            connection.Execute("delete from \"DataBaseSettings\" where \"Id\" <> ?", SettingsId);
            connection.InsertOrReplace(new DataBaseSettings { Id = SettingsId, Version = version });
        }

        private sealed class DataBaseSettings
        {
            [PrimaryKey]
            public int Id { get; set; }

            public int Version { get; set; }
        }
    }
}
