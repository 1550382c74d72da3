/*
 * Pairs a tag with a referral session, the type carried by the edit-card view model's
 * session-confirmation request.
 */
using Cydevel.Core.Api.Cydevel.Data;

namespace Cydevel.Core.Features.Referral
{
    public struct ConfirmSessionArgs
    {
        public string Tag { get; set; }
        public ReferralSession Session { get; set; }

        public ConfirmSessionArgs(string tag, ReferralSession session)
        {
            Tag = tag;
            Session = session;
        }
    }
}
