// Stand-in for the Fiscal library's AgentTag (agent roles, combined as flags at registration).
using System;

namespace Fiscal.Data
{
    [Flags]
    public enum AgentTag
    {
        None = 0,
        BankAgent = 1,
        BankSubagent = 2,
        PayingAgent = 4,
        PayingSubagent = 8,
        Attorney = 16,
        Commissioner = 32,
        Another = 64,
    }
}
