using System;

namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// A session opened on a card or phone; card and client calls are made within it until it
    /// expires.
    /// </summary>
    public class ReferralSession : ReferralSessionPut
    {
        public DateTimeOffset Expires { get; set; }
    }
}
