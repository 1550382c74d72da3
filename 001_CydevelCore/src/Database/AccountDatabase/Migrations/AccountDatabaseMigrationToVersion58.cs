using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.AccountDatabase.Migrations {
    /// <summary>
    /// Schema step to version 58: the other payment type of sales and refunds renames Okolo to
    /// OkoloCheremushki and gains Foodport and Megamarket.
    /// </summary>
    internal sealed class AccountDatabaseMigrationToVersion58 : AccountDatabaseMigrationBase {
        public AccountDatabaseMigrationToVersion58(AccountDatabaseMigrationToVersion57 migrationToVersion57) : base(migrationToVersion57) { }

        protected override void MigrateImpl(SQLiteConnection database) {
            // The members keep their numbers, 103 included, so sale values are carried by a cast;
            // the refund payment JSON stores the type as a number and reads into the new enum as
            // it is.
            database.ConvertTableEntity<V56Entities.Sale, V58Entities.Sale>((old, @new) => {
                @new.OtherPaymentType = (V58Entities.OtherPaymentType)old.OtherPaymentType;
            });
            database.ConvertTableEntity<V56Entities.Refund, V58Entities.Refund>((old, @new) => {
                @new.PaymentJson = old.PaymentJson;
            });
        }
    }
}
