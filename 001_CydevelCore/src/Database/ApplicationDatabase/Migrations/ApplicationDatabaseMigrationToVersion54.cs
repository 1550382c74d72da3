/*
 * Converts application settings from the V51 to the V52 layout and sets seller info display on.
 * The callback reads nothing from the old settings, so the flag ends up on whatever came before.
 */
using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    public sealed class ApplicationDatabaseMigrationToVersion54 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion54(ApplicationDatabaseMigrationToVersion53 migrationToVersion53)
            : base(migrationToVersion53)
        {
        }

        protected override void MigrateImpl(SQLiteConnection database)
        {
            database.ConvertTableEntity<V51Entities.ApplicationSettings, V52Entities.ApplicationSettings>((old, @new) =>
            {
                @new.ShowSellerInfo = true;
            });
        }
    }
}
