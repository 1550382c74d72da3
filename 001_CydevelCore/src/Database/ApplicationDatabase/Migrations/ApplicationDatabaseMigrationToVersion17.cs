using SQLite.Net;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Schema step to version 17: adds the fiscal settings table, empty; its row is written when
    /// the settings are first saved.
    /// </summary>
    public sealed class ApplicationDatabaseMigrationToVersion17 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion17(ApplicationDatabaseMigrationToVersion16 migrationToVersion16)
            : base(migrationToVersion16)
        {
        }

        protected override void MigrateImpl(SQLiteConnection database)
        {
            database.CreateTable<V17Entities.FiscalSettings>();
        }
    }
}
