/*
 * Converts application settings from the V52 to the V53 layout with phone-tablet mode off, then
 * rewrites the fiscal settings JSON file from the V50 shape, which version 52 writes, to the V53
 * shape. The file keeps every earlier field, including barcode printing, and gains phone-tablet
 * mode set to off, matching the database default. If the file is absent, the method returns after
 * the table conversion; errors while reading, parsing or writing are swallowed.
 */
using System.IO;
using Database.Mobile.Sqlite;
using Cydevel.Core.Features.Infrastructure;
using Newtonsoft.Json;
using SQLite.Net;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    public sealed class ApplicationDatabaseMigrationToVersion55 : ApplicationDatabaseMigrationBase
    {
        private IAppFileSystemService _appFileSystemService;

        public ApplicationDatabaseMigrationToVersion55(ApplicationDatabaseMigrationToVersion54 migrationToVersion54,
            IAppFileSystemService appFileSystemService) : base(migrationToVersion54)
        {
            _appFileSystemService = appFileSystemService;
        }

        protected override void MigrateImpl(SQLiteConnection database)
        {
            database.ConvertTableEntity<V52Entities.ApplicationSettings, V53Entities.ApplicationSettings>((old, @new) =>
            {
                @new.PhoneTabletModeOn = false;
            });

            try
            {
                if (!File.Exists(_appFileSystemService.FiscalSettingsFilePath.ToString()))
                {
                    return;
                }

                var serializedFiscalSettings = File.ReadAllText(_appFileSystemService.FiscalSettingsFilePath.ToString());
                // A file left in an older shape still parses here, with the fields it lacks at
                // their defaults; a file containing only JSON null yields null, and the next
                // property read throws into the empty catch.
                var oldFiscalSettings = JsonConvert.DeserializeObject<V50Entities.CommonFiscalSettings>(serializedFiscalSettings);

                var newFiscalSettings = new V53Entities.CommonFiscalSettings()
                {
                    AtolSettings = oldFiscalSettings.AtolSettings,
                    FfdVersion = oldFiscalSettings.FfdVersion,
                    CheckPrintingEnabled = oldFiscalSettings.CheckPrintingEnabled,
                    ClicheSerialized = oldFiscalSettings.ClicheSerialized,
                    OfdComPortNumber = oldFiscalSettings.OfdComPortNumber,
                    PrinterDriver = oldFiscalSettings.PrinterDriver,
                    SberbankPaymentOn = oldFiscalSettings.SberbankPaymentOn,
                    SberbankSettingsSerialized = oldFiscalSettings.SberbankSettingsSerialized,
                    TaxNumber = oldFiscalSettings.TaxNumber,
                    UcsPaymentOn = oldFiscalSettings.UcsPaymentOn,
                    UcsSettingsSerialized = oldFiscalSettings.UcsSettingsSerialized,
                    PrintBarcodesOnCheck = oldFiscalSettings.PrintBarcodesOnCheck,
                    PhoneTabletModeOn = false
                };

                // The whole file is replaced by the new serialization, so unknown properties in
                // the old text are dropped.
                File.WriteAllText(_appFileSystemService.FiscalSettingsFilePath.ToString(), JsonConvert.SerializeObject(newFiscalSettings));
            }
            catch { }
        }
    }
}
