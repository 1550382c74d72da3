using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.AccountDatabase.Migrations {
    /// <summary>
    /// Schema step to version 51: sales gain the Evotor receipt id, none for existing sales.
    /// </summary>
    internal sealed class AccountDatabaseMigrationToVersion51 : AccountDatabaseMigrationBase {
        public AccountDatabaseMigrationToVersion51(AccountDatabaseMigrationToVersion50 migrationToVersion50) : base(migrationToVersion50) { }

        protected override void MigrateImpl(SQLiteConnection database) {
            database.ConvertTableEntity<V50Entities.Sale, V51Entities.Sale>((old, @new) => {
                @new.EvotorReceiptUuid = null;
            });
        }
    }
}
