using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Schema step to version 31: adds the printer settings to the application settings. It stays
    /// open for a platform step (the WPF part's) that converts the table first with the values of
    /// its own fiscal store and then calls this one.
    /// </summary>
    public class ApplicationDatabaseMigrationToVersion31 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion31(ApplicationDatabaseMigrationToVersion30 migrationToVersion30)
            : base(migrationToVersion30)
        {
        }

        protected override void MigrateImpl(SQLiteConnection database)
        {
            // A table the platform step has already converted has the printer columns; it is left
            // as it is, so its values are not overwritten.
            if (database.IsColumnExists("ApplicationSettings", "PrinterDriver"))
            {
                return;
            }

            // Without a platform store the printer settings start empty, on the ATOL driver.
            database.ConvertTableEntity<V30Entities.ApplicationSettings, V31Entities.ApplicationSettings>((old, @new) =>
            {
                @new.AtolSettings = string.Empty;
                @new.ShtrihSettings = string.Empty;
                @new.PrintDocumentOnOpenSession = false;
                @new.PrinterDriver = V31Entities.PrinterDriver.Atol;
                @new.PrinterName = string.Empty;
                @new.ClicheSerialized = null;
            });
        }
    }
}
