using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.AccountDatabase.Migrations {
    /// <summary>
    /// Schema step to version 56: the other payment type of sales and refunds gains DD.
    /// </summary>
    internal sealed class AccountDatabaseMigrationToVersion56 : AccountDatabaseMigrationBase {
        public AccountDatabaseMigrationToVersion56(AccountDatabaseMigrationToVersion55 migrationToVersion55) : base(migrationToVersion55) { }

        protected override void MigrateImpl(SQLiteConnection database) {
            // The members keep their numbers, so sale values are carried by a cast; the refund
            // payment JSON stores the type as a number and reads into the new enum as it is.
            database.ConvertTableEntity<V55Entities.Sale, V56Entities.Sale>((old, @new) => {
                @new.OtherPaymentType = (V56Entities.OtherPaymentType)old.OtherPaymentType;
            });
            database.ConvertTableEntity<V55Entities.Refund, V56Entities.Refund>((old, @new) => {
                @new.PaymentJson = old.PaymentJson;
            });
        }
    }
}
