using System.Linq;
using SQLite.Net;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Schema step to version 27: the stored token takes the version 27 layout, whose user id is a
    /// Guid.
    /// </summary>
    public sealed class ApplicationDatabaseMigrationToVersion27 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion27(ApplicationDatabaseMigrationToVersion26 migrationToVersion26)
            : base(migrationToVersion26)
        {
        }

        protected override void MigrateImpl(SQLiteConnection database)
        {
            // A stored token carries the numeric user id of the version 16 layout, which does not
            // read as a Guid, so it is cleared: the account keeps its tenant and login and signs
            // in again.
            var accounts = database.Table<V16Entities.Account>().ToList();

            foreach (var account in accounts)
            {
                account.Token = null;
            }

            database.UpdateAll(accounts);
        }
    }
}
