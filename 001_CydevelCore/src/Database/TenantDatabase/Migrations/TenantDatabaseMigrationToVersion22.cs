/*
 * Moves the tenant database to version 22 by rewriting user settings into the V22 shape. The step
 * adds a fast phone item-adding flag and copies every existing setting from V21 unchanged.
 */
using Database.Mobile.Sqlite;
using Cydevel.Core.Features.Infrastructure;
using JetBrains.Annotations;
using SQLite.Net;

namespace Cydevel.Core.Database.TenantDatabase.Migrations
{
    internal sealed class TenantDatabaseMigrationToVersion22 : TenantDatabaseMigrationBase
    {
        public TenantDatabaseMigrationToVersion22(
            [NotNull] TenantDatabaseMigrationToVersion21 migrationToVersion21
        ) : base(migrationToVersion21)
        {
        }

        protected override void MigrateImpl([NotNull] SQLiteConnection database)
        {
            // FastPhoneItemAdding starts off for all existing users. The stocktake category added
            // in version 21 is carried forward together with the price-list settings.
            database.ConvertTableEntity<V21Entities.UserSettings, V22Entities.UserSettings>(old =>
                new V22Entities.UserSettings
                {
                    UserServerId = old.UserServerId,
                    CurrentDepartmentServerId = old.CurrentDepartmentServerId,
                    WhatsNew = old.WhatsNew,
                    ScannerAlertOn = old.ScannerAlertOn,
                    ItemAddedAlertOn = old.ItemAddedAlertOn,
                    LastPriceWindowTabNumber = old.LastPriceWindowTabNumber,
                    TabletMode = old.TabletMode,
                    PhoneModePriceListView = old.PhoneModePriceListView,
                    TabletModePriceListView = old.TabletModePriceListView,
                    PriceListAllTabCategoryId = old.PriceListAllTabCategoryId,
                    PriceListFavoritesTabCategoryId = old.PriceListFavoritesTabCategoryId,
                    PriceListStoreTabCategoryId = old.PriceListStoreTabCategoryId,
                    StocktakeCategoryId = old.StocktakeCategoryId,
                    FastPhoneItemAdding = false,
                }
            );
        }
    }
}
