/*
 * Moves the tenant database to version 25 by rewriting sales into the V25 shape. The on/off
 * referral discount flag becomes an explicit percent discount stored on the sale.
 */
using Database.Mobile.Sqlite;
using JetBrains.Annotations;
using SQLite.Net;

namespace Cydevel.Core.Database.TenantDatabase.Migrations
{
    internal sealed class TenantDatabaseMigrationToVersion25 : TenantDatabaseMigrationBase
    {
        public TenantDatabaseMigrationToVersion25(
            [NotNull] TenantDatabaseMigrationToVersion24 migrationToVersion24
        ) : base(migrationToVersion24)
        {
        }

        protected override void MigrateImpl(SQLiteConnection database)
        {
            // Every sale gets DiscountType.Percent. The discount is the referral card strategy's
            // InternalDiscount only when the referral discount was enabled and a Referral exists.
            // Otherwise it is zero, so a sale with the flag off or without a referral gets a 0
            // percent discount.
            database.ConvertTableEntity<V24Entities.Sale, V25Entities.Sale>(old =>
                new V25Entities.Sale
                {
                    Id = old.Id,
                    DepartmentServerId = old.DepartmentServerId,
                    UserServerId = old.UserServerId,
                    IsCompleted = old.IsCompleted,
                    SellTimeUtc = old.SellTimeUtc,
                    CashPayment = old.CashPayment,
                    CashlessPayment = old.CashlessPayment,
                    BonusPayment = old.BonusPayment,
                    GoSwiffTransactionNumber = old.GoSwiffTransactionNumber,
                    GoSwiffTransactionRef = old.GoSwiffTransactionRef,
                    DiscountType = V16Entities.DiscountType.Percent,
                    Discount = old.ReferralDiscountEnabled && old.Referral != null ? old.Referral.CardStrategy.InternalDiscount : decimal.Zero,
                    CustomerEmailOrPhone = old.CustomerEmailOrPhone,
                    Referral = old.Referral
                }
            );
        }
    }
}
