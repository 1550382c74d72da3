/*
 * Converts application settings rows from the version-64 entity to the version-65 entity and sets
 * CheckViewType to Default on every converted row. The constructor chains this step after the
 * version-67 migration.
 */
using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    public sealed class ApplicationDatabaseMigrationToVersion68 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion68(ApplicationDatabaseMigrationToVersion67 migrationToVersion67) :
            base(migrationToVersion67) {}

        protected override void MigrateImpl(SQLiteConnection database)
        {
            database.ConvertTableEntity<V64Entities.ApplicationSettings, V65Entities.ApplicationSettings>(
                (old, @new) => @new.CheckViewType = V65Entities.CheckViewType.Default);
        }
    }
}
