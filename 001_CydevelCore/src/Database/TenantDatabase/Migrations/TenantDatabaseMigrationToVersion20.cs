/*
 * Moves the tenant database to version 20. The step resets the synchronization record, adds
 * category storage, and rewrites user settings into the V20 shape with price-list view defaults.
 * It runs after the version 19 migration, which is passed to the base class.
 */
using Database.Mobile.Sqlite;
using JetBrains.Annotations;
using SQLite.Net;

namespace Cydevel.Core.Database.TenantDatabase.Migrations
{
    internal sealed class TenantDatabaseMigrationToVersion20 : TenantDatabaseMigrationBase
    {
        public TenantDatabaseMigrationToVersion20(
            [NotNull] TenantDatabaseMigrationToVersion19 migrationToVersion19
        ) : base(migrationToVersion19)
        {
        }

        protected override void MigrateImpl([NotNull] SQLiteConnection database)
        {
            // Deleting the rows first leaves exactly one synchronization result, with a null last
            // synchronization time. The stored sync point therefore reads as unset after the
            // upgrade.
            database.DeleteAll<V11Entities.SynchronizationResult>();
            database.Insert(new V11Entities.SynchronizationResult { LastSynchronizationDateTime = default(System.DateTime?) });

            // The Category table starts empty. Product gains a raw CategoriesJson varchar column
            // through AddColumnToTable instead of a full table conversion, so product rows keep
            // their data.
            database.CreateTable<V20Entities.Category>();
            database.AddColumnToTable("Product", "CategoriesJson", "varchar");

            // Only user id, department, tab number, scanner alert and WhatsNew are carried over.
            // The item-added alert turns on, tablet mode becomes Auto, tablets get the thumbnail
            // view and phones the list view. The All tab points at the root category, while the
            // Favorites and Store tabs point at the all-categories id.
            database.ConvertTableEntity<V16Entities.UserSettings, V20Entities.UserSettings>(old =>
                new V20Entities.UserSettings
                {
                    ItemAddedAlertOn = true,
                    TabletMode = V20Entities.TabletMode.Auto,
                    TabletModePriceListView = V20Entities.PriceListView.Thumbnail,
                    PhoneModePriceListView = V20Entities.PriceListView.List,
                    PriceListAllTabCategoryId = V20Entities.Category.RootCategoryId,
                    PriceListFavoritesTabCategoryId = V20Entities.Category.AllCategoriesId,
                    PriceListStoreTabCategoryId = V20Entities.Category.AllCategoriesId,
                    CurrentDepartmentServerId = old.CurrentDepartmentServerId,
                    LastPriceWindowTabNumber = old.LastPriceWindowTabNumber,
                    ScannerAlertOn = old.ScannerAlertOn,
                    UserServerId = old.UserServerId,
                    WhatsNew = old.WhatsNew
                }
            );
        }
    }
}
