/*
 * Moves application settings from the V45 layout to the V47 layout in the database, then rewrites
 * the fiscal settings JSON file from the V45 shape to the V47 shape. The database step runs first,
 * so a missing or unreadable settings file never stops it. Both steps turn UCS payment off with an
 * empty settings string, and the database step also turns hidden price elements off.
 */
using System;
using System.IO;
using Database.Mobile.Sqlite;
using Cydevel.Core.Features.Infrastructure;
using Newtonsoft.Json;
using SQLite.Net;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    public sealed class ApplicationDatabaseMigrationToVersion48 : ApplicationDatabaseMigrationBase
    {
        private readonly IAppFileSystemService _appFileSystemService;

        public ApplicationDatabaseMigrationToVersion48(
            ApplicationDatabaseMigrationToVersion47 migrationToVersion47,
            IAppFileSystemService appFileSystemService) : base(migrationToVersion47)
        {
            // Fails at construction on a null file-system service, instead of later when the
            // settings file path is read.
            _appFileSystemService = appFileSystemService ?? throw new ArgumentNullException(nameof(appFileSystemService));
        }

        protected override void MigrateImpl(SQLiteConnection database)
        {
            database.ConvertTableEntity<V45Entities.ApplicationSettings, V47Entities.ApplicationSettings>((old, @new) =>
            {
                @new.UcsPaymentOn = false;
                @new.UcsSettingsSerialized = string.Empty;
                @new.ShowHiddenPriceElementsOn = false;
            });

            // Any exception from the existence check, the read, the parse or the write is
            // swallowed, so the database change above still stands.
            try
            {
                if (!File.Exists(_appFileSystemService.FiscalSettingsFilePath.ToString()))
                {
                    return;
                }

                var serializedFiscalSettings = File.ReadAllText(_appFileSystemService.FiscalSettingsFilePath.ToString());
                var oldFiscalSettings = JsonConvert.DeserializeObject<V45Entities.CommonFiscalSettings>(serializedFiscalSettings);

                // Copies each V45 field by name and sets the UCS pair to off and empty, so the
                // written file always carries the V47 shape.
                var newFiscalSettings = new V47Entities.CommonFiscalSettings()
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
                    UcsPaymentOn = false,
                    UcsSettingsSerialized = string.Empty
                };

                File.WriteAllText(_appFileSystemService.FiscalSettingsFilePath.ToString(), JsonConvert.SerializeObject(newFiscalSettings));
            }
            catch { }
        }
    }
}
