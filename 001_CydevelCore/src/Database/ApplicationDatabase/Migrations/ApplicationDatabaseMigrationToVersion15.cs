using SQLite.Net;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Schema step to version 15: the user table takes its version 15 layout, with long server ids.
    /// </summary>
    public sealed class ApplicationDatabaseMigrationToVersion15 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion15(ApplicationDatabaseMigrationToVersion14 migrationToVersion14)
            : base(migrationToVersion14)
        {
        }

        protected override void MigrateImpl(SQLiteConnection database)
        {
            // No older user layout is kept, so the table is not converted: CreateTable adds the
            // columns an older user table lacks and keeps its rows, or creates the table where
            // there is none.
            database.CreateTable<V15Entities.User>();
        }
    }
}
