// Stand-in for the Fiscal library's AtolComPort (COM ports an Atol register shows on Windows).
namespace Fiscal.Atol10
{
    public sealed class AtolComPort
    {
        /// <summary>
        /// Port of the register itself; negative when none was found.
        /// </summary>
        public int AtolPort { get; set; } = -1;

        /// <summary>
        /// Port of the OFD (Ethernet-over-USB) channel; negative when none was found.
        /// </summary>
        public int AtolOfdPort { get; set; } = -1;
    }
}
