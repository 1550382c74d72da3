/*
 * Moves the tenant database to version 24. User settings and sales are rewritten into V24 shapes,
 * which adds a keep-screen-on setting and a customer email-or-phone field. Every existing field,
 * including the Referral object built in version 23, is copied over.
 */
using System;
using Database.Mobile.Sqlite;
using JetBrains.Annotations;
using SQLite.Net;

namespace Cydevel.Core.Database.TenantDatabase.Migrations
{
    internal sealed class TenantDatabaseMigrationToVersion24 : TenantDatabaseMigrationBase
    {
        public TenantDatabaseMigrationToVersion24(
            [NotNull] TenantDatabaseMigrationToVersion23 migrationToVersion23
        ) : base(migrationToVersion23)
        {
        }

        protected override void MigrateImpl(SQLiteConnection database)
        {
            // Fails fast on a null connection, before either table is converted.
            if (database == null) throw new ArgumentNullException(nameof(database));

            // KeepScreenOn starts off for all existing users. FastPhoneItemAdding and the other
            // settings carry over from V22.
            database.ConvertTableEntity<V22Entities.UserSettings, V24Entities.UserSettings>(old =>
                new V24Entities.UserSettings
                {
                    UserServerId = old.UserServerId,
                    CurrentDepartmentServerId = old.CurrentDepartmentServerId,
                    WhatsNew = old.WhatsNew,
                    ScannerAlertOn = old.ScannerAlertOn,
                    ItemAddedAlertOn = old.ItemAddedAlertOn,
                    FastPhoneItemAdding = old.FastPhoneItemAdding, 
                    LastPriceWindowTabNumber = old.LastPriceWindowTabNumber,
                    TabletMode = old.TabletMode,
                    PhoneModePriceListView = old.PhoneModePriceListView,
                    TabletModePriceListView = old.TabletModePriceListView,
                    PriceListAllTabCategoryId = old.PriceListAllTabCategoryId,
                    PriceListFavoritesTabCategoryId = old.PriceListFavoritesTabCategoryId,
                    PriceListStoreTabCategoryId = old.PriceListStoreTabCategoryId,
                    StocktakeCategoryId = old.StocktakeCategoryId,
                    KeepScreenOn = false
                }
            );

            // Existing sales get an empty CustomerEmailOrPhone, not null. Referral and
            // ReferralDiscountEnabled are copied as is.
            database.ConvertTableEntity<V23Entities.Sale, V24Entities.Sale>(old =>
                new V24Entities.Sale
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
                    ReferralDiscountEnabled = old.ReferralDiscountEnabled,
                    CustomerEmailOrPhone = string.Empty,
                    Referral = old.Referral
                }
            );
        }
    }
}
