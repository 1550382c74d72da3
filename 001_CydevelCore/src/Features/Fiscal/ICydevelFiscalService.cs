/*
 * Declares the contract for a fiscal printer service: printing sale, refund and correction checks,
 * shift reports, cash drawer moves, device network and data-channel settings, fiscal registration,
 * and routing scanned barcodes to handlers by priority. Nearly every device call is asynchronous
 * and returns a Result or Result<T> wrapper. Two toggles, check printing and barcode scanning,
 * have getter-only properties and are changed through setter methods, each paired with a change
 * event.
 */
using System;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Helpers;
using Fiscal;
using Fiscal.Data;

namespace Cydevel.Core.Features.Fiscal
{
    /// <summary>
    /// Outcome carried inside Result by the printing methods; OverSession is the only value other
    /// than Ok.
    /// </summary>
    public enum PrintCheckResult
    {
        Ok,
        OverSession
    }

    public interface ICydevelFiscalService
    {
        /// <summary>
        /// Has no setter; SetCheckPrintingEnabled changes it, and CheckPrintingEnabledChanged is
        /// the event for observing it.
        /// </summary>
        bool CheckPrintingEnabled { get; }
        event EventHandler CheckPrintingEnabledChanged;
        void SetCheckPrintingEnabled(bool enabled);
        /// <summary>
        /// needPrint is passed on each call, separately from the CheckPrintingEnabled property.
        /// </summary>
        Task<Result<PrintCheckResult>> PrintSaleCheck(IReadOnlySale sale, decimal cashPayment, bool needPrint);
        /// <summary>
        /// A refund takes a separate saleNumber string as well as the sale itself.
        /// </summary>
        Task<Result<PrintCheckResult>> PrintRefundCheck(IReadOnlySale sale, string saleNumber, bool needPrint);
        Task<Result<PrintCheckResult>> PrintCorrectionCheck(ReceiptCorrectionData correction, bool needPrint);
        /// <summary>
        /// Three driver-specific connection settings, each held as a plain string rather than a
        /// typed settings object.
        /// </summary>
        string Atol10ConnectSettings { get; set; }
        string ShtrihConnectSettings { get; set; }
        string VikiPrintConnectSettings { get; set; }
        Task<Result> UpdateScannerConnectionIfNeeded();
        /// <summary>
        /// Handlers are added with a priority but removed by delegate alone, so the same delegate
        /// instance must be passed to RemoveBarcodeScannedHandler.
        /// </summary>
        void AddBarcodeScannedHandler(EventHandler<BarcodeArgs> handler, FiscalBarcodeHandlerPriority priority);
        void RemoveBarcodeScannedHandler(EventHandler<BarcodeArgs> handler);
        /// <summary>
        /// ReportZ and OpenSession take a needPrint flag, while ReportX and the data-channel test
        /// do not.
        /// </summary>
        Task<Result> ReportZ(bool needPrint);
        Task<Result> ReportX();
        Task<Result> ReportOfdTest();
        Task<Result> OpenSession(bool needPrint);
        Task<Result> CancelCheck();
        int WindowsAtolEouServiceComPort { get; set; }
        TaxNumber TaxNumber { get; set; }
        PrintReceiptMode PrintReceiptMode { get; set; }
        PrintBankReceiptMode PrintBankReceiptMode { get; set; }
        bool PrintDocumentOnOpenSession { get; set; }
        Cliche Cliche { get; set; }
        /// <summary>
        /// Like CheckPrintingEnabled, this property has no setter; it is changed with
        /// SetBarcodeScannerEnabled and observed through BarcodeScannerEnabledChanged.
        /// </summary>
        bool BarcodeScannerEnabled { get; }
        PrinterDriver PrinterDriver { get; set; }
        /// <summary>
        /// Money amounts are decimal, which avoids binary floating-point rounding.
        /// </summary>
        Task<Result> CashIncome(decimal summ);
        Task<Result> CashOutcome(decimal summ);
        Task<Result> OpenMoneyBoxDrawer();
        Task<Result<decimal>> GetMoneyBoxSumm();
        /// <summary>
        /// The plural getters return option lists as strings, while the single-value getters and
        /// setters use an int number; this interface does not fix how that number relates to a list
        /// position.
        /// </summary>
        Task<Result<string[]>> GetWifiModes();
        Task<Result<string[]>> GetWifiChannelNumbers();
        Task<Result<string[]>> GetWifiCryptTypes();
        Task<Result<string[]>> GetOfdChannels();
        Task<Result<string>> GetWifiNetworkName();
        Task<Result<string>> GetWifiNetworkPassword();
        Task<Result> SetWifiNetworkName(string name);
        Task<Result> SetWifiNetworkPassword(string password);
        Task<Result<int>> GetWifiMode();
        Task<Result> SetWifiMode(int number);
        Task<Result<int>> GetWifiChannelNumber();
        Task<Result> SetWifiChannelNumber(int number);
        Task<Result<int>> GetWifiCryptType();
        Task<Result> SetWifiCryptType(int number);
        Task<Result<int>> GetOfdChannel();
        Task<Result> SetOfdChannel(int number);
        Task<Result<Status>> GetStatus();
        event EventHandler BarcodeScannerEnabledChanged;
        void SetBarcodeScannerEnabled(bool enabled);
        /// <summary>
        /// Takes a barcode read by a USB scanner as a plain string.
        /// </summary>
        void USBScannerInput(string barcode);
        Task<Result> TestConnection();
        Task<Result> FiscalModeCloseArchive();
        /// <summary>
        /// Registration and correcting a registration take the same data type.
        /// </summary>
        Task<Result> FiscalModeRegister(FiscalRegistrationData fiscalRegistrationData);
        Task<Result> FiscalModeCorrectRegistration(FiscalRegistrationData fiscalRegistrationData);
        /// <summary>
        /// Non-fiscal printouts also report their outcome as PrintCheckResult wrapped in Result.
        /// </summary>
        Task<Result<PrintCheckResult>> PrintProductInfo(Product product);
        Task<Result<PrintCheckResult>> PrintPaymentSlip(string check);
        Task<Result<PrintCheckResult>> PrintStatisticsProduct(StatisticProduct product, bool printMoney);
        Task<Result<PrintCheckResult>> PrintParameterWithValue(string parameter, string value);
        Task<Result> CutCheck();
        Task<Result<int>> GetOfdUnsentCount();
        Task<Result<DateTime>> GetOfdFirstUnsentDate();
        Task<Result<DateTime>> GetFnExpirationDate();
        /// <summary>
        /// Seven lookups return settings element arrays for connection options: models, baud rates,
        /// ports, data channels, bits, stop bits and parities.
        /// </summary>
        Task<Result<Atol10SettingsElement[]>> GetAtol10Models();
        Task<Result<Atol10SettingsElement[]>> GetAtol10BaudRates();
        Task<Result<Atol10SettingsElement[]>> GetAtol10Ports();
        Task<Result<Atol10SettingsElement[]>> GetAtol10OfdChannels();
        Task<Result<Atol10SettingsElement[]>> GetAtol10Bits();
        Task<Result<Atol10SettingsElement[]>> GetAtol10StopBits();
        Task<Result<Atol10SettingsElement[]>> GetAtol10Parities();
        Task<Result<DateTime>> GetShiftExpiredTime();
    }
}
