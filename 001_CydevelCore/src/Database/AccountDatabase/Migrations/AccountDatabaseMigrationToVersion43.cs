using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.AccountDatabase.Migrations {
    /// <summary>
    /// Schema step to version 43: the user gains a surname and fiscal name and INN, and sale item
    /// components gain their slot number.
    /// </summary>
    internal sealed class AccountDatabaseMigrationToVersion43 : AccountDatabaseMigrationBase {
        public AccountDatabaseMigrationToVersion43(AccountDatabaseMigrationToVersion42 migrationToVersion42) : base(migrationToVersion42) { }

        protected override void MigrateImpl(SQLiteConnection database) {
            // The stored name stays whole in Name; the new fields start empty, so the fiscal name
            // falls back to the full name.
            database.ConvertTableEntity<V35Entities.User, V43Entities.User>((old, @new) => {
                @new.Surname = string.Empty;
                @new.FiscalName = null;
                @new.FiscalInn = null;
            });

            // The component JSON carries over as it is; written before this version, it has no
            // slot number and reads it as 0.
            database.ConvertTableEntity<V39Entities.SaleItem, V43Entities.SaleItem>((old, @new) => {
                @new.ComponentsJson = old.ComponentsJson;
            });
        }
    }
}
