/*
 * Wraps a lazily created fiscal device service for the point-of-sale app. It turns the device's
 * coded results into Result values and adds demo-mode shortcuts, bank close-day handling and
 * receipt building. Sale data flows through ConvertSaleToFiscalCheck, which assembles positions
 * from sale items and their marked and excisable components plus a list of payments, into the
 * device's sale or refund receipt calls. Scanner input arrives either from the device's
 * BarcodeScanned event, hooked by UpdateScannerConnectionIfNeeded, or from USBScannerInput; it is
 * parsed and dispatched to registered handlers in priority order. Settings properties forward to
 * the fiscal settings repository or application settings, and Dispose releases the event and
 * settings subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Fiscal;
using Fiscal.Data;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Resources.Strings;
using PilotNt;
using Ucs;
using Payment = Fiscal.Data.Payment;
using PaymentType = Fiscal.Data.PaymentType;

namespace Cydevel.Core.Features.Fiscal
{
    /// <summary>
    /// Every device call goes through _fiscalService.Value, so the device service is created on
    /// first use rather than at construction. Results follow one pattern throughout: ResultCode.Ok
    /// becomes success. In the print methods ResultCode.Warning becomes a success carrying
    /// PrintCheckResult.OverSession. Any other code fails with the device's description.
    /// </summary>
    internal sealed class CydevelFiscalService: ICydevelFiscalService, IDisposable
    {
        private readonly ISberbankPaymentService _sberbankPaymentService;
        private readonly AccountContext _accountContext;
        private readonly IAppDeviceService _appDeviceService;
        private readonly IPriceList _priceList;
        private readonly IApplicationSettingsService _applicationSettingsService;
        private readonly IEthernetOverUsbService _ethernetOverUsbService;
        /// <summary>
        /// Lazy, so constructing this class does not create the device service; Dispose checks
        /// IsValueCreated so that it never creates the service only to detach from it.
        /// </summary>
        private readonly Lazy<IFiscalService> _fiscalService;
        private readonly IUserService _userService;
        private readonly TenantContext _tenantContext;
        private readonly IFiscalSettingsRepository _fiscalSettingsRepository;
        /// <summary>
        /// Also lazy, and only read by ReportZ when UCS payment is switched on in the user's
        /// application settings.
        /// </summary>
        private readonly Lazy<IUcsService> _ucsService;
        /// <summary>
        /// Holds the two settings subscriptions made in the constructor so that Dispose can release
        /// them together.
        /// </summary>
        private readonly Disposable _ctorDisposable = new Disposable();
        /// <summary>
        /// Registered barcode handlers paired with their priorities. Every access locks on this
        /// list itself, and dispatch works on a copy taken under that lock.
        /// </summary>
        private readonly List<Tuple<EventHandler<BarcodeArgs>, FiscalBarcodeHandlerPriority>> _barcodeScannedHandlers = new List<Tuple<EventHandler<BarcodeArgs>, FiscalBarcodeHandlerPriority>>();
        /// <summary>
        /// Matches any run of Cyrillic letters in the ranges а-я and А-Я, and a match sends the
        /// marking code through RuMarkingCodeToEnSymbols. ё and Ё lie outside these ranges, so a
        /// code whose only Cyrillic letters are those is not converted.
        /// </summary>
        private Regex rusRegex = new Regex("[а-яА-Я]+");

        /// <summary>
        /// Each dependency is required, and a null one throws ArgumentNullException naming it
        /// before any subscription is made.
        /// </summary>
        public CydevelFiscalService(
            Lazy<IFiscalService> fiscalService,
            IUserService userService,
            IFiscalSettingsRepository fiscalSettingsRepository,
            IAppDeviceService appDeviceService,
            IPriceList priceList,
            IApplicationSettingsService applicationSettingsService,
            IEthernetOverUsbService ethernetOverUsbService,
            ISberbankPaymentService sberbankPaymentService,
            AccountContext accountContext,
            Lazy<IUcsService> ucsService,
            TenantContext tenantContext)
        {
            _sberbankPaymentService = sberbankPaymentService ?? throw new ArgumentNullException(nameof(sberbankPaymentService));
            _accountContext = accountContext ?? throw new ArgumentNullException(nameof(accountContext));
            _ucsService = ucsService ?? throw new ArgumentNullException(nameof(ucsService));
            _tenantContext = tenantContext ?? throw new ArgumentNullException(nameof(tenantContext));
            _appDeviceService = appDeviceService ?? throw new ArgumentNullException(nameof(appDeviceService));
            _priceList = priceList ?? throw new ArgumentNullException(nameof(priceList));
            _applicationSettingsService = applicationSettingsService ?? throw new ArgumentNullException(nameof(applicationSettingsService));
            _ethernetOverUsbService = ethernetOverUsbService ?? throw new ArgumentNullException(nameof(ethernetOverUsbService));
            _fiscalService = fiscalService ?? throw new ArgumentNullException(nameof(fiscalService));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _fiscalSettingsRepository = fiscalSettingsRepository ?? throw new ArgumentNullException(nameof(fiscalSettingsRepository));
            // Re-raises the settings stream as a plain event with EventArgs.Empty and ties the
            // subscription to _ctorDisposable. The event carries no value, so listeners must read
            // BarcodeScannerEnabled again.
            _applicationSettingsService.BarcodeScannerEnabledChanged.Subscribe(_ => BarcodeScannerEnabledChanged?.Invoke(this, EventArgs.Empty)).AttachTo(_ctorDisposable);
            _applicationSettingsService.CheckPrintingEnabledChanged.Subscribe(_ => CheckPrintingEnabledChanged?.Invoke(this, EventArgs.Empty)).AttachTo(_ctorDisposable);
        }

        /// <summary>
        /// Detaches from the device event only when the lazy service already exists, because
        /// reading Value here would otherwise create it. It then releases the settings
        /// subscriptions.
        /// </summary>
        public void Dispose()
        {
            if (_fiscalService.IsValueCreated)
                _fiscalService.Value.BarcodeScanned -= FiscalServiceOnBarcodeScanned;
            _ctorDisposable.Dispose();
        }

        /// <summary>
        /// Handler for the device's scanner event, attached in UpdateScannerConnectionIfNeeded.
        /// Scans are dropped while the scanner setting is off, and the device's Handled flag is
        /// carried into BarcodeArgs.
        /// </summary>
        private void FiscalServiceOnBarcodeScanned(object sender, BarcodeScannedArgs barcodeScannedArgs)
        {
            if(!BarcodeScannerEnabled)
                return;

            // The current account's tenant selects the weight-barcode prefixes. When the tenant
            // has no entry, TryGetValue leaves prefixes at its default, null, and that is what
            // Barcode.Parse receives.
            Config.WeightBarcodePrefixes.TryGetValue(_accountContext.Account.AccountId.Tenant, out var prefixes);
            var barcode = Barcode.Parse(barcodeScannedArgs.Barcode, prefixes);
            OnBarcodeScanned(new BarcodeArgs(barcode, barcodeScannedArgs.Handled));
        }

        /// <summary>
        /// Inserts at the front, so before sorting the newest registration comes first. The same
        /// handler can be added more than once and then runs once per registration.
        /// </summary>
        public void AddBarcodeScannedHandler(EventHandler<BarcodeArgs> handler, FiscalBarcodeHandlerPriority priority)
        {
            lock (_barcodeScannedHandlers)
                _barcodeScannedHandlers.Insert(0, Tuple.Create(handler, priority));
        }

        /// <summary>
        /// Removes only the first match, which is the most recently added entry for that handler
        /// because registration inserts at index 0. Removing a handler that is not registered does
        /// nothing.
        /// </summary>
        public void RemoveBarcodeScannedHandler(EventHandler<BarcodeArgs> handler)
        {
            lock (_barcodeScannedHandlers)
            {
                var index = _barcodeScannedHandlers.FindIndex(t => t.Item1 == handler);
                if (index >= 0)
                    _barcodeScannedHandlers.RemoveAt(index);
            }
        }

        /// <summary>
        /// Copies the list under the lock and invokes outside it. A handler may therefore add or
        /// remove handlers during dispatch without changing the round already in progress.
        /// </summary>
        private void OnBarcodeScanned(BarcodeArgs e)
        {
            List<Tuple<EventHandler<BarcodeArgs>, FiscalBarcodeHandlerPriority>> handlers;
            lock (_barcodeScannedHandlers)
                handlers = _barcodeScannedHandlers.ToList();
            // Orders by priority cast to int, highest first: priorities 2, 0, 1 run as 2, 1, 0.
            // List.Sort is not stable, so handlers of equal priority have no guaranteed order. The
            // loop never stops early, and every handler receives the same BarcodeArgs instance.
            handlers.Sort((a, b) => ((int)b.Item2).CompareTo(((int)a.Item2)));
            foreach (var handler in handlers)
                handler.Item1?.Invoke(this, e);
        }

        /// <summary>
        /// In demo mode nothing reaches the device. Otherwise each acquiring integration that is
        /// switched on (Sberbank first, then UCS) reads the fiscal status. Only when a session is
        /// open does it run the terminal's close-day and print any non-blank slip text. A failed
        /// status read returns that failure and no Z report is made. A failed close-day or slip
        /// print does not stop the Z report.
        /// </summary>
        public async Task<Result> ReportZ(bool needPrint)
        {
            if (_accountContext.IsDemoMode)
                return Result.Ok();

            if (_userService.ApplicationSettings.SberbankPaymentOn)
            {
                // The status is read separately in each acquiring branch, so with both
                // integrations on the device is queried twice.
                var fiscalStatusResult = await _fiscalService.Value.GetStatus().ConfigureAwait(false);
                if (fiscalStatusResult.Code != ResultCode.Ok)
                    return Result.Fail(fiscalStatusResult.Description);

                if (fiscalStatusResult.Value.SessionOpened)
                {
                    // The slip result is not checked here. PrintPaymentSlip itself skips printing
                    // in demo mode or in OnlyAcquiring bank receipt mode.
                    var pilotCloseDay = await _sberbankPaymentService.CloseDay();
                    if (pilotCloseDay.Success && !string.IsNullOrWhiteSpace(pilotCloseDay.Result))
                        await PrintPaymentSlip(pilotCloseDay.Result);
                }
            }

            if (_userService.ApplicationSettings.UcsPaymentOn)
            {
                var fiscalStatusResult = await _fiscalService.Value.GetStatus().ConfigureAwait(false);
                if (fiscalStatusResult.Code != ResultCode.Ok)
                    return Result.Fail(fiscalStatusResult.Description);

                if (fiscalStatusResult.Value.SessionOpened)
                {
                    // Same rule as the Sberbank branch, so with both switched on one Z report can
                    // print two close-day slips before the report itself.
                    var ucsCloseDay = await _ucsService.Value.CloseDay();
                    if (ucsCloseDay.Success && !string.IsNullOrWhiteSpace(ucsCloseDay.Result))
                        await PrintPaymentSlip(ucsCloseDay.Result);
                }
            }

            // Issued under the current user's fiscal name, with needPrint passed straight to the
            // device; only ResultCode.Ok counts as success.
            var result = await _fiscalService.Value.ReportZ(_userService.User.GetFiscalName(), needPrint).ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok() : Result.Fail(result.Description);
        }

        /// <summary>
        /// The X report, OFD test and session opening all pass the current user's fiscal name and
        /// map only ResultCode.Ok to success. Unlike ReportZ, they have no demo-mode check.
        /// </summary>
        public async Task<Result> ReportX()
        {
            var result = await _fiscalService.Value.ReportX(_userService.User.GetFiscalName()).ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok() : Result.Fail(result.Description);
        }

        public async Task<Result> ReportOfdTest()
        {
            var result = await _fiscalService.Value.ReportOfdTest(_userService.User.GetFiscalName()).ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok() : Result.Fail(result.Description);
        }

        public async Task<Result> OpenSession(bool needPrint)
        {
            var result = await _fiscalService.Value.OpenSession(_userService.User.GetFiscalName(), needPrint).ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok() : Result.Fail(result.Description);
        }

        /// <summary>
        /// Any code other than Ok, including Warning, is a failure here, unlike the print methods,
        /// which treat Warning as success.
        /// </summary>
        public async Task<Result> CancelCheck()
        {
            var result = await _fiscalService.Value.CancelCheck().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok() : Result.Fail(result.Description);
        }

        /// <summary>
        /// The setter first updates the live Ethernet-over-USB service, then stores the value
        /// through SaveOfdComPort; the getter reads only the service.
        /// </summary>
        public int WindowsAtolEouServiceComPort
        {
            get => _ethernetOverUsbService.WindowsAtolEouServiceComPort;
            set
            {
                _ethernetOverUsbService.WindowsAtolEouServiceComPort = value;
                _applicationSettingsService.SaveOfdComPort(value);
            }
        }

        public async Task<Result> OpenMoneyBoxDrawer()
        {
            var result = await _fiscalService.Value.OpenMoneyBoxDrawer().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok() : Result.Fail(result.Description);
        }

        /// <summary>
        /// Unlike the print methods, demo mode here is a failure carrying the localized
        /// settings_locked_in_demo_mode text, so callers never receive an invented cash total.
        /// </summary>
        public async Task<Result<decimal>> GetMoneyBoxSumm()
        {
            if (_accountContext.IsDemoMode)
                return Result.Fail<decimal>(CommonResources.settings_locked_in_demo_mode);

            var result = await _fiscalService.Value.GetMoneyBoxSumm().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Value) : Result.Fail<decimal>(result.Description);
        }

        /// <summary>
        /// The Wi-Fi and OFD list getters return the device value unchanged on Ok and otherwise
        /// fail with the device's description.
        /// </summary>
        public async Task<Result<string[]>> GetWifiModes()
        {
            var result = await _fiscalService.Value.GetWifiModes().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Value) : Result.Fail<string[]>(result.Description);
        }

        public async Task<Result<string[]>> GetWifiChannelNumbers()
        {
            var result = await _fiscalService.Value.GetWifiChannelNumbers().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Value) : Result.Fail<string[]>(result.Description);
        }

        public async Task<Result<string[]>> GetWifiCryptTypes()
        {
            var result = await _fiscalService.Value.GetWifiCryptTypes().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Value) : Result.Fail<string[]>(result.Description);
        }

        public async Task<Result<string[]>> GetOfdChannels()
        {
            var result = await _fiscalService.Value.GetOfdChannels().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Value) : Result.Fail<string[]>(result.Description);
        }

        public async Task<Result<string>> GetWifiNetworkName()
        {
            var result = await _fiscalService.Value.GetWifiNetworkName().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Value) : Result.Fail<string>(result.Description);
        }

        public async Task<Result<string>> GetWifiNetworkPassword()
        {
            var result = await _fiscalService.Value.GetWifiNetworkPassword().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Value) : Result.Fail<string>(result.Description);
        }

        /// <summary>
        /// On success the device's description becomes the success value, so callers can show
        /// whatever text the device reported; a failure carries the same description.
        /// </summary>
        public async Task<Result> SetWifiNetworkName(string name)
        {
            var result = await _fiscalService.Value.SetWifiNetworkName(name).ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Description) : Result.Fail<string>(result.Description);
        }

        public async Task<Result> SetWifiNetworkPassword(string password)
        {
            var result = await _fiscalService.Value.SetWifiNetworkPassword(password).ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Description) : Result.Fail<string>(result.Description);
        }

        public async Task<Result<int>> GetWifiMode()
        {
            var result = await _fiscalService.Value.GetWifiMode().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Value) : Result.Fail<int>(result.Description);
        }

        /// <summary>
        /// The number is forwarded as given; this layer does no range check on it. The same holds
        /// for the channel, crypt type and OFD channel setters below.
        /// </summary>
        public async Task<Result> SetWifiMode(int number)
        {
            var result = await _fiscalService.Value.SetWifiMode(number).ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Description) : Result.Fail<string>(result.Description);
        }

        public async Task<Result<int>> GetWifiChannelNumber()
        {
            var result = await _fiscalService.Value.GetWifiChannelNumber().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Value) : Result.Fail<int>(result.Description);
        }

        public async Task<Result> SetWifiChannelNumber(int number)
        {
            var result = await _fiscalService.Value.SetWifiChannelNumber(number).ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Description) : Result.Fail<string>(result.Description);
        }

        public async Task<Result<int>> GetWifiCryptType()
        {
            var result = await _fiscalService.Value.GetWifiCryptType().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Value) : Result.Fail<int>(result.Description);
        }

        public async Task<Result> SetWifiCryptType(int number)
        {
            var result = await _fiscalService.Value.SetWifiCryptType(number).ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Description) : Result.Fail<string>(result.Description);
        }

        public async Task<Result<int>> GetOfdChannel()
        {
            var result = await _fiscalService.Value.GetOfdChannel().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Value) : Result.Fail<int>(result.Description);
        }

        public async Task<Result> SetOfdChannel(int number)
        {
            var result = await _fiscalService.Value.SetOfdChannel(number).ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Description) : Result.Fail<string>(result.Description);
        }

        /// <summary>
        /// A plain status read. ReportZ makes this same device call before closing bank days, and a
        /// caller can use it to check whether a session is open.
        /// </summary>
        public async Task<Result<Status>> GetStatus()
        {
            var result = await _fiscalService.Value.GetStatus().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Value) : Result.Fail<Status>(result.Description);
        }

        /// <summary>
        /// Reads the live application setting on each access, and both scanner paths check it
        /// before parsing anything.
        /// </summary>
        public bool BarcodeScannerEnabled => _applicationSettingsService.ApplicationSettings.BarcodeScannerEnabled;
        public event EventHandler BarcodeScannerEnabledChanged;

        /// <summary>
        /// Listeners hear about the change through BarcodeScannerEnabledChanged, which forwards the
        /// settings service's own change stream.
        /// </summary>
        public void SetBarcodeScannerEnabled(bool enabled)
            => _applicationSettingsService.SetBarcodeScannerEnabled(enabled);

        /// <summary>
        /// Input from a USB scanner bypasses the device event but follows the same path as
        /// FiscalServiceOnBarcodeScanned: it is dropped when scanning is off, parsed with the
        /// tenant's weight prefixes and dispatched by priority. Handled always starts as false
        /// here.
        /// </summary>
        public void USBScannerInput(string barcode)
        {
            if(!BarcodeScannerEnabled)
                return;

            Config.WeightBarcodePrefixes.TryGetValue(_accountContext.Account.AccountId.Tenant, out var prefixes);
            OnBarcodeScanned(new BarcodeArgs(Barcode.Parse(barcode, prefixes), false));
        }

        public async Task<Result> TestConnection()
        {
            var result = await _fiscalService.Value.TestConnection().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok() : Result.Fail(result.Description);
        }

        /// <summary>
        /// The amount is passed unchanged, with no sign or zero check at this layer; CashOutcome
        /// below does the same for withdrawals.
        /// </summary>
        public async Task<Result> CashIncome(decimal summ)
        {
            var result = await _fiscalService.Value.CashIncome(summ).ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok() : Result.Fail(result.Description);
        }

        public async Task<Result> CashOutcome(decimal summ)
        {
            var result = await _fiscalService.Value.CashOutcome(summ).ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok() : Result.Fail(result.Description);
        }

        /// <summary>
        /// Registration and correction of registration take the same data type and differ only in
        /// the device call they make.
        /// </summary>
        public async Task<Result> FiscalModeRegister(FiscalRegistrationData fiscalRegistrationData)
        {
            var result = await _fiscalService.Value.FiscalModeRegister(fiscalRegistrationData).ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok() : Result.Fail(result.Description);
        }

        public async Task<Result> FiscalModeCorrectRegistration(FiscalRegistrationData fiscalRegistrationData)
        {
            var result = await _fiscalService.Value.FiscalModeCorrectRegistration(fiscalRegistrationData).ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok() : Result.Fail(result.Description);
        }

        /// <summary>
        /// Returns Ok without printing in demo mode or when bank receipts are set to OnlyAcquiring.
        /// Otherwise Ok maps to PrintCheckResult.Ok, Warning to a success with OverSession, and any
        /// other code to failure.
        /// </summary>
        public async Task<Result<PrintCheckResult>> PrintPaymentSlip(string check)
        {
            if (_accountContext.IsDemoMode || _fiscalSettingsRepository.PrintBankReceiptMode == PrintBankReceiptMode.OnlyAcquiring)
                return Result.Ok(PrintCheckResult.Ok);

            var result = await _fiscalService.Value.PrintPaymentSlip(check).ConfigureAwait(false);
            return result.Code == ResultCode.Ok ?
                Result.Ok(PrintCheckResult.Ok) :
                (result.Code == ResultCode.Warning ?
                     Result.Ok(PrintCheckResult.OverSession) :
                     Result.Fail<PrintCheckResult>(result.Description));
        }

        /// <summary>
        /// Prints the title as a left-aligned line and, only when that returned Ok, the quantity
        /// and unit as a right-aligned line. If the left line returns Warning, the right line is
        /// skipped, yet the result is still a success with OverSession.
        /// </summary>
        public async Task<Result<PrintCheckResult>> PrintProductInfo(Product product)
        {
            if (_accountContext.IsDemoMode)
                return Result.Ok(PrintCheckResult.Ok);
            
            var leftResult = await _fiscalService.Value.PrintLeftString(product.Title).ConfigureAwait(false);
            if (leftResult.Code == ResultCode.Ok)
            {
                // The count is the product amount taken through the price-list unit's
                // BaseToUnitRatio and formatted by GetFormatCount, followed by a space and the
                // product's unit title.
                var rightString = ValuesConverter.GetFormatCount(product.Amount(product.UnitForPriceListScreen.BaseToUnitRatio), false) + " " + product.UnitTitle;
                var rightResult = await _fiscalService.Value.PrintRightString(rightString).ConfigureAwait(false);
                return rightResult.Code == ResultCode.Ok ?
                    Result.Ok(PrintCheckResult.Ok) :
                    (rightResult.Code == ResultCode.Warning ?
                         Result.Ok(PrintCheckResult.OverSession) :
                         Result.Fail<PrintCheckResult>(rightResult.Description));
            }
            return leftResult.Code == ResultCode.Warning ?
                       Result.Ok(PrintCheckResult.OverSession) :
                       Result.Fail<PrintCheckResult>(leftResult.Description);
        }

        /// <summary>
        /// Same left-then-right layout as PrintProductInfo for a statistics row. The right text
        /// holds the total amount and its unit title.
        /// </summary>
        public async Task<Result<PrintCheckResult>> PrintStatisticsProduct(StatisticProduct product, bool printMoney)
        {
            if (_accountContext.IsDemoMode)
                return Result.Ok(PrintCheckResult.Ok);

            var leftResult = await _fiscalService.Value.PrintLeftString(product.Data.Title).ConfigureAwait(false);
            if (leftResult.Code == ResultCode.Ok)
            {
                var rightString = ValuesConverter.GetFormatCount(product.Amount.Total, false) + " " + product.Amount.UnitTitle;
                // When printMoney is set, a newline puts the money total and the tenant's short
                // currency word below the amount within the same right-aligned text.
                if (printMoney)
                    rightString += "\n" + ValuesConverter.GetFormatPrice(product.Money.Total, false) + " " + _tenantContext.Tenant.GetCurrencyShortWord();
                var rightResult = await _fiscalService.Value.PrintRightString(rightString).ConfigureAwait(false);
                return rightResult.Code == ResultCode.Ok ?
                           Result.Ok(PrintCheckResult.Ok) :
                           (rightResult.Code == ResultCode.Warning ?
                                Result.Ok(PrintCheckResult.OverSession) :
                                Result.Fail<PrintCheckResult>(rightResult.Description));
            }
            return leftResult.Code == ResultCode.Warning ?
                       Result.Ok(PrintCheckResult.OverSession) :
                       Result.Fail<PrintCheckResult>(leftResult.Description);
        }

        /// <summary>
        /// Generic label and value pair on the same left-then-right pattern, with the same Warning
        /// handling; the value is printed as given.
        /// </summary>
        public async Task<Result<PrintCheckResult>> PrintParameterWithValue(string parameter, string value)
        {
            if (_accountContext.IsDemoMode)
                return Result.Ok(PrintCheckResult.Ok);

            var leftResult = await _fiscalService.Value.PrintLeftString(parameter).ConfigureAwait(false);
            if (leftResult.Code == ResultCode.Ok)
            {
                var rightResult = await _fiscalService.Value.PrintRightString(value).ConfigureAwait(false);
                return rightResult.Code == ResultCode.Ok ?
                    Result.Ok(PrintCheckResult.Ok) :
                    (rightResult.Code == ResultCode.Warning ?
                         Result.Ok(PrintCheckResult.OverSession) :
                         Result.Fail<PrintCheckResult>(rightResult.Description));
            }
            return leftResult.Code == ResultCode.Warning ?
                       Result.Ok(PrintCheckResult.OverSession) :
                       Result.Fail<PrintCheckResult>(leftResult.Description);
        }

        /// <summary>
        /// Demo mode succeeds without touching the device; otherwise a full cut is requested and
        /// only Ok counts as success.
        /// </summary>
        public async Task<Result> CutCheck()
        {
            if (_accountContext.IsDemoMode)
                return Result.Ok();
            
            var result = await _fiscalService.Value.FullCutCheck().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok() : Result.Fail(result.Description);
        }

        /// <summary>
        /// The OFD queue getters and the date getters below pass the device's values through
        /// unchanged, including DateTime values, without any time-zone adjustment here.
        /// </summary>
        public async Task<Result<int>> GetOfdUnsentCount()
        {
            var result = await _fiscalService.Value.GetOfdUnsentCount().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Value) : Result.Fail<int>(result.Description);
        }

        public async Task<Result<DateTime>> GetOfdFirstUnsentDate()
        {
            var result = await _fiscalService.Value.GetOfdFirstUnsentDate().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Value) : Result.Fail<DateTime>(result.Description);
        }

        public async Task<Result<DateTime>> GetShiftExpiredTime()
        {
            var result = await _fiscalService.Value.GetShiftExpiredTime().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Value) : Result.Fail<DateTime>(result.Description);
        }

        public async Task<Result<DateTime>> GetFnExpirationDate()
        {
            var result = await _fiscalService.Value.GetFnExpirationDate().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Value) : Result.Fail<DateTime>(result.Description);
        }

        /// <summary>
        /// The Atol10 getters supply option lists for the connection settings and pass the device's
        /// arrays through unchanged.
        /// </summary>
        public async Task<Result<Atol10SettingsElement[]>> GetAtol10Models()
        {
            var result = await _fiscalService.Value.GetAtol10Models().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Value) : Result.Fail<Atol10SettingsElement[]>(result.Description);
        }

        public async Task<Result<Atol10SettingsElement[]>> GetAtol10BaudRates()
        {
            var result = await _fiscalService.Value.GetAtol10BaudRates().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Value) : Result.Fail<Atol10SettingsElement[]>(result.Description);
        }

        public async Task<Result<Atol10SettingsElement[]>> GetAtol10Ports()
        {
            var result = await _fiscalService.Value.GetAtol10Ports().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Value) : Result.Fail<Atol10SettingsElement[]>(result.Description);
        }

        public async Task<Result<Atol10SettingsElement[]>> GetAtol10OfdChannels()
        {
            var result = await _fiscalService.Value.GetAtol10OfdChannels().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Value) : Result.Fail<Atol10SettingsElement[]>(result.Description);
        }

        public async Task<Result<Atol10SettingsElement[]>> GetAtol10Bits()
        {
            var result = await _fiscalService.Value.GetAtol10Bits().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Value) : Result.Fail<Atol10SettingsElement[]>(result.Description);
        }

        public async Task<Result<Atol10SettingsElement[]>> GetAtol10StopBits()
        {
            var result = await _fiscalService.Value.GetAtol10StopBits().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Value) : Result.Fail<Atol10SettingsElement[]>(result.Description);
        }

        public async Task<Result<Atol10SettingsElement[]>> GetAtol10Parities()
        {
            var result = await _fiscalService.Value.GetAtol10Parities().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok(result.Value) : Result.Fail<Atol10SettingsElement[]>(result.Description);
        }

        public async Task<Result> FiscalModeCloseArchive()
        {
            var result = await _fiscalService.Value.FiscalModeCloseArchive().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok() : Result.Fail(result.Description);
        }

        /// <summary>
        /// A stored value is used only when it is not blank. A null, empty or whitespace value
        /// falls back to the device service's default, which creates the lazy service. Storing
        /// whitespace therefore behaves like clearing the setting.
        /// </summary>
        public string Atol10ConnectSettings
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_fiscalSettingsRepository.Atol10ConnectSettings))
                    return _fiscalSettingsRepository.Atol10ConnectSettings;
                return _fiscalService.Value.GetDefaultAtolConnectSettings();
            }
            set => _fiscalSettingsRepository.Atol10ConnectSettings = value;
        }

        /// <summary>
        /// Same stored-or-default rule as Atol10ConnectSettings, using the VikiPrint default.
        /// </summary>
        public string VikiPrintConnectSettings
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_fiscalSettingsRepository.VikiPrintConnectSettings))
                    return _fiscalSettingsRepository.VikiPrintConnectSettings;
                return _fiscalService.Value.GetDefaultVikiPrintConnectSettings();
            }
            set => _fiscalSettingsRepository.VikiPrintConnectSettings = value;
        }

        /// <summary>
        /// Returns success without doing anything when check printing is off. Otherwise it makes
        /// sure FiscalServiceOnBarcodeScanned is attached exactly once and asks the device to
        /// refresh its scanner connection.
        /// </summary>
        public async Task<Result> UpdateScannerConnectionIfNeeded()
        {
            if (!CheckPrintingEnabled)
                return Result.Ok();

            lock (this)
            {
                // Detaching before attaching keeps repeated calls from stacking duplicate
                // subscriptions, since removing an absent handler does nothing. The lock keeps two
                // callers from interleaving the pair.
                _fiscalService.Value.BarcodeScanned -= FiscalServiceOnBarcodeScanned;
                _fiscalService.Value.BarcodeScanned += FiscalServiceOnBarcodeScanned;
            }

            var result = await _fiscalService.Value.UpdateScannerConnection().ConfigureAwait(false);
            return result.Code == ResultCode.Ok ? Result.Ok() : Result.Fail(result.Description);
        }

        /// <summary>
        /// Multipos and Modulkassa devices always count as printing checks; on other device types
        /// the application setting decides.
        /// </summary>
        public bool CheckPrintingEnabled => _appDeviceService.DeviceType == DeviceType.Multipos ||
                                            _appDeviceService.DeviceType == DeviceType.Modulkassa ||
                                            _applicationSettingsService.ApplicationSettings.CheckPrintingEnabled;

        public string ShtrihConnectSettings
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_fiscalSettingsRepository.ShtrihConnectSettings))
                    return _fiscalSettingsRepository.ShtrihConnectSettings;
                return _fiscalService.Value.GetDefaultShtrihConnectSettings();
            }
            set => _fiscalSettingsRepository.ShtrihConnectSettings = value;
        }

        /// <summary>
        /// Read once for every receipt position built below, so a change here affects the next
        /// receipt conversion.
        /// </summary>
        public global::Fiscal.Data.TaxNumber TaxNumber
        {
            get => _fiscalSettingsRepository.TaxNumber;
            set => _fiscalSettingsRepository.TaxNumber = value;
        }

        /// <summary>
        /// These receipt settings are stored in the fiscal settings repository, and this class only
        /// forwards reads and writes to it.
        /// </summary>
        public global::Fiscal.PrintReceiptMode PrintReceiptMode
        {
            get => _fiscalSettingsRepository.PrintReceiptMode;
            set => _fiscalSettingsRepository.PrintReceiptMode = value;
        }

        /// <summary>
        /// OnlyAcquiring makes PrintPaymentSlip skip printing bank slips, including the close-day
        /// slips of ReportZ.
        /// </summary>
        public global::Fiscal.PrintBankReceiptMode PrintBankReceiptMode
        {
            get => _fiscalSettingsRepository.PrintBankReceiptMode;
            set => _fiscalSettingsRepository.PrintBankReceiptMode = value;
        }

        public bool PrintDocumentOnOpenSession
        {
            get => _fiscalSettingsRepository.PrintDocumentOnOpenSession;
            set => _fiscalSettingsRepository.PrintDocumentOnOpenSession = value;
        }

        public Cliche Cliche
        {
            get => _fiscalSettingsRepository.Cliche;
            set => _fiscalSettingsRepository.Cliche = value;
        }

        public global::Fiscal.PrinterDriver PrinterDriver
        {
            get => _fiscalSettingsRepository.PrinterDriver;
            set => _fiscalSettingsRepository.PrinterDriver = value;
        }

        /// <summary>
        /// Raised through the constructor's subscription to the settings service's
        /// CheckPrintingEnabledChanged stream.
        /// </summary>
        public event EventHandler CheckPrintingEnabledChanged;
        public void SetCheckPrintingEnabled(bool enabled)
            => _applicationSettingsService.SetCheckPrintingEnabled(enabled);

        /// <summary>
        /// Demo mode returns Ok without building or printing anything. cashPayment, not
        /// sale.Payment.Cash, is the cash amount put on the receipt, and GetPayments records the
        /// difference between them. The discount-inside-price setting and needPrint go to the
        /// device unchanged.
        /// </summary>
        public async Task<Result<PrintCheckResult>> PrintSaleCheck(IReadOnlySale sale, decimal cashPayment, bool needPrint)
        {
            if (_accountContext.IsDemoMode)
                return Result.Ok(PrintCheckResult.Ok);

            // The receipt is built on its own task and awaited before anything is sent to the
            // device.
            var check = await ConvertSaleToFiscalCheck(sale, cashPayment).ConfigureAwait(false);
            var result = await _fiscalService.Value.PrintSaleReceipt(check, false, _userService.ApplicationSettings.DiscountInsideProductPrice, needPrint).ConfigureAwait(false);
            return result.Code == ResultCode.Ok ?
                       Result.Ok(PrintCheckResult.Ok) :
                       (result.Code == ResultCode.Warning ?
                            Result.Ok(PrintCheckResult.OverSession) :
                            Result.Fail<PrintCheckResult>(result.Description));
        }

        /// <summary>
        /// Correction receipts are passed through as given, with no demo-mode check and no
        /// conversion.
        /// </summary>
        public async Task<Result<PrintCheckResult>> PrintCorrectionCheck(ReceiptCorrectionData correction, bool needPrint)
        {
            var result = await _fiscalService.Value.CorrectionReceipt(correction, needPrint).ConfigureAwait(false);
            return result.Code == ResultCode.Ok ?
                       Result.Ok(PrintCheckResult.Ok) :
                       (result.Code == ResultCode.Warning ?
                            Result.Ok(PrintCheckResult.OverSession) :
                            Result.Fail<PrintCheckResult>(result.Description));
        }

        /// <summary>
        /// Passing sale.Payment.Cash as cashPayment makes the cash payment's difference value zero.
        /// saleNumber is also placed on the receipt.
        /// </summary>
        public async Task<Result<PrintCheckResult>> PrintRefundCheck(IReadOnlySale sale, string saleNumber, bool needPrint)
        {
            if (_accountContext.IsDemoMode)
                return Result.Ok(PrintCheckResult.Ok);

            var check = await ConvertSaleToFiscalCheck(sale, sale.Payment.Cash, saleNumber).ConfigureAwait(false);
            var result = await _fiscalService.Value.PrintRefundReceipt(check, false, _userService.ApplicationSettings.DiscountInsideProductPrice, needPrint).ConfigureAwait(false);
            return result.Code == ResultCode.Ok ?
                Result.Ok(PrintCheckResult.Ok) :
                (result.Code == ResultCode.Warning ?
                     Result.Ok(PrintCheckResult.OverSession) :
                     Result.Fail<PrintCheckResult>(result.Description));
        }

        /// <summary>
        /// Builds the device receipt on a separate task via Task.Factory.StartNew. Positions come
        /// in this order: one per sale item, then one per marking code of marked components, then
        /// one per unmarked excisable component.
        /// </summary>
        private Task<Receipt> ConvertSaleToFiscalCheck(IReadOnlySale sale, decimal cashPayment, string saleNumber = null) =>
            Task.Factory.StartNew(() =>
            {
                // The absolute discount counts only when sale.Discount is positive, and a positive
                // bonus payment is added to it. An absolute discount of 100 with a bonus of 50
                // gives 150; with neither, the receipt discount stays 0.
                var discount = 0M;
                if (sale.Discount > decimal.Zero)
                    discount += sale.AbsoluteDiscount;
                if (sale.Payment.Bonus > decimal.Zero)
                    discount += sale.Payment.Bonus;

                var positionsList =
                    sale.Items.Select(ConvertSaleItemToFiscalCheckPosition).ToList();

                // SelectMany flattens the per-item lists of component positions into one sequence.
                var markedComponentsList =
                    sale.Items.Select(ConvertMarkedItemComponentsToCheckPositions)
                        .SelectMany(x => x)
                        .ToList();

                var excisableComponentsList =
                    sale.Items.Select(ConvertExcisableItemComponentsToCheckPositions)
                        .SelectMany(x => x)
                        .ToList();

                // Component positions are appended after all the main item positions, not next to
                // their parent item.
                positionsList.AddRange(markedComponentsList);
                positionsList.AddRange(excisableComponentsList);

                // The fifth argument is always an empty string here. Department title and address
                // come from the user's current department, payments are materialized with ToList
                // inside this task, and the sale Id is passed last.
                return new Receipt(
                    positionsList,
                    discount,
                    GetPayments(sale, cashPayment).ToList(),
                    _userService.User.GetFiscalName(),
                    string.Empty,
                    _userService.CurrentDepartment.Title,
                    saleNumber,
                    sale.CustomerEmailOrPhone,
                    _userService.User.FiscalInn,
                    _userService.CurrentDepartment.Address,
                    sale.Id);
            });

        /// <summary>
        /// Yields up to three payments: cash, cashless and one mapped other payment. Amounts within
        /// 0.00001 of zero are skipped, so a sale paid entirely cashless yields only the cashless
        /// entry.
        /// </summary>
        private IEnumerable<Payment> GetPayments(IReadOnlySale sale, decimal cashPayment)
        {
            // The cash entry carries cashPayment and, third, cashPayment minus sale.Payment.Cash.
            // For example, 1000 against a sale cash part of 850 gives 1000 and 150.
            if (Math.Abs(cashPayment) > 0.00001M)
            {
                yield return new Payment(
                    PaymentType.Cash,
                    cashPayment,
                    cashPayment - sale.Payment.Cash);
            }

            // Cashless and other payments always carry zero as their third value.
            if (Math.Abs(sale.Payment.Cashless) > 0.00001M)
            {
                yield return new Payment(
                    PaymentType.Cashless,
                    sale.Payment.Cashless,       
                    decimal.Zero);
            }

            if (Math.Abs(sale.Payment.Other) > 0.00001M)
            {
                // Only Advance and Credit map to their own fiscal types, FullPrepayment and
                // Credit. Regular, CardToCardTransfer, Other and any unlisted value all become
                // FullRaschet.
                switch (sale.Payment.OtherPaymentType)
                {
                    case OtherPaymentType.Regular:
                        yield return new Payment(
                            PaymentType.FullRaschet,
                            sale.Payment.Other,
                            decimal.Zero);
                        break;
                    case OtherPaymentType.Advance:
                        yield return new Payment(
                            PaymentType.FullPrepayment,
                            sale.Payment.Other,
                            decimal.Zero);
                        break;
                    case OtherPaymentType.Credit:
                        yield return new Payment(
                            PaymentType.Credit,
                            sale.Payment.Other,
                            decimal.Zero);
                        break;
                    case OtherPaymentType.CardToCardTransfer:
                        yield return new Payment(
                            PaymentType.FullRaschet,
                            sale.Payment.Other,
                            decimal.Zero);
                        break;
                    case OtherPaymentType.Other:
                        yield return new Payment(
                            PaymentType.FullRaschet,
                            sale.Payment.Other,
                            decimal.Zero);
                        break;
                    default:
                        yield return new Payment(
                            PaymentType.FullRaschet,
                            sale.Payment.Other,
                            decimal.Zero);
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the main receipt line for a sale item. A present marking code is normalized in
        /// two steps: Cyrillic-layout characters are mapped back first, then a water-marked product
        /// gets a separator inserted. The separator check therefore sees the converted code.
        /// </summary>
        private ReceiptPosition ConvertSaleItemToFiscalCheckPosition(SaleItem saleItem)
        {
            var priceListItem = _priceList.GetPriceListItemByServerId(saleItem.ServerProductId);

            string markingCode = saleItem.MarkingCode;
            if (!string.IsNullOrEmpty(markingCode))
            {
                //Если часть маркировки русская то иконвертируем код маркировки в ее естественный вид
                if (rusRegex.IsMatch(markingCode))
                    markingCode = RuMarkingCodeToEnSymbols(markingCode);

                //Если код маркировки водных ресурсов то вставляем символ разделения
                if (priceListItem.ProductMarkedType == ProductMarkedType.WaterMarked)
                {
                    // Only codes longer than 31 characters that start with "01" and lack the 0x1D
                    // ASCII group separator at index 31 are changed. For example, a 40-character
                    // code becomes 41 characters with 0x1D at index 31. A code that already has it
                    // there is left alone, so a second pass inserts nothing.
                    if (markingCode.Length > 31 && markingCode[0] == '0' && markingCode[1] == '1' && markingCode[31] != 0x1D)
                    {
                        markingCode = markingCode.Insert(31, ((char)0x1D).ToString());
                    }
                }
            }

            // Price per unit, net price and item discount come straight from the sale item, and
            // PrintBarcodesOnCheck decides whether barcodes are printed. Only barcodes with no
            // UnitId are listed, and the measure value comes from the price-list unit whose title
            // matches the sale unit, defaulting to Pcs.
            return new ReceiptPosition(
                saleItem.Amount,
                saleItem.SellPricePerUnit,
                saleItem.NetPrice,
                saleItem.GetItemNameWithUnit(saleItem.UnitTitle),
                saleItem.AbsoluteDiscount,
                TaxNumber,
                saleItem.Barcodes.Where(t => !t.UnitId.HasValue).Select(t => t.Value).ToArray(),
                saleItem.Article,
                markingCode,
                saleItem.IsExcisable,
                _applicationSettingsService.ApplicationSettings.PrintBarcodesOnCheck,
                (int)(priceListItem.Units.FirstOrDefault(t => t.Title == saleItem.UnitTitle)?.ProductMeasureValue ?? ProductMeasureValue.Pcs));
        }

        /// <summary>
        /// Creates one zero-priced receipt position per non-empty marking code of each marked
        /// component, so a component with three codes produces three positions. Empty codes are
        /// skipped individually.
        /// </summary>
        private List<ReceiptPosition> ConvertMarkedItemComponentsToCheckPositions(SaleItem saleItem)
        {
            var res = new List<ReceiptPosition>();

            // A null or empty component list yields no positions.
            if (saleItem.Components == null || saleItem.Components == null ||
                saleItem.Components.Count() == 0)
                return res;

            var markedComponents = saleItem.Components
                                           .Where(t => t.IsMarked && t.MarkingCodes != null && t.MarkingCodes.Count > 0).ToList();

            for (int i = 0; i < markedComponents.Count(); i++)
            {
                for (int j = 0; j < markedComponents[i].MarkingCodes.Count; j++)
                {
                    var markingCode = markedComponents[i].MarkingCodes[j];

                    if (string.IsNullOrEmpty(markingCode))
                        continue;

                    // The price-list item is looked up for each code and supplies the title, the
                    // marked type and the unit measure value.
                    var priceListItem = _priceList.GetPriceListItemByServerId(markedComponents[i].ProductId);

                    //Если часть маркировки русская то иконвертируем код маркировки в ее естественный вид
                    if (rusRegex.IsMatch(markingCode))
                        markingCode = RuMarkingCodeToEnSymbols(markingCode);

                    //Если код маркировки водных ресурсов то вставляем символ разделения
                    if (priceListItem.ProductMarkedType == ProductMarkedType.WaterMarked)
                    {
                        if (markingCode.Length > 31 && markingCode[0] == '0' && markingCode[1] == '1' && markingCode[31] != 0x1D)
                        {
                            markingCode = markingCode.Insert(31, ((char)0x1D).ToString());
                        }
                    }

                    // Quantity rule: a whole-number amount gives 1 per code, and a fractional
                    // amount gives the amount itself only when there is a single code, otherwise
                    // 1. Amount 3 with three codes gives three positions of 1; amount 0.5 with one
                    // code gives one of 0.5; 1.5 with two codes gives two of 1. Price, net price
                    // and discount are zero, and barcodes are not printed.
                    res.Add(new ReceiptPosition(
                        markedComponents[i].Amount % 1 == 0                       ? 1 :
                        markedComponents[i].MarkingCodes.Count < 2                ? markedComponents[i].Amount : 1,
                        0,
                        0,
                        priceListItem.Title.GetItemNameWithUnit(markedComponents[i].UnitTitle),
                        0,
                        TaxNumber,
                        new string[0],
                        "",
                        markingCode,
                        markedComponents[i].IsExcisable,
                        false,
                        (int)(priceListItem.Units.FirstOrDefault(t => t.Title == markedComponents[i].UnitTitle)?.ProductMeasureValue ?? ProductMeasureValue.Pcs)));
                }
            }

            return res;
        }

        /// <summary>
        /// Adds a zero-priced line for each excisable component that is not marked, with the
        /// component's full amount and no marking code. Marked components are handled by
        /// ConvertMarkedItemComponentsToCheckPositions, so no component is listed by both methods.
        /// </summary>
        private List<ReceiptPosition> ConvertExcisableItemComponentsToCheckPositions(SaleItem saleItem)
        {
            var res = new List<ReceiptPosition>();

            // The Any check returns early, before building the filtered list, when no component
            // qualifies.
            if (saleItem.Components == null || !saleItem.Components.Any(t => t.IsExcisable && !t.IsMarked))
                return res;

            var excisableComponents = saleItem.Components
                                              .Where(t => t.IsExcisable && !t.IsMarked)
                                              .ToList();

            for (int i = 0; i < excisableComponents.Count(); i++)
            {
                var priceListItem = _priceList.GetPriceListItemByServerId(excisableComponents[i].ProductId);

                // Price, net price and discount are zero, and there are no barcodes or article.
                // Only the measure value is looked up, from the unit whose title matches, with Pcs
                // as the default.
                res.Add(new ReceiptPosition(
                    excisableComponents[i].Amount,
                    0,
                    0,
                    priceListItem.Title.GetItemNameWithUnit(excisableComponents[i].UnitTitle),
                    0,
                    TaxNumber,
                    new string[0],
                    "",
                    "",
                    excisableComponents[i].IsExcisable,
                    false,
                    (int)(priceListItem.Units.FirstOrDefault(t => t.Title == excisableComponents[i].UnitTitle)?.ProductMeasureValue ?? ProductMeasureValue.Pcs)));
            }

            return res;
        }

        /// <summary>
        /// Maps each character of the Russian ЙЦУКЕН layout to the character on the same key of the
        /// US QWERTY layout, so "йцук" becomes "qwer" and "ж" becomes ";". Replacements run in
        /// sequence, so order matters: symbols such as '"', ';', ':', '?' and ',' are rewritten
        /// before the letters that map onto them, and '/' to '|' runs before '.' to '/'. Unlisted
        /// characters pass through unchanged.
        /// </summary>
        private string RuMarkingCodeToEnSymbols(string markingCode)
            => markingCode.Replace('"', '@')
                   .Replace('№', '#')
                   .Replace(';', '$')
                   .Replace(':', '^')
                   .Replace('?', '&')
                   .Replace('/', '|')
                   .Replace('.', '/')
                   .Replace(',', '?')
                   .Replace('ё', '`')
                   .Replace('Ё', '~')
                   .Replace('й', 'q')
                   .Replace('Й', 'Q')
                   .Replace('ц', 'w')
                   .Replace('Ц', 'W')
                   .Replace('у', 'e')
                   .Replace('У', 'E')
                   .Replace('к', 'r')
                   .Replace('К', 'R')
                   .Replace('е', 't')
                   .Replace('Е', 'T')
                   .Replace('н', 'y')
                   .Replace('Н', 'Y')
                   .Replace('г', 'u')
                   .Replace('Г', 'U')
                   .Replace('ш', 'i')
                   .Replace('Ш', 'I')
                   .Replace('щ', 'o')
                   .Replace('Щ', 'O')
                   .Replace('з', 'p')
                   .Replace('З', 'P')
                   .Replace('х', '[')
                   .Replace('Х', '{')
                   .Replace('ъ', ']')
                   .Replace('Ъ', '}')
                   .Replace('ф', 'a')
                   .Replace('Ф', 'A')
                   .Replace('ы', 's')
                   .Replace('Ы', 'S')
                   .Replace('в', 'd')
                   .Replace('В', 'D')
                   .Replace('а', 'f')
                   .Replace('А', 'F')
                   .Replace('п', 'g')
                   .Replace('П', 'G')
                   .Replace('р', 'h')
                   .Replace('Р', 'H')
                   .Replace('о', 'j')
                   .Replace('О', 'J')
                   .Replace('л', 'k')
                   .Replace('Л', 'K')
                   .Replace('д', 'l')
                   .Replace('Д', 'L')
                   .Replace('ж', ';')
                   .Replace('Ж', ':')
                   .Replace('э', '\'')
                   .Replace('Э', '"')
                   .Replace('я', 'z')
                   .Replace('Я', 'Z')
                   .Replace('ч', 'x')
                   .Replace('Ч', 'X')
                   .Replace('с', 'c')
                   .Replace('С', 'C')
                   .Replace('м', 'v')
                   .Replace('М', 'V')
                   .Replace('и', 'b')
                   .Replace('И', 'B')
                   .Replace('т', 'n')
                   .Replace('Т', 'N')
                   .Replace('ь', 'm')
                   .Replace('Ь', 'M')
                   .Replace('б', ',')
                   .Replace('Б', '<')
                   .Replace('ю', '.')
                   .Replace('Ю', '>');
    }
}
