namespace Cydevel.Core.Features.Settings
{
    /// <summary>
    /// Sberbank pinpad settings, stored as JSON in SberbankSettingsSerialized.
    /// </summary>
    public sealed class SberbankSettings
    {
        /// <summary>
        /// COM port of the pinpad; 0 when none was chosen.
        /// </summary>
        public int ComPort { get; set; }

        public int BaudRate { get; set; } = 115200;

        public SberbankPinpadChecksCount PinpadChecksCount { get; set; }

        public bool PrintBankCheckCopy { get; set; }

        public SberbankWayToCutCheckCopy WayToCutCheckCopy { get; set; }
    }
}
