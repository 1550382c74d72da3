/*
 * Moves the application database from version 31 to 32 by making sure one application settings row
 * exists in its version 31 shape. The row gets its fiscal printer settings from the shared fiscal
 * settings store, which is refreshed first. It then runs the base version 32 migration on the same
 * connection.
 */
using System.Linq;
using Fiscal.Data;
using Fiscal.Windows;
using Cydevel.Core.Database.ApplicationDatabase.Migrations;
using Newtonsoft.Json;
using SQLite.Net;

namespace Cydevel.Wpf.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Adds the settings row step in front of the base class's version 32 migration.
    /// </summary>
    internal sealed class WpfApplicationDatabaseMigrationToVersion32 :
        ApplicationDatabaseMigrationToVersion32
    {
        private const int _migrateFromVersion = 31;
        private const int _migrateToVersion = 32;

        /// <summary>
        /// The version 31 migration is handed to the base class, which links this step to the one
        /// before it.
        /// </summary>
        public WpfApplicationDatabaseMigrationToVersion32(
            ApplicationDatabaseMigrationToVersion31 migrationToVersion31)
            : base(migrationToVersion31)
        {
        }

        protected override void MigrateImpl(SQLiteConnection database)
        {
            // The store is upgraded, saved and reloaded before any of its values are read below,
            // so the fiscal fields copied into the settings row come from the refreshed store.
            FiscalSettingsStorage.Default.Upgrade();
            FiscalSettingsStorage.Default.Save();
            FiscalSettingsStorage.Default.Reload();

            // FirstOrDefault returns null on an empty table, and only the first row of each table
            // is used.
            V31Entities.ApplicationSettings V31ApplicationSettings =
                database
                    .Table<V31Entities.ApplicationSettings>()
                    .FirstOrDefault();
            V30Entities.ApplicationSettings V30ApplicationSettings =
                database
                    .Table<V30Entities.ApplicationSettings>()
                    .FirstOrDefault();

            // With no row in either form, a fresh row is built from fixed defaults plus the fiscal
            // store values.
            if (V31ApplicationSettings == null && V30ApplicationSettings == null)
            {
                V31ApplicationSettings = new V31Entities.ApplicationSettings
                {
                    LastPriceWindowTabNumber = 0,
                    ScannerAlertOn = true,
                    ItemAddedAlertOn = true,
                    FastPhoneItemAdding = false,
                    TabletMode = default,
                    TabletModePriceListView = V30Entities.PriceListView.Thumbnail,
                    PhoneModePriceListView = V30Entities.PriceListView.List,
                    KeepScreenOn = false,

                    AtolSettings = FiscalSettingsStorage.Default.AtolConnectSettings,
                    ShtrihSettings = FiscalSettingsStorage.Default.ShtrihConnectSettings,
                    PrintDocumentOnOpenSession = FiscalSettingsStorage.Default.PrintDocumentOnOpenSession,
                    PrinterDriver = (V31Entities.PrinterDriver)FiscalSettingsStorage.Default.PrinterDriver,
                    PrinterName = FiscalSettingsStorage.Default.PrinterName,
                    ClicheSerialized = string.IsNullOrWhiteSpace(FiscalSettingsStorage.Default.Cliche)
                        ? JsonConvert.SerializeObject(Cliche.GetDefaultCliche())
                        : FiscalSettingsStorage.Default.Cliche
                };

                database.InsertOrReplace(V31ApplicationSettings);
            }
            else if (V31ApplicationSettings != null)
            {
                // An existing version 31 row is written back unchanged, and any version 30 row is
                // ignored.
                database.InsertOrReplace(V31ApplicationSettings);
            }
            else
            {
                // Only a version 30 row exists, so its display and alert fields are copied, and
                // the fiscal fields come from the store as in the first branch.
                V31ApplicationSettings = new V31Entities.ApplicationSettings
                {
                    KeepScreenOn = V30ApplicationSettings.KeepScreenOn,
                    ScannerAlertOn = V30ApplicationSettings.ScannerAlertOn,
                    ItemAddedAlertOn = V30ApplicationSettings.ItemAddedAlertOn,
                    FastPhoneItemAdding = V30ApplicationSettings.FastPhoneItemAdding,
                    LastPriceWindowTabNumber = V30ApplicationSettings.LastPriceWindowTabNumber,
                    TabletMode = V30ApplicationSettings.TabletMode,
                    PhoneModePriceListView = V30ApplicationSettings.PhoneModePriceListView,
                    TabletModePriceListView = V30ApplicationSettings.TabletModePriceListView,

                    AtolSettings = FiscalSettingsStorage.Default.AtolConnectSettings,
                    ShtrihSettings = FiscalSettingsStorage.Default.ShtrihConnectSettings,
                    PrintDocumentOnOpenSession = FiscalSettingsStorage.Default.PrintDocumentOnOpenSession,
                    PrinterDriver = (V31Entities.PrinterDriver)FiscalSettingsStorage.Default.PrinterDriver,
                    PrinterName = FiscalSettingsStorage.Default.PrinterName,
                    ClicheSerialized = string.IsNullOrWhiteSpace(FiscalSettingsStorage.Default.Cliche)
                        ? JsonConvert.SerializeObject(Cliche.GetDefaultCliche())
                        : FiscalSettingsStorage.Default.Cliche
                };

                // All version 30 settings rows are deleted before the converted row is inserted.
                database.DeleteAll<V30Entities.ApplicationSettings>();
                database.InsertOrReplace(V31ApplicationSettings);
            }

            // The base migration runs last, after the settings row is in place.
            base.MigrateImpl(database);
        }
    }
}
