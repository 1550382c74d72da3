/*
 * Holds the scanner options behind one service. The scan alert is read from and written to the
 * stored application settings. The torch state and the alternative-scanner choice live only in
 * this object's fields. Setting the alert or the torch to a new value raises the matching event,
 * and setting either to its current value does nothing, so listeners only hear real changes.
 */
using System;
using Cydevel.Core.Features.Settings;

namespace Cydevel.Core.Features.Scanner
{
    /// <summary>
    /// The alert setting is the stored application option; the torch and the choice of the
    /// alternative scanner hold for this account while the program runs.
    /// </summary>
    internal sealed class ScannerSettingsService : IScannerSettingsService
    {
        private readonly IApplicationSettingsService _applicationSettingsService;
        private bool _isTorchOn;

        public ScannerSettingsService(IApplicationSettingsService applicationSettingsService)
        {
            _applicationSettingsService = applicationSettingsService ?? throw new ArgumentNullException(nameof(applicationSettingsService));
        }

        public bool GetUserScannerAlertSettings()
        {
            return _applicationSettingsService.ApplicationSettings.ScannerAlertOn;
        }

        public void SetUserScannerAlertSettings(bool value)
        {
            // Comparing first means a repeated value neither rewrites the setting nor raises the
            // event. SetScannerAlertOn raises no alert event of its own, so this method is where
            // listeners learn of the change.
            if (GetUserScannerAlertSettings() == value)
            {
                return;
            }

            _applicationSettingsService.SetScannerAlertOn(value);
            UserScannerAlertSettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool IsTorchOn
        {
            get => _isTorchOn;
            set
            {
                if (_isTorchOn == value)
                {
                    return;
                }

                _isTorchOn = value;
                IsTorchOnChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Changing this choice raises no event, so readers must read it again to see a new value.
        /// </summary>
        public bool UseAlternativeScanner { get; set; }

        public event EventHandler IsTorchOnChanged;
        public event EventHandler UserScannerAlertSettingsChanged;
    }
}
