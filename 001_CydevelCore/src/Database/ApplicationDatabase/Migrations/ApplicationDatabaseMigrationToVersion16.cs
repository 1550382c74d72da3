using System.Linq;
using SQLite.Net;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Schema step to version 16: the signed-in user becomes an account of tenant and login, and
    /// the user and old user settings tables leave the application database.
    /// </summary>
    public sealed class ApplicationDatabaseMigrationToVersion16 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion16(ApplicationDatabaseMigrationToVersion15 migrationToVersion15)
            : base(migrationToVersion15)
        {
        }

        protected override void MigrateImpl(SQLiteConnection database)
        {
            // The users are read before their table is dropped below.
            var users = database.Table<V15Entities.User>().ToList();

            database.CreateTable<V16Entities.Account>();

            // The corporate account URL is the tenant. A user row keeps only a password hash and
            // no token, so each account starts without a token and signs in again.
            foreach (var user in users)
            {
                database.Insert(new V16Entities.Account
                {
                    Tenant = user.CorporativeAccountURL,
                    Login = user.Login,
                    Token = null
                });
            }

            // From this version the user's name, role and department and the user settings are
            // kept in the tenant database.
            database.DropTable<V15Entities.User>();
            database.DropTable<SomeOldVersionEntities.UserSettings>();
        }
    }
}
