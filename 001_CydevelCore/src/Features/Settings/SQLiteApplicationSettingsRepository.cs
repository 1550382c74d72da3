/*
 * Loads the application settings once, at construction, and keeps them cached in memory. Init
 * reads the single ApplicationSettings row from the database. If there is no row, it builds a
 * default object, taking the fiscal fields from the JSON fiscal-settings file when that file
 * exists. Either way it passes the result through the prepare service. Get hands out the cached
 * object, and Modify applies a change to a copy, swaps it in and rewrites the table.
 * SaveFiscalSetting does a read-modify-write of the JSON file. All four members go through the one
 * _lock so that their work does not interleave.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Database.Mobile;
using Database.Mobile.Sqlite;
using Fiscal;
using Fiscal.Atol10;
using Fiscal.Data;
using Fiscal.VikiPrint.Data;
using Cydevel.Core.Database.ApplicationDatabase;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Helpers;
using Newtonsoft.Json;
using Nito.AsyncEx;
using SQLite.Net;
using PrinterDriver = Fiscal.PrinterDriver;

namespace Cydevel.Core.Features.Settings
{
    internal sealed class SQLiteApplicationSettingsRepository : IApplicationSettingsRepository
    {
        /// <summary>
        /// Wraps the injected database so that its connection can be used through the async table
        /// and transaction calls below.
        /// </summary>
        private readonly SQLiteDatabaseAsyncDecorator _database;
        /// <summary>
        /// Filled by Init and replaced by Modify. Get and SaveFiscalSetting read it.
        /// </summary>
        private ApplicationSettings _settings;
        private readonly IAppFileSystemService _appFileSystemService;
        private readonly IEthernetOverUsbService _ethernetOverUsbService;
        private readonly IApplicationSettingsPrepareService _applicationSettingsPrepareService;

        /// <summary>
        /// Shared by Init, Get, Modify and SaveFiscalSetting. Init holds it across its awaits, so
        /// loading and later reads or writes stay separate.
        /// </summary>
        private readonly AsyncLock _lock = new AsyncLock();

        public SQLiteApplicationSettingsRepository(IApplicationDatabase database,
            IAppFileSystemService appFileSystemService,
            IEthernetOverUsbService ethernetOverUsbService,
            IApplicationSettingsPrepareService applicationSettingsPrepareService)
        {
            _appFileSystemService =
                appFileSystemService ?? throw new ArgumentNullException(nameof(appFileSystemService));
            _ethernetOverUsbService =
                ethernetOverUsbService ?? throw new ArgumentNullException(nameof(ethernetOverUsbService));
            _applicationSettingsPrepareService = applicationSettingsPrepareService ??
                                                 throw new ArgumentNullException(nameof(applicationSettingsPrepareService));
            _database = new SQLiteDatabaseAsyncDecorator(database);
            // Init is async void and is not awaited, so the constructor returns while loading may
            // still be running, and any exception from it is not seen here.
            Init();
        }

        private async void Init()
        {
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                // Returns null when the table is empty, which is the case that triggers seeding
                // from the fiscal file and the defaults below.
                var settings = await _database.DatabaseConnection.Table<ApplicationSettings>()
                    .FirstOrDefaultAsync().ConfigureAwait(false);

                CommonFiscalSettings oldSettings;
                try
                {
                    // The file is only read when there is no database row. Once a row exists, the
                    // file plays no part in loading.
                    oldSettings = settings == null && File.Exists(_appFileSystemService.FiscalSettingsFilePath.ToString())
                        ? JsonConvert.DeserializeObject<CommonFiscalSettings>(
                            File.ReadAllText(_appFileSystemService.FiscalSettingsFilePath.ToString()))
                        : null;
                }
                catch (Exception)
                {
                    // An unreadable file is treated as absent.
                    oldSettings = null;
                }

                // The legacy COM port number is pushed into the ethernet-over-USB service only
                // while seeding from the file, never when a database row was found.
                if (settings == null && oldSettings != null)
                {
                    _ethernetOverUsbService.WindowsAtolEouServiceComPort = oldSettings.OfdComPortNumber;
                }

                // For each fiscal field, the file's value wins and the literal is the fallback.
                // For example, with no file TaxNumber becomes TaxNumber5, and with a file holding
                // another TaxNumber that value is kept. PrinterName gets a fresh GUID each time
                // defaults are built.
                _settings = settings ?? new ApplicationSettings
                {
                    TaxNumber = oldSettings?.TaxNumber ?? TaxNumber.TaxNumber5,
                    PrintReceiptMode = oldSettings?.PrintReceiptMode ?? PrintReceiptMode.Electronic,
                    PrintBankReceiptMode = oldSettings?.PrintBankReceiptMode ?? PrintBankReceiptMode.PrintTwice,
                    LastPriceWindowTabNumber = 0,
                    ScannerAlertOn = true,
                    ItemAddedAlertOn = true,
                    FastPhoneItemAdding = false,
                    OfferReferralOn = false,
                    TabletMode = TabletMode.Auto,
                    TabletModePriceListView = PriceListView.Thumbnail,
                    PhoneModePriceListView = PriceListView.List,
                    SigmaWasChecked = false,
                    FfdVersion = oldSettings?.FfdVersion ?? FfdVersion.Ffd_1_05,
                    SberbankPaymentOn = oldSettings?.SberbankPaymentOn ?? false,
                    SberbankSettingsSerialized = oldSettings?.SberbankSettingsSerialized ?? string.Empty,
                    PriceListAreaWidth = PriceListAreaWidth.Medium,
                    ScaleOn = false,
                    SoftKeyboardOn = true,
                    CheckPrintingEnabled = oldSettings?.CheckPrintingEnabled ?? false,
                    BarcodeScannerEnabled = true,
                    ClicheSerialized = oldSettings?.ClicheSerialized,
                    ShtrihSettings = JsonConvert.SerializeObject(global::Fiscal.Shtrih.Data.ShtrihSettings.GetDefaultSettings()),
                    PrinterDriver = oldSettings?.PrinterDriver ?? PrinterDriver.Atol,
                    PrinterName = Guid.NewGuid().ToString(),
                    UcsPaymentOn = oldSettings?.UcsPaymentOn ?? false,
                    UcsSettingsSerialized = oldSettings?.UcsSettingsSerialized ?? string.Empty,
                    ShowHiddenPriceElementsOn = false,
                    ToggleTextSearchOn = true,
                    CurrentTheme = AppThemeEnum.Red,
                    ProductsViewMode = ProductsViewMode.WithImages,
                    AdditionalPaymentTypes = new AdditionalPaymentType[0],
                    IsFirstStart = true,
                    StartOnStartup = false,
                    StartWithFullscreen = false,
                    ShowExternalPaymentNotice = true,
                    PrintBarcodesOnCheck = (oldSettings?.PrintBarcodesOnCheck ?? false),
                    CheckCommentEnabled = true,
                    PhoneTabletModeOn = (oldSettings?.PhoneTabletModeOn ?? false),
                    ShowSellerInfo = true,
                    Atol10Settings = oldSettings?.Atol10Settings,
                    ThumbnailItemsCount = ThumbnailItemsCount.Auto,
                    LeftHandedMode = true,
                    DiscountInsideProductPrice = oldSettings?.DiscountInsideProductPrice ?? true,
                    VikiPrintSettings = oldSettings?.VikiPrintSettings,
                    CheckViewType = CheckViewType.Default
                };

                // Runs for both loaded and freshly built settings, so its result is what Get
                // returns.
                _settings = await _applicationSettingsPrepareService.PrepareApplicationSettings(_settings).ConfigureAwait(false);
            }
        }

        public ApplicationSettings Get()
        {
            // Returns the cached reference itself, read under _lock.
            return _lock.Lock(() => _settings);
        }

        public void Modify(Action<ApplicationSettings> modificator)
        {
            _lock.Lock(() =>
            {
                // The modificator works on the result of Copy and is stored only after it returns.
                // If it throws, _settings keeps its old value and nothing is written.
                var settings = _settings.Copy();
                modificator(settings);
                _settings = settings;

                // Deleting every row and then inserting one keeps the table at exactly one row,
                // which is what Init's FirstOrDefaultAsync expects. The in-memory value is updated
                // before this write is started.
                _database.DatabaseConnection.RunInTransactionAsync(connection =>
                {
                    connection.DeleteAll<ApplicationSettings>();
                    connection.Insert(settings);
                });
            });
        }

        public void SaveFiscalSetting(Action<CommonFiscalSettings> modificator)
        {
            _lock.Lock(() =>
            {
                // Reads the current file, if any, so that the modificator changes the saved fiscal
                // settings and not a fresh object.
                var serializedFiscalSettings = File.Exists(_appFileSystemService.FiscalSettingsFilePath.ToString())
                    ? File.ReadAllText(_appFileSystemService.FiscalSettingsFilePath.ToString())
                    : null;
                // With no file, the fiscal object is seeded from the cached settings and the
                // ethernet service's COM port. With a file, the file's contents are used as they
                // stand and _settings is ignored.
                var fiscalSetting = serializedFiscalSettings is null
                    ? new CommonFiscalSettings()
                    {
                        Cliche = _settings.Cliche,
                        FfdVersion = _settings.FfdVersion,
                        SberbankPaymentOn = _settings.SberbankPaymentOn,
                        SberbankSettings = _settings.SberbankSettings,
                        TaxNumber = _settings.TaxNumber,
                        PrintReceiptMode = _settings.PrintReceiptMode,
                        PrintBankReceiptMode = _settings.PrintBankReceiptMode,
                        OfdComPortNumber = _ethernetOverUsbService.WindowsAtolEouServiceComPort,
                        CheckPrintingEnabled = _settings.CheckPrintingEnabled,
                        UcsPaymentOn = _settings.UcsPaymentOn,
                        UcsSettings = _settings.UcsSettings,
                        PrintBarcodesOnCheck = _settings.PrintBarcodesOnCheck,
                        PhoneTabletModeOn = _settings.PhoneTabletModeOn,
                        Atol10Settings = _settings.Atol10Settings,
                        DiscountInsideProductPrice = _settings.DiscountInsideProductPrice,
                        PrinterDriver = _settings.PrinterDriver,
                        VikiPrintSettings = _settings.VikiPrintSettings,
                    }
                    : JsonConvert.DeserializeObject<CommonFiscalSettings>(serializedFiscalSettings);

                modificator(fiscalSetting);
                // Rewrites the whole file with the modified object, creating it if it was absent.
                File.WriteAllText(_appFileSystemService.FiscalSettingsFilePath.ToString(),
                    JsonConvert.SerializeObject(fiscalSetting));
            });
        }
    }
}
