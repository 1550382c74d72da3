/*
 * Converts application settings from the V49 to the V50 layout with fullscreen start, start on
 * startup and barcode printing all off, then rewrites the fiscal settings JSON file from the V47
 * shape to the V50 shape. The file step reads exactly the shape that version 48 writes, so these
 * two steps must stay in order. A missing file ends the method after the database change, and any
 * file error is swallowed.
 */
using System.IO;
using Database.Mobile.Sqlite;
using Cydevel.Core.Features.Infrastructure;
using Newtonsoft.Json;
using SQLite.Net;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    public sealed class ApplicationDatabaseMigrationToVersion52 : ApplicationDatabaseMigrationBase
    {
        private readonly IAppFileSystemService _appFileSystemService;

        public ApplicationDatabaseMigrationToVersion52(
            ApplicationDatabaseMigrationToVersion51 migrationToVersion51,
            IAppFileSystemService appFileSystemService) : base(migrationToVersion51)
        {
            _appFileSystemService = appFileSystemService;
        }

        protected override void MigrateImpl(SQLiteConnection database)
        {
            database.ConvertTableEntity<V49Entities.ApplicationSettings, V50Entities.ApplicationSettings>((old, @new) =>
            {
                @new.StartWithFullscreen = false;
                @new.StartOnStartup = false;
                @new.PrintBarcodesOnCheck = false;
            });

            try
            {
                if (!File.Exists(_appFileSystemService.FiscalSettingsFilePath.ToString()))
                {
                    // Returning here skips only the file step, since the settings table has
                    // already been converted above.
                    return;
                }

                var serializedFiscalSettings = File.ReadAllText(_appFileSystemService.FiscalSettingsFilePath.ToString());
                // Newtonsoft leaves properties absent from the JSON at their defaults and ignores
                // unknown ones.
                var oldFiscalSettings = JsonConvert.DeserializeObject<V47Entities.CommonFiscalSettings>(serializedFiscalSettings);

                // Unlike version 48, the UCS values are carried over from the file; only the
                // barcode flag gets a fixed false.
                var newFiscalSettings = new V50Entities.CommonFiscalSettings()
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
                    PrintBarcodesOnCheck = false
                };

                File.WriteAllText(_appFileSystemService.FiscalSettingsFilePath.ToString(), JsonConvert.SerializeObject(newFiscalSettings));
            }
            catch { }
        }
    }
}
