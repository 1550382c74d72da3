using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.AccountDatabase.Migrations {
    /// <summary>
    /// Schema step to version 55: the other payment type of sales and refunds gains Okolo.
    /// </summary>
    internal sealed class AccountDatabaseMigrationToVersion55 : AccountDatabaseMigrationBase {
        public AccountDatabaseMigrationToVersion55(AccountDatabaseMigrationToVersion54 migrationToVersion54) : base(migrationToVersion54) { }

        protected override void MigrateImpl(SQLiteConnection database) {
            // The members keep their numbers, so sale values are carried by a cast; the refund
            // payment JSON stores the type as a number and reads into the new enum as it is.
            database.ConvertTableEntity<V51Entities.Sale, V55Entities.Sale>((old, @new) => {
                @new.OtherPaymentType = (V55Entities.OtherPaymentType)old.OtherPaymentType;
            });
            database.ConvertTableEntity<V53Entities.Refund, V55Entities.Refund>((old, @new) => {
                @new.PaymentJson = old.PaymentJson;
            });
        }
    }
}
