/*
 * FiscalModeService falls back to this when no local driver matches the configured register. Every
 * ILocalFiscalService member is implemented without touching any device: each operation becomes a
 * completed task carrying one shared error result, and each plain-string settings call becomes an
 * empty string. The only state is the driver and the message, both fixed in the constructor, so
 * calls may come in any order.
 */
using System;
using System.Threading.Tasks;
using Fiscal;
using Fiscal.Data;

namespace Cydevel.Core.Features.Fiscal
{
    /// <summary>
    /// The driver of a register this platform can't talk to: it keeps which register it stands
    /// for, scans no barcodes and answers every call with an error that says so.
    /// </summary>
    public class NullFiscalService : ILocalFiscalService
    {
        /// <summary>
        /// Built once per instance and shared by every failing call below, so all of them carry the
        /// same text.
        /// </summary>
        private readonly string _notSupported;

        public NullFiscalService(PrinterDriver driver)
        {
            Driver = driver;
            // The driver is formatted through its ToString, so the message shows whatever name or
            // number that value prints as.
            _notSupported = $"The {driver} register is not supported on this device";
        }

        /// <summary>
        /// Keeps the driver passed in, so a fallback created for an unsupported setting still
        /// reports that setting rather than some default.
        /// </summary>
        public PrinterDriver Driver { get; }

        // Never raised: there is no scanner behind this driver.
        public event EventHandler<BarcodeScannedArgs> BarcodeScanned
        {
            // Adding a handler stores nothing, so subscribers are not kept alive by this object,
            // and removing one is likewise a no-op.
            add { }
            remove { }
        }

