/*
 * Close result of the session-confirmation view model: cancelled true with a null session, or
 * false with the now-active session.
 */
using Cydevel.Core.Api.Cydevel.Data;

namespace Cydevel.Core.Features.Referral
{
    public struct ReferralConfirmSessionArgs
    {
        public bool Cancelled { get; set; }
        public ReferralSession Session { get; set; }

        public ReferralConfirmSessionArgs(bool cancelled, ReferralSession session)
        {
            Cancelled = cancelled;
            Session = session;
        }
    }
}
