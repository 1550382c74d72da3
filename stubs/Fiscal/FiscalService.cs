// Stand-in for the Fiscal library's fiscal register driver: a register that keeps its shift, its cash
// drawer and counts its receipts in memory, and prints into a list of lines.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Fiscal.Atol10.Data;
using Fiscal.Data;
using Fiscal.Shtrih.Data;
using Fiscal.VikiPrint.Data;

namespace Fiscal
{
    /// <summary>
    /// Nothing here reaches a device or the fiscal data operator: the shift, the drawer, the
    /// receipt counters, the registration and the dates of unsent documents live only in this
    /// object. A new instance therefore starts with a closed shift, an empty drawer, receipt number
    /// 0 and no registration, whatever an earlier instance did, where a real register keeps this
    /// state on the device.
    /// </summary>
    public class FiscalService : IFiscalService
    {
        /// <summary>
        /// A fiscal shift may last at most 24 hours.
        /// </summary>
        public static readonly TimeSpan ShiftDuration = TimeSpan.FromHours(24);

        private readonly object _lock = new object();
        private readonly List<string> _printedLines = new List<string>();
        private readonly List<DateTime> _ofdUnsent = new List<DateTime>();
        private readonly DateTime _fiscalStorageStart = DateTime.Now;
        private DateTime? _sessionOpenedAt;
        private int _receiptNumber;
        private int _receiptsInSession;
        private decimal _moneyBox;
        private bool _archiveClosed;
        private FiscalRegistrationData _registration;
        private string _wifiNetworkName = string.Empty;
        private string _wifiNetworkPassword = string.Empty;
        private int _wifiMode;
        private int _wifiChannelNumber;
        private int _wifiCryptType;
        private int _ofdChannel;

        public event EventHandler<BarcodeScannedArgs> BarcodeScanned;

        /// <summary>
        /// Everything printed so far, one entry for each line.
        /// </summary>
        public IReadOnlyList<string> PrintedLines
        {
            get { lock (_lock) return _printedLines.ToList(); }
        }

        public Task<FiscalResult> UpdateScannerConnection() => Done(FiscalResult.Ok());

        public Task<FiscalResult> TestConnection() => Done(FiscalResult.Ok());

        public Task<FiscalResult<Status>> GetStatus()
        {
            lock (_lock)
                return Done(FiscalResult<Status>.Ok(new Status
                {
                    SessionOpened = _sessionOpenedAt.HasValue,
                    SessionOpenedAt = _sessionOpenedAt,
                    ReceiptsInSession = _receiptsInSession,
                    ReceiptNumber = _receiptNumber
                }));
        }

        public Task<FiscalResult> OpenSession(string cashier, bool needPrint)
        {
            lock (_lock)
            {
                if (_archiveClosed)
                    return Done(FiscalResult.Error("The fiscal archive is closed"));
                if (_sessionOpenedAt.HasValue)
                    return Done(FiscalResult.Error("The shift is already open"));
                _sessionOpenedAt = DateTime.Now;
                _receiptsInSession = 0;
                if (needPrint)
                    Print("SHIFT OPENED", "Cashier: " + cashier, _sessionOpenedAt.Value.ToString("g"));
                return Done(FiscalResult.Ok());
            }
        }

        public Task<FiscalResult> ReportX(string cashier)
        {
            lock (_lock)
            {
                Print("X REPORT", "Cashier: " + cashier, "Receipts in shift: " + _receiptsInSession, "Cash in drawer: " + _moneyBox.ToString("0.00"));
                return Done(FiscalResult.Ok());
            }
        }

        public Task<FiscalResult> ReportZ(string cashier, bool needPrint)
        {
            lock (_lock)
            {
                if (!_sessionOpenedAt.HasValue)
                    return Done(FiscalResult.Error("The shift is closed"));
                if (needPrint)
                    Print("Z REPORT", "Cashier: " + cashier, "Receipts in shift: " + _receiptsInSession, "Cash in drawer: " + _moneyBox.ToString("0.00"));
                _sessionOpenedAt = null;
                _receiptsInSession = 0;
                _ofdUnsent.Add(DateTime.Now);
                return Done(FiscalResult.Ok());
            }
        }

        /// <summary>
        /// The test hands every waiting document to the fiscal data operator.
        /// </summary>
        public Task<FiscalResult> ReportOfdTest(string cashier)
        {
            lock (_lock)
            {
                Print("OFD TEST", "Cashier: " + cashier, "Documents sent: " + _ofdUnsent.Count);
                _ofdUnsent.Clear();
                return Done(FiscalResult.Ok());
            }
        }

