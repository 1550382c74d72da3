// Stand-in for the Fiscal library's OperatingMode (register modes, combined as flags at registration).
using System;

namespace Fiscal.Data
{
    [Flags]
    public enum OperatingMode
    {
        None = 0,
        Cryptography = 1,
        Autonomous = 2,
        Auto = 4,
        Services = 8,
        GamblingBSO = 16,
        Internet = 32,
    }
}
