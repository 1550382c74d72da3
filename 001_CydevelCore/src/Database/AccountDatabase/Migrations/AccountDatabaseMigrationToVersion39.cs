using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.AccountDatabase.Migrations {
    /// <summary>
    /// Schema step to version 39, the first step of the chain: it is built on no earlier step.
    /// Sale items gain their title, empty for existing rows.
    /// </summary>
    internal sealed class AccountDatabaseMigrationToVersion39 : AccountDatabaseMigrationBase {
        public AccountDatabaseMigrationToVersion39() : base(null) { }

        protected override void MigrateImpl(SQLiteConnection database) {
            database.ConvertTableEntity<V31Entities.SaleItem, V39Entities.SaleItem>((old, @new) => {
                @new.Title = string.Empty;
            });
        }
    }
}
