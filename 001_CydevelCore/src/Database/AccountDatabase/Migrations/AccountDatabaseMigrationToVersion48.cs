using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.AccountDatabase.Migrations {
    /// <summary>
    /// Schema step to version 48: sales gain a comment, empty for existing sales.
    /// </summary>
    internal sealed class AccountDatabaseMigrationToVersion48 : AccountDatabaseMigrationBase {
        public AccountDatabaseMigrationToVersion48(AccountDatabaseMigrationToVersion47 migrationToVersion47) : base(migrationToVersion47) { }

        protected override void MigrateImpl(SQLiteConnection database) {
            database.ConvertTableEntity<V47Entities.Sale, V48Entities.Sale>((old, @new) => {
                @new.Comment = string.Empty;
            });
        }
    }
}
