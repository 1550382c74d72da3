using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.AccountDatabase.Migrations {
    /// <summary>
    /// Schema step to version 47: sales gain an other payment and its type, 0 and Regular for
    /// existing sales.
    /// </summary>
    internal sealed class AccountDatabaseMigrationToVersion47 : AccountDatabaseMigrationBase {
        public AccountDatabaseMigrationToVersion47(AccountDatabaseMigrationToVersion46 migrationToVersion46) : base(migrationToVersion46) { }

        protected override void MigrateImpl(SQLiteConnection database) {
            database.ConvertTableEntity<V41Entities.Sale, V47Entities.Sale>((old, @new) => {
                @new.OtherPayment = decimal.Zero;
                @new.OtherPaymentType = V47Entities.OtherPaymentType.Regular;
            });
        }
    }
}
