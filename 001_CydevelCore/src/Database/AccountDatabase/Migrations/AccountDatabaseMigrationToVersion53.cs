using SQLite.Net;

namespace Cydevel.Core.Database.AccountDatabase.Migrations {
    /// <summary>
    /// Schema step to version 53: adds the refund table, empty.
    /// </summary>
    internal sealed class AccountDatabaseMigrationToVersion53 : AccountDatabaseMigrationBase {
        public AccountDatabaseMigrationToVersion53(AccountDatabaseMigrationToVersion52 migrationToVersion52) : base(migrationToVersion52) { }

        protected override void MigrateImpl(SQLiteConnection database) {
            database.CreateTable<V53Entities.Refund>();
        }
    }
}
