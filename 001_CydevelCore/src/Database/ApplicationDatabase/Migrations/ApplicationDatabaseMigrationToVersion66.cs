/*
 * Moves application settings from the version-62 entity to the version-63 entity, then rewrites
 * the fiscal settings JSON file from its version-60 shape to its version-63 shape.
 * DiscountInsideProductPrice is set to false in both places. The file step runs after the database
 * step and only when the file exists. Any exception in it is swallowed, so the migration still
 * completes.
 */
using System.IO;
using Database.Mobile.Sqlite;
using Cydevel.Core.Features.Infrastructure;
using Newtonsoft.Json;
using SQLite.Net;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    public sealed class ApplicationDatabaseMigrationToVersion66 : ApplicationDatabaseMigrationBase
    {
        /// <summary>
        /// Supplies the fiscal settings file path and is set once by the constructor.
        /// </summary>
        private IAppFileSystemService _appFileSystemService;

        public ApplicationDatabaseMigrationToVersion66(ApplicationDatabaseMigrationToVersion65 migrationToVersion65,
        IAppFileSystemService appFileSystemService) :
            base(migrationToVersion65) => _appFileSystemService = appFileSystemService;

        protected override void MigrateImpl(SQLiteConnection database)
        {
            database.ConvertTableEntity<V62Entities.ApplicationSettings, V63Entities.ApplicationSettings>(
                (old, @new) => @new.DiscountInsideProductPrice = false);

            try
            {
                var fiscalSettingsFilePath = _appFileSystemService.FiscalSettingsFilePath.ToString();
                // Without a file there is nothing to rewrite, and the database step has already
                // completed.
                if (!File.Exists(fiscalSettingsFilePath))
                    return;

                var fiscalSettings =
                    JsonConvert.DeserializeObject<V60Entities.CommonFiscalSettings>(File.ReadAllText(fiscalSettingsFilePath));
                // Copies every version-60 field as it is, including PrinterDriver and
                // Atol10Settings. Only DiscountInsideProductPrice is new, and it starts as false.
                var fiscalSettingsNew = new V63Entities.CommonFiscalSettings
                                        {
                                            FfdVersion = fiscalSettings.FfdVersion,
                                            CheckPrintingEnabled = fiscalSettings.CheckPrintingEnabled,
                                            ClicheSerialized = fiscalSettings.ClicheSerialized,
                                            OfdComPortNumber = fiscalSettings.OfdComPortNumber,
                                            PrinterDriver = fiscalSettings.PrinterDriver,
                                            SberbankPaymentOn = fiscalSettings.SberbankPaymentOn,
                                            SberbankSettingsSerialized = fiscalSettings.SberbankSettingsSerialized,
                                            TaxNumber = fiscalSettings.TaxNumber,
                                            UcsPaymentOn = fiscalSettings.UcsPaymentOn,
                                            UcsSettingsSerialized = fiscalSettings.UcsSettingsSerialized,
                                            PrintBarcodesOnCheck = fiscalSettings.PrintBarcodesOnCheck,
                                            PhoneTabletModeOn = fiscalSettings.PhoneTabletModeOn,
                                            Atol10Settings = fiscalSettings.Atol10Settings,
                                            DiscountInsideProductPrice = false
                                        };

                // Overwrites the file in place. Any exception from this write, or from reading or
                // parsing the file, ends in the empty catch.
                File.WriteAllText(_appFileSystemService.FiscalSettingsFilePath.ToString(),
                                  JsonConvert.SerializeObject(fiscalSettingsNew));
            }
            catch {}
        }
    }
}
