/*
 * Holds three consecutive schema steps, each built on the previous step's instance through its
 * constructor. Version 49 sets the product view mode to with-images. Version 50 empties the V38
 * account table. Version 51 adds an empty additional payment type list to settings and empties the
 * account table again.
 */
using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    public sealed class ApplicationDatabaseMigrationToVersion49 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion49(ApplicationDatabaseMigrationToVersion48 migrationToVersion48) : base(migrationToVersion48)
        {
        }

        protected override void MigrateImpl(SQLiteConnection database)
        {
            database.ConvertTableEntity<V47Entities.ApplicationSettings, V48Entities.ApplicationSettings>((old, @new) =>
            {
                @new.ProductsViewMode = V48Entities.ProductsViewMode.WithImages;
            });
        }
    }
    public sealed class ApplicationDatabaseMigrationToVersion50 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion50(ApplicationDatabaseMigrationToVersion49 migrationToVersion49) : base(migrationToVersion49)
        {
        }

        protected override void MigrateImpl(SQLiteConnection database)
        {
            // Removes every account row without touching the table layout, so no stored account
            // survives this step.
            database.DeleteAll<V38Entities.Account>();
        }
    }
    public sealed class ApplicationDatabaseMigrationToVersion51 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion51(ApplicationDatabaseMigrationToVersion50 migrationToVersion50) : base(migrationToVersion50)
        {
        }

        protected override void MigrateImpl(SQLiteConnection database)
        {
            database.ConvertTableEntity<V48Entities.ApplicationSettings, V49Entities.ApplicationSettings>((old, @new) =>
            {
                // An empty array rather than null, so the field holds zero entries instead of no
                // value.
                @new.AdditionalPaymentTypes = new V49Entities.AdditionalPaymentType[] { };
            });
            database.DeleteAll<V38Entities.Account>();
        }
    }
}
