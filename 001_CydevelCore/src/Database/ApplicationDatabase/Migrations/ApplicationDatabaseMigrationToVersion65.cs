/*
 * Converts application settings rows from the version-61 entity to the version-62 entity and sets
 * PriceListSortMode to None on every converted row. The constructor chains this step after the
 * version-64 migration.
 */
using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    public sealed class ApplicationDatabaseMigrationToVersion65 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion65(ApplicationDatabaseMigrationToVersion64 migrationToVersion64) :
            base(migrationToVersion64) {}

        protected override void MigrateImpl(SQLiteConnection database)
        {
            database.ConvertTableEntity<V61Entities.ApplicationSettings, V62Entities.ApplicationSettings>(
                (old, @new) => @new.PriceListSortMode = V62Entities.PriceListSortMode.None);
        }
    }
}
