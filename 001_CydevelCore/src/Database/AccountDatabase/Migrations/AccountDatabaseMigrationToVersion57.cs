using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.AccountDatabase.Migrations {
    /// <summary>
    /// Schema step to version 57: sale items gain the excisable flag; existing items are not
    /// excisable.
    /// </summary>
    internal sealed class AccountDatabaseMigrationToVersion57 : AccountDatabaseMigrationBase {
        public AccountDatabaseMigrationToVersion57(AccountDatabaseMigrationToVersion56 migrationToVersion56) : base(migrationToVersion56) { }

        protected override void MigrateImpl(SQLiteConnection database) {
            database.ConvertTableEntity<V50Entities.SaleItem, V57Entities.SaleItem>((old, @new) => {
                @new.IsExcisable = false;
            });
        }
    }
}
