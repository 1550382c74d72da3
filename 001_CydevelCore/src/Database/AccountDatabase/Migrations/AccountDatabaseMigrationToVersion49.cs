using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.AccountDatabase.Migrations {
    /// <summary>
    /// Schema step to version 49: sale items gain the marking flag and code; existing items are not
    /// marked.
    /// </summary>
    internal sealed class AccountDatabaseMigrationToVersion49 : AccountDatabaseMigrationBase {
        public AccountDatabaseMigrationToVersion49(AccountDatabaseMigrationToVersion48 migrationToVersion48) : base(migrationToVersion48) { }

        protected override void MigrateImpl(SQLiteConnection database) {
            database.ConvertTableEntity<V45Entities.SaleItem, V49Entities.SaleItem>((old, @new) => {
                @new.IsMarked = false;
                @new.MarkingCode = null;
            });
        }
    }
}