        /// <summary>
        /// Each operation returns an already completed task holding an error result; nothing is
        /// thrown, so callers must check the result rather than rely on catching.
        /// </summary>
        public Task<FiscalResult> UpdateScannerConnection() => Task.FromResult(FiscalResult.Error(_notSupported));
        public Task<FiscalResult> TestConnection() => Task.FromResult(FiscalResult.Error(_notSupported));
        /// <summary>
        /// Queries with a typed answer fail in the same way, through the generic error result of
        /// their own type.
        /// </summary>
        public Task<FiscalResult<Status>> GetStatus() => Task.FromResult(FiscalResult<Status>.Error(_notSupported));
        /// <summary>
        /// No session state is kept, so each later call, such as a sale receipt after this, fails
        /// on its own with the same message.
        /// </summary>
        public Task<FiscalResult> OpenSession(string cashier, bool needPrint) => Task.FromResult(FiscalResult.Error(_notSupported));
        public Task<FiscalResult> ReportX(string cashier) => Task.FromResult(FiscalResult.Error(_notSupported));
        public Task<FiscalResult> ReportZ(string cashier, bool needPrint) => Task.FromResult(FiscalResult.Error(_notSupported));
        public Task<FiscalResult> ReportOfdTest(string cashier) => Task.FromResult(FiscalResult.Error(_notSupported));
        public Task<FiscalResult<DateTime>> GetShiftExpiredTime() => Task.FromResult(FiscalResult<DateTime>.Error(_notSupported));
        /// <summary>
        /// Arguments are never read, so a null receipt or correction is accepted and yields the
        /// same error, not an exception.
        /// </summary>
        public Task<FiscalResult> PrintSaleReceipt(Receipt receipt, bool isElectronic, bool discountInsideProductPrice, bool needPrint) => Task.FromResult(FiscalResult.Error(_notSupported));
        public Task<FiscalResult> PrintRefundReceipt(Receipt receipt, bool isElectronic, bool discountInsideProductPrice, bool needPrint) => Task.FromResult(FiscalResult.Error(_notSupported));
        public Task<FiscalResult> CorrectionReceipt(ReceiptCorrectionData correction, bool needPrint) => Task.FromResult(FiscalResult.Error(_notSupported));
        public Task<FiscalResult> CancelCheck() => Task.FromResult(FiscalResult.Error(_notSupported));
        public Task<FiscalResult> PrintPaymentSlip(string slip) => Task.FromResult(FiscalResult.Error(_notSupported));
        public Task<FiscalResult> PrintLeftString(string text) => Task.FromResult(FiscalResult.Error(_notSupported));
        public Task<FiscalResult> PrintRightString(string text) => Task.FromResult(FiscalResult.Error(_notSupported));
        public Task<FiscalResult> FullCutCheck() => Task.FromResult(FiscalResult.Error(_notSupported));
        /// <summary>
        /// Cash movements report failure and record nothing; GetMoneyBoxSumm below has no sum to
        /// give either.
        /// </summary>
        public Task<FiscalResult> CashIncome(decimal summ) => Task.FromResult(FiscalResult.Error(_notSupported));
        public Task<FiscalResult> CashOutcome(decimal summ) => Task.FromResult(FiscalResult.Error(_notSupported));
        public Task<FiscalResult> OpenMoneyBoxDrawer() => Task.FromResult(FiscalResult.Error(_notSupported));
        public Task<FiscalResult<decimal>> GetMoneyBoxSumm() => Task.FromResult(FiscalResult<decimal>.Error(_notSupported));
        /// <summary>
        /// Wi-Fi and OFD channel calls, getters and setters alike, fail with the same message;
        /// values passed to the setters are discarded.
        /// </summary>
        public Task<FiscalResult<string[]>> GetWifiModes() => Task.FromResult(FiscalResult<string[]>.Error(_notSupported));
        public Task<FiscalResult<string[]>> GetWifiChannelNumbers() => Task.FromResult(FiscalResult<string[]>.Error(_notSupported));
        public Task<FiscalResult<string[]>> GetWifiCryptTypes() => Task.FromResult(FiscalResult<string[]>.Error(_notSupported));
        public Task<FiscalResult<string[]>> GetOfdChannels() => Task.FromResult(FiscalResult<string[]>.Error(_notSupported));
        public Task<FiscalResult<string>> GetWifiNetworkName() => Task.FromResult(FiscalResult<string>.Error(_notSupported));
        public Task<FiscalResult<string>> GetWifiNetworkPassword() => Task.FromResult(FiscalResult<string>.Error(_notSupported));
        public Task<FiscalResult> SetWifiNetworkName(string name) => Task.FromResult(FiscalResult.Error(_notSupported));
        public Task<FiscalResult> SetWifiNetworkPassword(string password) => Task.FromResult(FiscalResult.Error(_notSupported));
        public Task<FiscalResult<int>> GetWifiMode() => Task.FromResult(FiscalResult<int>.Error(_notSupported));
        public Task<FiscalResult> SetWifiMode(int number) => Task.FromResult(FiscalResult.Error(_notSupported));
        public Task<FiscalResult<int>> GetWifiChannelNumber() => Task.FromResult(FiscalResult<int>.Error(_notSupported));
        public Task<FiscalResult> SetWifiChannelNumber(int number) => Task.FromResult(FiscalResult.Error(_notSupported));
        public Task<FiscalResult<int>> GetWifiCryptType() => Task.FromResult(FiscalResult<int>.Error(_notSupported));
        public Task<FiscalResult> SetWifiCryptType(int number) => Task.FromResult(FiscalResult.Error(_notSupported));
        public Task<FiscalResult<int>> GetOfdChannel() => Task.FromResult(FiscalResult<int>.Error(_notSupported));
        public Task<FiscalResult> SetOfdChannel(int number) => Task.FromResult(FiscalResult.Error(_notSupported));
        /// <summary>
        /// Registration, its correction and closing the archive all fail, so no fiscal mode change
        /// can happen through this driver.
        /// </summary>
        public Task<FiscalResult> FiscalModeRegister(FiscalRegistrationData data) => Task.FromResult(FiscalResult.Error(_notSupported));
        public Task<FiscalResult> FiscalModeCorrectRegistration(FiscalRegistrationData data) => Task.FromResult(FiscalResult.Error(_notSupported));
        public Task<FiscalResult> FiscalModeCloseArchive() => Task.FromResult(FiscalResult.Error(_notSupported));
        /// <summary>
        /// The OFD backlog count and dates fail too, so callers never read a zero count or a date
        /// from this driver.
        /// </summary>
        public Task<FiscalResult<int>> GetOfdUnsentCount() => Task.FromResult(FiscalResult<int>.Error(_notSupported));
        public Task<FiscalResult<DateTime>> GetOfdFirstUnsentDate() => Task.FromResult(FiscalResult<DateTime>.Error(_notSupported));
        public Task<FiscalResult<DateTime>> GetFnExpirationDate() => Task.FromResult(FiscalResult<DateTime>.Error(_notSupported));
        /// <summary>
        /// These three return plain strings rather than results, so they cannot report an error and
        /// give an empty string instead.
        /// </summary>
        public string GetDefaultAtolConnectSettings() => string.Empty;
        public string GetDefaultShtrihConnectSettings() => string.Empty;
        public string GetDefaultVikiPrintConnectSettings() => string.Empty;
        /// <summary>
        /// The Atol10 lists fail with the error instead of returning empty arrays, so callers get a
        /// failure rather than an empty set of choices.
        /// </summary>
        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Models() => Task.FromResult(FiscalResult<Atol10SettingsElement[]>.Error(_notSupported));
        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10BaudRates() => Task.FromResult(FiscalResult<Atol10SettingsElement[]>.Error(_notSupported));
        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Ports() => Task.FromResult(FiscalResult<Atol10SettingsElement[]>.Error(_notSupported));
        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10OfdChannels() => Task.FromResult(FiscalResult<Atol10SettingsElement[]>.Error(_notSupported));
        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Bits() => Task.FromResult(FiscalResult<Atol10SettingsElement[]>.Error(_notSupported));
        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10StopBits() => Task.FromResult(FiscalResult<Atol10SettingsElement[]>.Error(_notSupported));
        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Parities() => Task.FromResult(FiscalResult<Atol10SettingsElement[]>.Error(_notSupported));
    }
}
