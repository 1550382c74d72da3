using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Schema step to version 58: carries the additional payment types JSON forward and sets
    /// thumbnail count to automatic.
    /// </summary>
    public sealed class ApplicationDatabaseMigrationToVersion58 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion58(ApplicationDatabaseMigrationToVersion57 migrationToVersion57) : base(migrationToVersion57)
        {
        }

        protected override void MigrateImpl(SQLiteConnection database)
        {
            // Reads the settings in the current V55 layout so the payment types JSON and all
            // other existing fields survive the later conversions.
            database.ConvertTableEntity<V55Entities.ApplicationSettings, V56Entities.ApplicationSettings>((old, @new) =>
            {
                @new.AdditionalPaymentTypesJson = old.AdditionalPaymentTypesJson;
            });

            // This conversion runs second, so the thumbnail default is applied on top of the
            // payment types already copied.
            database.ConvertTableEntity<V55Entities.ApplicationSettings, V56Entities.ApplicationSettings>((old, @new) =>
            {
                @new.ThumbnailItemsCount = V56Entities.ThumbnailItemsCount.Auto;
            });
        }
    }
}
