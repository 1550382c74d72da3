/*
 * Converts application settings from the V56 to the V57 layout and sets the text-search toggle on.
 * The callback ignores the old row, so the value is the same after every upgrade.
 */
using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    public sealed class ApplicationDatabaseMigrationToVersion59 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion59(ApplicationDatabaseMigrationToVersion58 migrationToVersion58) : base(migrationToVersion58)
        {
        }

        protected override void MigrateImpl(SQLiteConnection database)
        {
            database.ConvertTableEntity<V56Entities.ApplicationSettings, V57Entities.ApplicationSettings>((old, @new) =>
            {
                @new.ToggleTextSearchOn = true;
            });
        }
    }
}
