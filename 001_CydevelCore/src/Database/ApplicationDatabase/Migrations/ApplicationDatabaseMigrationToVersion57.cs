/*
 * Converts application settings from the V54 to the V55 layout and sets the current theme to Red,
 * the one value assigned. The old settings are not read, so the theme does not depend on anything
 * stored before.
 */
using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    public sealed class ApplicationDatabaseMigrationToVersion57 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion57(ApplicationDatabaseMigrationToVersion56 migrationToVersion56) : base(migrationToVersion56)
        {
        }

        protected override void MigrateImpl(SQLiteConnection database)
        {
            database.ConvertTableEntity<V54Entities.ApplicationSettings, V55Entities.ApplicationSettings>((old, @new) =>
            {
                @new.CurrentTheme = V55Entities.AppThemeEnum.Red;
            });
        }
    }
}