        public Task<FiscalResult<DateTime>> GetShiftExpiredTime()
        {
            lock (_lock)
                return Done(_sessionOpenedAt.HasValue
                    ? FiscalResult<DateTime>.Ok(_sessionOpenedAt.Value + ShiftDuration)
                    : FiscalResult<DateTime>.Error("The shift is closed"));
        }

        public Task<FiscalResult> PrintSaleReceipt(Receipt receipt, bool isElectronic, bool discountInsideProductPrice, bool needPrint)
            => Register("SALE", receipt, receipt?.CashTotal ?? 0M, needPrint && !isElectronic);

        public Task<FiscalResult> PrintRefundReceipt(Receipt receipt, bool isElectronic, bool discountInsideProductPrice, bool needPrint)
            => Register("REFUND", receipt, -(receipt?.CashTotal ?? 0M), needPrint && !isElectronic);

        public Task<FiscalResult> CorrectionReceipt(ReceiptCorrectionData correction, bool needPrint)
        {
            var atol = correction?.Atol;
            if (atol == null)
                return Done(FiscalResult.Error("No correction data"));
            var cash = atol.Payment != null && atol.Payment.Type == PaymentType.Cash ? atol.Payment.Sum : 0M;
            // Refund corrections of a sale and purchase corrections take the money out of the drawer.
            if (atol.CorrectionType == CorrectionType.SELL_REFUND_CORRECTION || atol.CorrectionType == CorrectionType.BUY_CORRECTION)
                cash = -cash;
            lock (_lock)
            {
                var check = CheckCanRegister(cash);
                if (check != null)
                    return Done(check);
                Count(cash);
                if (needPrint)
                    Print("CORRECTION " + atol.CorrectionType, atol.CorrectionReason, "Sum: " + (atol.Payment?.Sum ?? 0M).ToString("0.00"), "Receipt No " + _receiptNumber);
                return Done(FiscalResult.Ok());
            }
        }

        public Task<FiscalResult> CancelCheck() => Done(FiscalResult.Ok());

        public Task<FiscalResult> PrintPaymentSlip(string slip)
        {
            lock (_lock)
            {
                Print((slip ?? string.Empty).Split('\n'));
                return Done(FiscalResult.Ok());
            }
        }

        public Task<FiscalResult> PrintLeftString(string text)
        {
            lock (_lock)
            {
                Print(text ?? string.Empty);
                return Done(FiscalResult.Ok());
            }
        }

        public Task<FiscalResult> PrintRightString(string text)
        {
            lock (_lock)
            {
                Print((text ?? string.Empty).Split('\n').Select(t => t.PadLeft(32)).ToArray());
                return Done(FiscalResult.Ok());
            }
        }

        public Task<FiscalResult> FullCutCheck()
        {
            lock (_lock)
            {
                Print(new string('-', 32));
                return Done(FiscalResult.Ok());
            }
        }

        public Task<FiscalResult> CashIncome(decimal summ)
        {
            if (summ <= 0M)
                return Done(FiscalResult.Error("The sum must be positive"));
            lock (_lock)
            {
                _moneyBox += summ;
                Print("CASH IN", summ.ToString("0.00"));
                return Done(FiscalResult.Ok());
            }
        }

        public Task<FiscalResult> CashOutcome(decimal summ)
        {
            if (summ <= 0M)
                return Done(FiscalResult.Error("The sum must be positive"));
            lock (_lock)
            {
                if (summ > _moneyBox)
                    return Done(FiscalResult.Error("Not enough cash in the drawer"));
                _moneyBox -= summ;
                Print("CASH OUT", summ.ToString("0.00"));
                return Done(FiscalResult.Ok());
            }
        }

        public Task<FiscalResult> OpenMoneyBoxDrawer() => Done(FiscalResult.Ok());

        public Task<FiscalResult<decimal>> GetMoneyBoxSumm()
        {
            lock (_lock)
                return Done(FiscalResult<decimal>.Ok(_moneyBox));
        }

        public Task<FiscalResult<string[]>> GetWifiModes()
            => Done(FiscalResult<string[]>.Ok(new[] { "Off", "Client", "Access point" }));

        public Task<FiscalResult<string[]>> GetWifiChannelNumbers()
            => Done(FiscalResult<string[]>.Ok(Enumerable.Range(1, 13).Select(t => t.ToString()).ToArray()));

        public Task<FiscalResult<string[]>> GetWifiCryptTypes()
            => Done(FiscalResult<string[]>.Ok(new[] { "None", "WEP", "WPA", "WPA2" }));

        public Task<FiscalResult<string[]>> GetOfdChannels()
            => Done(FiscalResult<string[]>.Ok(new[] { "USB", "Ethernet", "Wi-Fi", "GSM" }));

        public Task<FiscalResult<string>> GetWifiNetworkName()
        {
            lock (_lock)
                return Done(FiscalResult<string>.Ok(_wifiNetworkName));
        }

