/*
 * Moves the application settings table from schema 30 to 31. The conversion maps each old settings
 * entity to the new one, copying its screen, alert, tab and price-list view options and filling
 * the new fiscal fields from the current FiscalSettingsStorage.Default values. When the stored
 * cliche is null, empty or whitespace, the default cliche is serialized to JSON instead. The base
 * version 31 migration runs afterwards.
 */
using System;

using Database.Mobile.Sqlite;

using Cydevel.Core.Database.ApplicationDatabase.Migrations;

using Fiscal.Windows;

using Newtonsoft.Json;

using SQLite.Net;

namespace Cydevel.Wpf.Database.ApplicationDatabase.Migrations
{
    internal sealed class WpfApplicationDatabaseMigrationToVersion31
        : ApplicationDatabaseMigrationToVersion31
    {
        private const int _migrateFromVersion = 30;
        private const int _migrateToVersion = 31;

        /// <summary/>
        public WpfApplicationDatabaseMigrationToVersion31(ApplicationDatabaseMigrationToVersion30 migrationToVersion30)
            : base (migrationToVersion30)
        {
        }

        /// <inheritdoc />
        protected override void MigrateImpl(SQLiteConnection database)
        {
            // A null connection is rejected before any table is touched.
            if (database == null)
            {
                throw new ArgumentNullException(nameof(database));
            }

            database.ConvertTableEntity<V30Entities.ApplicationSettings, V31Entities.ApplicationSettings>(old => new V31Entities.ApplicationSettings
            {
                KeepScreenOn = old.KeepScreenOn,
                ScannerAlertOn = old.ScannerAlertOn,
                ItemAddedAlertOn = old.ItemAddedAlertOn,
                FastPhoneItemAdding = old.FastPhoneItemAdding,
                LastPriceWindowTabNumber = old.LastPriceWindowTabNumber,
                TabletMode = old.TabletMode,
                PhoneModePriceListView = old.PhoneModePriceListView,
                TabletModePriceListView = old.TabletModePriceListView,

                AtolSettings = FiscalSettingsStorage.Default.AtolConnectSettings,
                ShtrihSettings = FiscalSettingsStorage.Default.ShtrihConnectSettings,

                PrintDocumentOnOpenSession = FiscalSettingsStorage.Default.PrintDocumentOnOpenSession,
                PrinterDriver = (V31Entities.PrinterDriver)FiscalSettingsStorage.Default.PrinterDriver,
                PrinterName = FiscalSettingsStorage.Default.PrinterName,
                ClicheSerialized = string.IsNullOrWhiteSpace(FiscalSettingsStorage.Default.Cliche)
                    ? JsonConvert.SerializeObject(Fiscal.Data.Cliche.GetDefaultCliche())
                    : FiscalSettingsStorage.Default.Cliche,
            });

            // This is called only after the settings table has been converted, so the base step
            // works on the version 31 entities.
            base.MigrateImpl(database);
        }
    }
}
