using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.AccountDatabase.Migrations {
    /// <summary>
    /// Schema step to version 41: the GoSwiff transaction columns are renamed to TransactionNumber
    /// and TransactionRef.
    /// </summary>
    internal sealed class AccountDatabaseMigrationToVersion41 : AccountDatabaseMigrationBase {
        public AccountDatabaseMigrationToVersion41(AccountDatabaseMigrationToVersion40 migrationToVersion40) : base(migrationToVersion40) { }

        protected override void MigrateImpl(SQLiteConnection database) {
            // The names change, so the values are copied by hand or they would be lost.
            database.ConvertTableEntity<V40Entities.Sale, V41Entities.Sale>((old, @new) => {
                @new.TransactionNumber = old.GoSwiffTransactionNumber;
                @new.TransactionRef = old.GoSwiffTransactionRef;
            });
        }
    }
}
