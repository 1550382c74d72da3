/*
 * Implements the fiscal drivers' settings repository on top of the application settings
 * repository. Every getter reads the current application settings, and every setter writes through
 * Modify without comparing with the stored value. Setters of values that CommonFiscalSettings also
 * holds then copy the same value into the fiscal settings with SaveFiscalSetting, application
 * settings first. The Shtrih connect settings and the print-on-open-session flag have no field in
 * CommonFiscalSettings and are written to the application settings only.
 */
using System;
using Fiscal;
using Fiscal.Data;

namespace Cydevel.Core.Features.Settings
{
    /// <summary>
    /// The fiscal drivers' settings, read from the application settings. Every change is written
    /// to the application settings and, for the values the fiscal settings file keeps, to that
    /// file as well.
    /// </summary>
    internal sealed class PrintingSettingsRepository : IFiscalSettingsRepository
    {
        private readonly IApplicationSettingsRepository _applicationSettingsRepository;

        public PrintingSettingsRepository(IApplicationSettingsRepository applicationSettingsRepository)
        {
            _applicationSettingsRepository = applicationSettingsRepository ?? throw new ArgumentNullException(nameof(applicationSettingsRepository));
        }

        public string Atol10ConnectSettings
        {
            get => _applicationSettingsRepository.Get().Atol10Settings;
            set
            {
                // The two writes are separate calls with the application settings updated first,
                // so if the second call throws, the stores differ until the value is set again.
                _applicationSettingsRepository.Modify(t => t.Atol10Settings = value);
                _applicationSettingsRepository.SaveFiscalSetting(t => t.Atol10Settings = value);
            }
        }

        public string ShtrihConnectSettings
        {
            get => _applicationSettingsRepository.Get().ShtrihSettings;
            // Stored only in the application settings; CommonFiscalSettings has no Shtrih field.
            set => _applicationSettingsRepository.Modify(t => t.ShtrihSettings = value);
        }

        public string VikiPrintConnectSettings
        {
            get => _applicationSettingsRepository.Get().VikiPrintSettings;
            set
            {
                _applicationSettingsRepository.Modify(t => t.VikiPrintSettings = value);
                _applicationSettingsRepository.SaveFiscalSetting(t => t.VikiPrintSettings = value);
            }
        }

        public TaxNumber TaxNumber
        {
            get => _applicationSettingsRepository.Get().TaxNumber;
            // No comparison: assigning the same TaxNumber still rewrites both stores.
            set
            {
                _applicationSettingsRepository.Modify(t => t.TaxNumber = value);
                _applicationSettingsRepository.SaveFiscalSetting(t => t.TaxNumber = value);
            }
        }

        public PrintReceiptMode PrintReceiptMode
        {
            get => _applicationSettingsRepository.Get().PrintReceiptMode;
            set
            {
                _applicationSettingsRepository.Modify(t => t.PrintReceiptMode = value);
                _applicationSettingsRepository.SaveFiscalSetting(t => t.PrintReceiptMode = value);
            }
        }

        public PrintBankReceiptMode PrintBankReceiptMode
        {
            get => _applicationSettingsRepository.Get().PrintBankReceiptMode;
            set
            {
                _applicationSettingsRepository.Modify(t => t.PrintBankReceiptMode = value);
                _applicationSettingsRepository.SaveFiscalSetting(t => t.PrintBankReceiptMode = value);
            }
        }

        public bool PrintDocumentOnOpenSession
        {
            get => _applicationSettingsRepository.Get().PrintDocumentOnOpenSession;
            // Also kept only in the application settings.
            set => _applicationSettingsRepository.Modify(t => t.PrintDocumentOnOpenSession = value);
        }

        public Cliche Cliche
        {
            get => _applicationSettingsRepository.Get().Cliche;
            set
            {
                // The fiscal copy keeps the cliche as a JSON string in CommonFiscalSettings, where
                // a null value is read back as the default cliche.
                _applicationSettingsRepository.Modify(t => t.Cliche = value);
                _applicationSettingsRepository.SaveFiscalSetting(t => t.Cliche = value);
            }
        }

        public PrinterDriver PrinterDriver
        {
            get => _applicationSettingsRepository.Get().PrinterDriver;
            set
            {
                _applicationSettingsRepository.Modify(t => t.PrinterDriver = value);
                _applicationSettingsRepository.SaveFiscalSetting(t => t.PrinterDriver = value);
            }
        }
    }
}
