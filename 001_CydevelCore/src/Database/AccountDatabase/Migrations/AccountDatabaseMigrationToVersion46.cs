using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.AccountDatabase.Migrations {
    /// <summary>
    /// Schema step to version 46: a stocktake can be partial; existing stocktakes are whole.
    /// </summary>
    internal sealed class AccountDatabaseMigrationToVersion46 : AccountDatabaseMigrationBase {
        public AccountDatabaseMigrationToVersion46(AccountDatabaseMigrationToVersion45 migrationToVersion45) : base(migrationToVersion45) { }

        protected override void MigrateImpl(SQLiteConnection database) {
            database.ConvertTableEntity<V35Entities.Stocktake, V46Entities.Stocktake>((old, @new) => {
                @new.IsPartial = false;
            });
        }
    }
}
