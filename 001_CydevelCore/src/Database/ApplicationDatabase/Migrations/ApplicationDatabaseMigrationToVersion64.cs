/*
 * Converts application settings rows from the version-60 entity to the version-61 entity and sets
 * IsFirstStart to false on every converted row. The constructor chains this step after the
 * version-63 migration.
 */
using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    public sealed class ApplicationDatabaseMigrationToVersion64 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion64(ApplicationDatabaseMigrationToVersion63 migrationToVersion63) :
            base(migrationToVersion63) {}

        protected override void MigrateImpl(SQLiteConnection database)
        {
            database.ConvertTableEntity<V60Entities.ApplicationSettings, V61Entities.ApplicationSettings>(
                (old, @new) => @new.IsFirstStart = false);
        }
    }
}
