/*
 * Connects a device's built-in scanner to the fiscal service and the scanner settings for one
 * screen. Each read is trimmed and handed to the fiscal service as scanner input, while the
 * enabled, torch and alert properties read straight through to the services. StartCommand attaches
 * to the services' change events and StopCommand detaches from them; between the two calls, each
 * service change becomes a property-change notification for the matching property. A flag guards
 * both commands, so repeated calls do nothing.
 */
using System;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Helpers.Mvvm;

namespace Cydevel.Core.Features.Scanner
{
    /// <summary>
    /// A built-in (Symbol) scanner of the device: what it reads goes on to the screens the same
    /// way as a keyboard scanner's input. Its torch and scan alert follow the scanner settings.
    /// </summary>
    public sealed class SymbolScannerViewModel : NotifyObject
    {
        private readonly ICydevelFiscalService _cydevelFiscalService;
        private readonly IScannerSettingsService _scannerSettingsService;
        private bool _started;

        public SymbolScannerViewModel(ICydevelFiscalService cydevelFiscalService, IScannerSettingsService scannerSettingsService)
        {
            _cydevelFiscalService = cydevelFiscalService ?? throw new ArgumentNullException(nameof(cydevelFiscalService));
            _scannerSettingsService = scannerSettingsService ?? throw new ArgumentNullException(nameof(scannerSettingsService));
        }

        public bool ScannerEnabled => _cydevelFiscalService.BarcodeScannerEnabled;

        public bool IsTorchOn
        {
            get => _scannerSettingsService.IsTorchOn;
            set => _scannerSettingsService.IsTorchOn = value;
        }

        public bool AlertOn
        {
            get => _scannerSettingsService.GetUserScannerAlertSettings();
            set => _scannerSettingsService.SetUserScannerAlertSettings(value);
        }

        public void StartCommand()
        {
            // The flag keeps a second start from subscribing each handler twice, which would raise
            // every notification twice and need two stops to undo.
            if (_started)
                return;
            _started = true;
            _cydevelFiscalService.BarcodeScannerEnabledChanged += OnScannerEnabledChanged;
            _scannerSettingsService.IsTorchOnChanged += OnTorchChanged;
            _scannerSettingsService.UserScannerAlertSettingsChanged += OnAlertChanged;
            // An empty property name asks bindings to re-read every property, since the settings
            // may have changed while the view model was stopped.
            OnPropertyChanged(string.Empty);
        }

        public void StopCommand()
        {
            if (!_started)
                return;
            _started = false;
            // Detaching matters: while subscribed, the services hold references to this view model
            // through their events.
            _cydevelFiscalService.BarcodeScannerEnabledChanged -= OnScannerEnabledChanged;
            _scannerSettingsService.IsTorchOnChanged -= OnTorchChanged;
            _scannerSettingsService.UserScannerAlertSettingsChanged -= OnAlertChanged;
        }

        /// <summary>
        /// Text read by the scanner; blank reads are dropped.
        /// </summary>
        public void BarcodeScannedCommand(string barcode)
        {
            if (string.IsNullOrWhiteSpace(barcode))
                return;
            // A read such as " 123 " reaches the fiscal service as "123".
            _cydevelFiscalService.USBScannerInput(barcode.Trim());
        }

        private void OnScannerEnabledChanged(object sender, EventArgs e) => OnPropertyChanged(nameof(ScannerEnabled));

        private void OnTorchChanged(object sender, EventArgs e) => OnPropertyChanged(nameof(IsTorchOn));

        private void OnAlertChanged(object sender, EventArgs e) => OnPropertyChanged(nameof(AlertOn));
    }
}
