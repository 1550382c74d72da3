/*
 * Converts application settings from the V57 to the V59 layout and rewrites the fiscal settings
 * JSON file from the V53 shape, which version 55 writes, to the V59 shape. Both paths add an empty
 * Atol10Settings string and convert the printer driver between two enum types. The table
 * conversion comes first, so a missing or failing settings file leaves it in place, and file
 * errors are swallowed.
 */
using System.IO;
using Database.Mobile.Sqlite;
using Cydevel.Core.Features.Infrastructure;
using Newtonsoft.Json;
using SQLite.Net;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    public sealed class ApplicationDatabaseMigrationToVersion61 : ApplicationDatabaseMigrationBase
    {
        private IAppFileSystemService _appFileSystemService;

        public ApplicationDatabaseMigrationToVersion61(ApplicationDatabaseMigrationToVersion60 migrationToVersion60,
            IAppFileSystemService appFileSystemService)
            : base(migrationToVersion60)
        {
            _appFileSystemService = appFileSystemService;
        }

        protected override void MigrateImpl(SQLiteConnection database)
        {
            database.ConvertTableEntity<V57Entities.ApplicationSettings, V59Entities.ApplicationSettings>((old, @new) =>
            {
                @new.Atol10Settings = string.Empty;
                // The enum cast keeps the underlying number, not the member name: an old driver
                // stored as 2 becomes whichever V59 member has value 2, so the two enums must keep
                // matching numbers.
                @new.PrinterDriver = (V59Entities.PrinterDriver)old.PrinterDriver;
            });

            try
            {
                if (!File.Exists(_appFileSystemService.FiscalSettingsFilePath.ToString()))
                {
                    return;
                }

                var serializedFiscalSettings = File.ReadAllText(_appFileSystemService.FiscalSettingsFilePath.ToString());
                var oldFiscalSettings = JsonConvert.DeserializeObject<V53Entities.CommonFiscalSettings>(serializedFiscalSettings);


                // Carries every V53 field across, casting the printer driver by number just as the
                // table step does, and starts Atol10Settings empty.
                var newFiscalSettings = new V59Entities.CommonFiscalSettings()
                {
                    AtolSettings = oldFiscalSettings.AtolSettings,
                    FfdVersion = oldFiscalSettings.FfdVersion,
                    CheckPrintingEnabled = oldFiscalSettings.CheckPrintingEnabled,
                    ClicheSerialized = oldFiscalSettings.ClicheSerialized,
                    OfdComPortNumber = oldFiscalSettings.OfdComPortNumber,
                    PrinterDriver = (V59Entities.PrinterDriver)oldFiscalSettings.PrinterDriver,
                    SberbankPaymentOn = oldFiscalSettings.SberbankPaymentOn,
                    SberbankSettingsSerialized = oldFiscalSettings.SberbankSettingsSerialized,
                    TaxNumber = oldFiscalSettings.TaxNumber,
                    UcsPaymentOn = oldFiscalSettings.UcsPaymentOn,
                    UcsSettingsSerialized = oldFiscalSettings.UcsSettingsSerialized,
                    PrintBarcodesOnCheck = oldFiscalSettings.PrintBarcodesOnCheck,
                    PhoneTabletModeOn = oldFiscalSettings.PhoneTabletModeOn,
                    Atol10Settings = string.Empty
                };

                // Serialization runs before the file is opened, so a serialization failure leaves
                // the old text untouched.
                File.WriteAllText(_appFileSystemService.FiscalSettingsFilePath.ToString(), JsonConvert.SerializeObject(newFiscalSettings));
            }
            catch { }
        }
    }
}
