/*
 * Moves application settings from the version-63 entity to the version-64 entity and rewrites the
 * fiscal settings JSON file from its version-63 shape to its version-64 shape, applying one
 * printer-driver mapping to both. The database rows and the file both get an empty
 * VikiPrintSettings. As in the earlier migrations, the file step follows the database step, is
 * skipped when the file is absent and discards any exception.
 */
using System.IO;
using Database.Mobile.Sqlite;
using Cydevel.Core.Features.Infrastructure;
using Newtonsoft.Json;
using SQLite.Net;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    public sealed class ApplicationDatabaseMigrationToVersion67 : ApplicationDatabaseMigrationBase
    {
        private IAppFileSystemService _appFileSystemService;

        public ApplicationDatabaseMigrationToVersion67(ApplicationDatabaseMigrationToVersion66 migrationToVersion66,
        IAppFileSystemService appFileSystemService) :
            base(migrationToVersion66) => _appFileSystemService = appFileSystemService;

        protected override void MigrateImpl(SQLiteConnection database)
        {
            // The old row's PrinterDriver is compared against V60Entities values, because the
            // version-63 settings still carry the version-60 driver type.
            database.ConvertTableEntity<V63Entities.ApplicationSettings, V64Entities.ApplicationSettings>(
                (old, @new) =>
                {
                    @new.VikiPrintSettings = string.Empty;
                    // Atol10 and Multisoft keep their meaning, and any other value becomes
                    // VikiPrint. For example, an old Shtrih row comes out as VikiPrint.
                    @new.PrinterDriver = old.PrinterDriver == V60Entities.PrinterDriver.Atol10
                                             ? V64Entities.PrinterDriver.Atol10
                                             : (old.PrinterDriver == V60Entities.PrinterDriver.Multisoft
                                                    ? V64Entities.PrinterDriver.Multisoft
                                                    : V64Entities.PrinterDriver.VikiPrint);
                });

            try
            {
                var fiscalSettingsFilePath = _appFileSystemService.FiscalSettingsFilePath.ToString();
                // A missing file means nothing to convert, and the database step has already run.
                if (!File.Exists(fiscalSettingsFilePath))
                    return;

                var fiscalSettings =
                    JsonConvert.DeserializeObject<V63Entities.CommonFiscalSettings>(File.ReadAllText(fiscalSettingsFilePath));
                // Copies every version-63 field unchanged except PrinterDriver, which is remapped
                // with the same rule as the database step, and adds an empty VikiPrintSettings.
                var fiscalSettingsNew = new V64Entities.CommonFiscalSettings
                                        {
                                            FfdVersion = fiscalSettings.FfdVersion,
                                            CheckPrintingEnabled = fiscalSettings.CheckPrintingEnabled,
                                            ClicheSerialized = fiscalSettings.ClicheSerialized,
                                            OfdComPortNumber = fiscalSettings.OfdComPortNumber,
                                            PrinterDriver = fiscalSettings.PrinterDriver == V60Entities.PrinterDriver.Atol10
                                                                ? V64Entities.PrinterDriver.Atol10
                                                                : (fiscalSettings.PrinterDriver == V60Entities.PrinterDriver.Multisoft
                                                                       ? V64Entities.PrinterDriver.Multisoft
                                                                       : V64Entities.PrinterDriver.VikiPrint),
                                            SberbankPaymentOn = fiscalSettings.SberbankPaymentOn,
                                            SberbankSettingsSerialized = fiscalSettings.SberbankSettingsSerialized,
                                            TaxNumber = fiscalSettings.TaxNumber,
                                            UcsPaymentOn = fiscalSettings.UcsPaymentOn,
                                            UcsSettingsSerialized = fiscalSettings.UcsSettingsSerialized,
                                            PrintBarcodesOnCheck = fiscalSettings.PrintBarcodesOnCheck,
                                            PhoneTabletModeOn = fiscalSettings.PhoneTabletModeOn,
                                            Atol10Settings = fiscalSettings.Atol10Settings,
                                            DiscountInsideProductPrice = fiscalSettings.DiscountInsideProductPrice,
                                            VikiPrintSettings = string.Empty
                                        };

                // Overwrites the file in place. Any exception up to this point, including one from
                // this write, is discarded by the empty catch.
                File.WriteAllText(_appFileSystemService.FiscalSettingsFilePath.ToString(),
                                  JsonConvert.SerializeObject(fiscalSettingsNew));
            }
            catch {}
        }
    }
}
