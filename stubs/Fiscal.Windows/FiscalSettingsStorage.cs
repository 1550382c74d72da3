// Stand-in for Fiscal.Windows.FiscalSettingsStorage: the fiscal settings the library kept in the Windows user settings file.
using System.Configuration;

namespace Fiscal.Windows
{
    /// <summary>
    /// The user-scoped fiscal settings of earlier versions (register connection, printer, receipt
    /// header), kept by <see cref="ApplicationSettingsBase"/> in the user's settings file.
    /// <see cref="ApplicationSettingsBase.Upgrade"/> brings over the values of the previous version.
    /// </summary>
    public sealed class FiscalSettingsStorage : ApplicationSettingsBase
    {
        private static readonly FiscalSettingsStorage _default = (FiscalSettingsStorage)Synchronized(new FiscalSettingsStorage());

        public static FiscalSettingsStorage Default => _default;

        /// <summary>
        /// Connection settings of the Atol register, as the driver's JSON.
        /// </summary>
        [UserScopedSetting]
        public string AtolConnectSettings
        {
            get => (string)this[nameof(AtolConnectSettings)];
            set => this[nameof(AtolConnectSettings)] = value;
        }

        /// <summary>
        /// Connection settings of the Shtrih register, as JSON.
        /// </summary>
        [UserScopedSetting]
        public string ShtrihConnectSettings
        {
            get => (string)this[nameof(ShtrihConnectSettings)];
            set => this[nameof(ShtrihConnectSettings)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool PrintDocumentOnOpenSession
        {
            get => (bool)this[nameof(PrintDocumentOnOpenSession)];
            set => this[nameof(PrintDocumentOnOpenSession)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("Atol")]
        public PrinterDriver PrinterDriver
        {
            get => (PrinterDriver)this[nameof(PrinterDriver)];
            set => this[nameof(PrinterDriver)] = value;
        }

        /// <summary>
        /// Name of the Windows printer for non-fiscal receipts.
        /// </summary>
        [UserScopedSetting]
        public string PrinterName
        {
            get => (string)this[nameof(PrinterName)];
            set => this[nameof(PrinterName)] = value;
        }

        /// <summary>
        /// The receipt header as JSON; empty when none was saved.
        /// </summary>
        [UserScopedSetting]
        public string Cliche
        {
            get => (string)this[nameof(Cliche)];
            set => this[nameof(Cliche)] = value;
        }
    }
}
