/*
 * Converts application settings from the V53 to the V54 layout and turns the text-search toggle on
 * for every converted row, whatever the old values, which the callback never reads.
 */
using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    public sealed class ApplicationDatabaseMigrationToVersion56 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion56(ApplicationDatabaseMigrationToVersion55 migrationToVersion55) : base(migrationToVersion55)
        {
        }

        protected override void MigrateImpl(SQLiteConnection database)
        {
            database.ConvertTableEntity<V53Entities.ApplicationSettings, V54Entities.ApplicationSettings>((old, @new) =>
            {
                @new.ToggleTextSearchChecked = true;
            });
        }
    }
}
