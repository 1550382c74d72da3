using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.AccountDatabase.Migrations {
    /// <summary>
    /// Schema step to version 44: sale items gain their barcodes and article, empty for existing
    /// rows.
    /// </summary>
    internal sealed class AccountDatabaseMigrationToVersion44 : AccountDatabaseMigrationBase {
        public AccountDatabaseMigrationToVersion44(AccountDatabaseMigrationToVersion43 migrationToVersion43) : base(migrationToVersion43) { }

        protected override void MigrateImpl(SQLiteConnection database) {
            database.ConvertTableEntity<V43Entities.SaleItem, V44Entities.SaleItem>((old, @new) => {
                @new.Barcodes = new string[0];
                @new.Article = string.Empty;
            });
        }
    }
}
