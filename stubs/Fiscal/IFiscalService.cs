// Stand-in for the Fiscal library's IFiscalService: the calls the Core makes on a fiscal register.
using System;
using System.Threading.Tasks;
using Fiscal.Data;

namespace Fiscal
{
    public interface IFiscalService
    {
        event EventHandler<BarcodeScannedArgs> BarcodeScanned;

        Task<FiscalResult> UpdateScannerConnection();
        Task<FiscalResult> TestConnection();
        Task<FiscalResult<Status>> GetStatus();

        Task<FiscalResult> OpenSession(string cashier, bool needPrint);
        Task<FiscalResult> ReportX(string cashier);
        Task<FiscalResult> ReportZ(string cashier, bool needPrint);
        Task<FiscalResult> ReportOfdTest(string cashier);
        Task<FiscalResult<DateTime>> GetShiftExpiredTime();

        Task<FiscalResult> PrintSaleReceipt(Receipt receipt, bool isElectronic, bool discountInsideProductPrice, bool needPrint);
        Task<FiscalResult> PrintRefundReceipt(Receipt receipt, bool isElectronic, bool discountInsideProductPrice, bool needPrint);
        Task<FiscalResult> CorrectionReceipt(ReceiptCorrectionData correction, bool needPrint);
        Task<FiscalResult> CancelCheck();
        Task<FiscalResult> PrintPaymentSlip(string slip);
        Task<FiscalResult> PrintLeftString(string text);
        Task<FiscalResult> PrintRightString(string text);
        Task<FiscalResult> FullCutCheck();

        Task<FiscalResult> CashIncome(decimal summ);
        Task<FiscalResult> CashOutcome(decimal summ);
        Task<FiscalResult> OpenMoneyBoxDrawer();
        Task<FiscalResult<decimal>> GetMoneyBoxSumm();

        Task<FiscalResult<string[]>> GetWifiModes();
        Task<FiscalResult<string[]>> GetWifiChannelNumbers();
        Task<FiscalResult<string[]>> GetWifiCryptTypes();
        Task<FiscalResult<string[]>> GetOfdChannels();
        Task<FiscalResult<string>> GetWifiNetworkName();
        Task<FiscalResult<string>> GetWifiNetworkPassword();
        Task<FiscalResult> SetWifiNetworkName(string name);
        Task<FiscalResult> SetWifiNetworkPassword(string password);
        Task<FiscalResult<int>> GetWifiMode();
        Task<FiscalResult> SetWifiMode(int number);
        Task<FiscalResult<int>> GetWifiChannelNumber();
        Task<FiscalResult> SetWifiChannelNumber(int number);
        Task<FiscalResult<int>> GetWifiCryptType();
        Task<FiscalResult> SetWifiCryptType(int number);
        Task<FiscalResult<int>> GetOfdChannel();
        Task<FiscalResult> SetOfdChannel(int number);

        Task<FiscalResult> FiscalModeRegister(FiscalRegistrationData data);
        Task<FiscalResult> FiscalModeCorrectRegistration(FiscalRegistrationData data);
        Task<FiscalResult> FiscalModeCloseArchive();
        Task<FiscalResult<int>> GetOfdUnsentCount();
        Task<FiscalResult<DateTime>> GetOfdFirstUnsentDate();
        Task<FiscalResult<DateTime>> GetFnExpirationDate();

        string GetDefaultAtolConnectSettings();
        string GetDefaultShtrihConnectSettings();
        string GetDefaultVikiPrintConnectSettings();
        Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Models();
        Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10BaudRates();
        Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Ports();
        Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10OfdChannels();
        Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Bits();
        Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10StopBits();
        Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Parities();
    }
}
