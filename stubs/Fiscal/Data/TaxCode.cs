// Stand-in for the Fiscal library's TaxCode (tax systems, combined as flags at registration).
using System;

namespace Fiscal.Data
{
    [Flags]
    public enum TaxCode
    {
        None = 0,
        OSN = 1,
        USN_In = 2,
        USN_InOut = 4,
        ENVD = 8,
        ESN = 16,
        Patent = 32,
    }
}
