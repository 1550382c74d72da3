/*
 * Converts application settings from the V50 to the V51 layout, turning the external payment
 * notice and check comments on. The old values are not read, so both start enabled after the
 * upgrade.
 */
using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    public sealed class ApplicationDatabaseMigrationToVersion53 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion53(ApplicationDatabaseMigrationToVersion52 migrationToVersion52)
            : base(migrationToVersion52)
        {
        }

        protected override void MigrateImpl(SQLiteConnection database)
        {
            database.ConvertTableEntity<V50Entities.ApplicationSettings, V51Entities.ApplicationSettings>((old, @new) =>
            {
                @new.ShowExternalPaymentNotice = true;
                @new.CheckCommentEnabled = true;
            });
        }
    }
}
