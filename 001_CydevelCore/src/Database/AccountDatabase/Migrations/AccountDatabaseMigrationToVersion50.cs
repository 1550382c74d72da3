using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.AccountDatabase.Migrations {
    /// <summary>
    /// Schema step to version 50: the sale's other payment type takes the V50 enum, and sale items
    /// record whether their price was set by hand.
    /// </summary>
    internal sealed class AccountDatabaseMigrationToVersion50 : AccountDatabaseMigrationBase {
        public AccountDatabaseMigrationToVersion50(AccountDatabaseMigrationToVersion49 migrationToVersion49) : base(migrationToVersion49) { }

        protected override void MigrateImpl(SQLiteConnection database) {
            // The enum members keep their numbers, so the value is carried by a cast.
            database.ConvertTableEntity<V48Entities.Sale, V50Entities.Sale>((old, @new) => {
                @new.OtherPaymentType = (V50Entities.OtherPaymentType)old.OtherPaymentType;
            });

            // A sell price that differs from the initial price was changed by hand.
            database.ConvertTableEntity<V49Entities.SaleItem, V50Entities.SaleItem>((old, @new) => {
                @new.IsPriceSetManually = old.SellPricePerUnit != old.InitialPricePerUnit;
            });
        }
    }
}
