using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Schema step to version 18: adds the barcode scanner switch to the fiscal settings, on.
    /// </summary>
    public sealed class ApplicationDatabaseMigrationToVersion18 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion18(ApplicationDatabaseMigrationToVersion17 migrationToVersion17)
            : base(migrationToVersion17)
        {
        }

        protected override void MigrateImpl(SQLiteConnection database)
        {
            // Before this version the scanner could not be turned off, so existing installs keep
            // it on.
            database.ConvertTableEntity<V17Entities.FiscalSettings, V18Entities.FiscalSettings>((old, @new) =>
            {
                @new.BarcodeScannerEnabled = true;
            });
        }
    }
}
