/*
 * Declares scanner preferences. The alert setting uses explicit get and set methods, while torch
 * and alternative-scanner flags are properties. Change events exist only for the torch and the
 * alert setting.
 */
using System;
using Cydevel.Core.Helpers;
using Microsoft.Extensions.Logging;
using Cydevel.Core.Features.Settings;

namespace Cydevel.Core.Features.Scanner
{
    public interface IScannerSettingsService
    {
        bool GetUserScannerAlertSettings();
        void SetUserScannerAlertSettings(bool value);
        bool IsTorchOn { get; set; }
        bool UseAlternativeScanner { get; set; }
        event EventHandler IsTorchOnChanged;
        event EventHandler UserScannerAlertSettingsChanged;
    }
}
