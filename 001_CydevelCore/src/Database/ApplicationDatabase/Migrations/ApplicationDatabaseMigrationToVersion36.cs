using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Schema step to version 36: adds the tax number to the settings, taken from the department
    /// as before.
    /// </summary>
    public sealed class ApplicationDatabaseMigrationToVersion36 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion36(ApplicationDatabaseMigrationToVersion35 migrationToVersion35)
            : base(migrationToVersion35)
        {
        }

        protected override void MigrateImpl(SQLiteConnection database)
        {
            // Before this version the tax came from the department, which TaxVatByDepartment keeps.
            database.ConvertTableEntity<V31Entities.ApplicationSettings, V36Entities.ApplicationSettings>((old, @new) =>
            {
                @new.TaxNumber = V36Entities.TaxNumber.TaxVatByDepartment;
            });
        }
    }
}