        public Task<FiscalResult<string>> GetWifiNetworkPassword()
        {
            lock (_lock)
                return Done(FiscalResult<string>.Ok(_wifiNetworkPassword));
        }

        public Task<FiscalResult> SetWifiNetworkName(string name)
        {
            lock (_lock)
                _wifiNetworkName = name ?? string.Empty;
            return Done(FiscalResult.Ok());
        }

        public Task<FiscalResult> SetWifiNetworkPassword(string password)
        {
            lock (_lock)
                _wifiNetworkPassword = password ?? string.Empty;
            return Done(FiscalResult.Ok());
        }

        public Task<FiscalResult<int>> GetWifiMode()
        {
            lock (_lock)
                return Done(FiscalResult<int>.Ok(_wifiMode));
        }

        public async Task<FiscalResult> SetWifiMode(int number)
            => await SetIndex(number, await GetWifiModes().ConfigureAwait(false), v => _wifiMode = v).ConfigureAwait(false);

        public Task<FiscalResult<int>> GetWifiChannelNumber()
        {
            lock (_lock)
                return Done(FiscalResult<int>.Ok(_wifiChannelNumber));
        }

        public async Task<FiscalResult> SetWifiChannelNumber(int number)
            => await SetIndex(number, await GetWifiChannelNumbers().ConfigureAwait(false), v => _wifiChannelNumber = v).ConfigureAwait(false);

        public Task<FiscalResult<int>> GetWifiCryptType()
        {
            lock (_lock)
                return Done(FiscalResult<int>.Ok(_wifiCryptType));
        }

        public async Task<FiscalResult> SetWifiCryptType(int number)
            => await SetIndex(number, await GetWifiCryptTypes().ConfigureAwait(false), v => _wifiCryptType = v).ConfigureAwait(false);

        public Task<FiscalResult<int>> GetOfdChannel()
        {
            lock (_lock)
                return Done(FiscalResult<int>.Ok(_ofdChannel));
        }

        public async Task<FiscalResult> SetOfdChannel(int number)
            => await SetIndex(number, await GetOfdChannels().ConfigureAwait(false), v => _ofdChannel = v).ConfigureAwait(false);

        public Task<FiscalResult> FiscalModeRegister(FiscalRegistrationData data) => Registration(data, "REGISTRATION");

        public Task<FiscalResult> FiscalModeCorrectRegistration(FiscalRegistrationData data)
        {
            lock (_lock)
                if (_registration == null)
                    return Done(FiscalResult.Error("The register is not registered"));
            return Registration(data, "REGISTRATION CHANGE");
        }

        public Task<FiscalResult> FiscalModeCloseArchive()
        {
            lock (_lock)
            {
                if (_sessionOpenedAt.HasValue)
                    return Done(FiscalResult.Error("Close the shift first"));
                _archiveClosed = true;
                Print("FISCAL ARCHIVE CLOSED");
                return Done(FiscalResult.Ok());
            }
        }

        public Task<FiscalResult<int>> GetOfdUnsentCount()
        {
            lock (_lock)
                return Done(FiscalResult<int>.Ok(_ofdUnsent.Count));
        }

        public Task<FiscalResult<DateTime>> GetOfdFirstUnsentDate()
        {
            lock (_lock)
                return Done(_ofdUnsent.Count > 0
                    ? FiscalResult<DateTime>.Ok(_ofdUnsent.Min())
                    : FiscalResult<DateTime>.Error("No unsent documents"));
        }

        /// <summary>
        /// The fiscal storage lasts 13 months from its start.
        /// </summary>
        public Task<FiscalResult<DateTime>> GetFnExpirationDate()
            => Done(FiscalResult<DateTime>.Ok(_fiscalStorageStart.AddMonths(13)));

        public string GetDefaultAtolConnectSettings() => JsonSerializer.Serialize(AtolJsonSettings.GetDefaultSettings());

        public string GetDefaultShtrihConnectSettings() => JsonSerializer.Serialize(ShtrihSettings.GetDefaultSettings());

        public string GetDefaultVikiPrintConnectSettings() => JsonSerializer.Serialize(VikiPrintJsonSettings.GetDefaultSettings());

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Models()
            => Elements(("500", "Automatic"), ("57", "ATOL 25F"), ("61", "ATOL 30F"), ("62", "ATOL 55F"), ("63", "ATOL 22F"), ("64", "ATOL 52F"), ("67", "ATOL 11F"), ("69", "ATOL 77F"), ("78", "ATOL 15F"), ("80", "ATOL 60F"));

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10BaudRates()
            => Elements(new[] { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 }.Select(t => (t.ToString(), t.ToString())).ToArray());

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Ports()
            => Elements(("0", "COM"), ("1", "USB"), ("2", "TCP/IP"), ("3", "Bluetooth"));

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10OfdChannels()
            => Elements(("0", "None"), ("1", "USB (EoU)"), ("2", "OS"));

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Bits()
            => Elements(("7", "7"), ("8", "8"));

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10StopBits()
            => Elements(("0", "1"), ("1", "1.5"), ("2", "2"));

