/*
 * Plain data object with a setter on each property; UcsSettingsViewModel edits four of them and
 * leaves the terminal and connection fields as it read them.
 */
namespace Cydevel.Core.Features.Settings
{
    /// <summary>
    /// UCS pinpad settings, stored as JSON in UcsSettingsSerialized.
    /// </summary>
    public sealed class UcsSettings
    {
        public UcsTerminalModel TerminalModel { get; set; }

        public UcsConnectionType ConnectionType { get; set; }

        /// <summary>
        /// This is a port number, not a list index, and 0 means no port was chosen.
        /// </summary>
        public int ComPort { get; set; }

        public string IpAddress { get; set; }

        public int IpPort { get; set; }

        public UcsPinpadChecksCount PinpadChecksCount { get; set; }

        public bool PrintBankCheckCopy { get; set; }

        public UcsWayToCutCheckCopy WayToCutCheckCopy { get; set; }
    }
}
