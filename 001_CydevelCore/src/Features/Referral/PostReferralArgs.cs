/*
 * Holds the result of posting a referral session: an error string and the posted session data,
 * both set by the constructor.
 */
using Cydevel.Core.Api.Cydevel.Data;

namespace Cydevel.Core.Features.Referral
{
    public struct PostReferralArgs
    {
        public string Error { get; set; }
        public ReferralSessionPost PostReferralSession { get; set; }
        
        public PostReferralArgs(string error, ReferralSessionPost postReferralSession)
        {
            Error = error;
            PostReferralSession = postReferralSession;
        }
    }
}