        public Task<FiscalResult<Atol10SettingsElement[]>> GetAtol10Parities()
            => Elements(("0", "None"), ("1", "Odd"), ("2", "Even"), ("3", "Mark"), ("4", "Space"));

        /// <summary>
        /// Raises a scan from the register's scanner, as the device does when a barcode is read.
        /// </summary>
        protected void OnBarcodeScanned(string barcode) => BarcodeScanned?.Invoke(this, new BarcodeScannedArgs(barcode));

        private Task<FiscalResult> Register(string title, Receipt receipt, decimal cash, bool needPrint)
        {
            if (receipt == null)
                return Done(FiscalResult.Error("No receipt"));
            lock (_lock)
            {
                // Like the registers, the first receipt opens the shift by itself.
                if (!_sessionOpenedAt.HasValue && !_archiveClosed)
                {
                    _sessionOpenedAt = DateTime.Now;
                    _receiptsInSession = 0;
                }
                var check = CheckCanRegister(cash);
                if (check != null)
                    return Done(check);
                Count(cash);
                if (needPrint)
                {
                    Print(title, "Receipt No " + _receiptNumber);
                    foreach (var position in receipt.Positions)
                        Print(position.Name, position.Amount + " x " + position.Price.ToString("0.00") + " = " + position.Total.ToString("0.00"), "VAT " + position.TaxNumber);
                    if (receipt.Discount != 0M)
                        Print("Discount " + receipt.Discount.ToString("0.00"));
                    Print("TOTAL " + receipt.Total.ToString("0.00"));
                    foreach (var payment in receipt.Payments)
                        Print(payment.Type + " " + payment.Sum.ToString("0.00") + (payment.Change != 0M ? ", change " + payment.Change.ToString("0.00") : string.Empty));
                    Print("Cashier: " + receipt.CashierName);
                }
                return Done(FiscalResult.Ok());
            }
        }

        /// <summary>
        /// Called under the lock. Null when a receipt can be registered.
        /// </summary>
        private FiscalResult CheckCanRegister(decimal cash)
        {
            if (_archiveClosed)
                return FiscalResult.Error("The fiscal archive is closed");
            if (!_sessionOpenedAt.HasValue)
                return FiscalResult.Error("The shift is closed");
            if (DateTime.Now - _sessionOpenedAt.Value > ShiftDuration)
                return new FiscalResult(ResultCode.Warning, "The shift has lasted more than 24 hours");
            if (_moneyBox + cash < 0M)
                return FiscalResult.Error("Not enough cash in the drawer");
            return null;
        }

        private void Count(decimal cash)
        {
            _receiptNumber++;
            _receiptsInSession++;
            _moneyBox += cash;
            _ofdUnsent.Add(DateTime.Now);
        }

        private Task<FiscalResult> Registration(FiscalRegistrationData data, string title)
        {
            if (data == null || string.IsNullOrWhiteSpace(data.Inn) || string.IsNullOrWhiteSpace(data.RegistrationNumber))
                return Done(FiscalResult.Error("INN and registration number are required"));
            lock (_lock)
            {
                if (_sessionOpenedAt.HasValue)
                    return Done(FiscalResult.Error("Close the shift first"));
                _registration = data;
                _archiveClosed = false;
                Print(title, "INN " + data.Inn, "RN " + data.RegistrationNumber, "Tax systems: " + data.TaxSystem, "Modes: " + data.OperatingMode, "Agent: " + data.Agent);
                _ofdUnsent.Add(DateTime.Now);
                return Done(FiscalResult.Ok());
            }
        }

        private Task<FiscalResult> SetIndex(int number, FiscalResult<string[]> values, Action<int> set)
        {
            if (number < 0 || number >= values.Value.Length)
                return Done(FiscalResult.Error("No such value"));
            lock (_lock)
                set(number);
            return Done(FiscalResult.Ok());
        }

        private void Print(params string[] lines) => _printedLines.AddRange(lines);

        private static Task<FiscalResult<Atol10SettingsElement[]>> Elements(params (string key, string value)[] elements)
            => Done(FiscalResult<Atol10SettingsElement[]>.Ok(elements.Select(t => new Atol10SettingsElement(t.key, t.value)).ToArray()));

        private static Task<T> Done<T>(T value) => Task.FromResult(value);
    }
}
