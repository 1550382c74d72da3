using System;
using System.Configuration;

namespace Cydevel.Wpf.Properties
{
    /// <summary>
    /// The program's per-user settings, kept by the framework in the user's configuration file.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// The sale whose receipt was printed last; Guid.Empty when there is none.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
        public Guid LastPrintedSaleId
        {
            get => (Guid)this[nameof(LastPrintedSaleId)];
            set => this[nameof(LastPrintedSaleId)] = value;
        }
    }
}
