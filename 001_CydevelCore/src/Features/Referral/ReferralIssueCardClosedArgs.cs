/*
 * Value-type pair reporting whether the card-issue screen was cancelled and which Referral it
 * produced, set through the constructor or the public setters.
 */
using Cydevel.Core.Features.Sale.Domain;

namespace Cydevel.Core.Features.Referral
{
    public struct ReferralIssueCardClosedArgs
    {
        public bool Cancelled { get; set; }
        public Sale.Domain.Referral Result { get; set; }


        public ReferralIssueCardClosedArgs(bool cancelled, Sale.Domain.Referral result)
        {
            this.Cancelled = cancelled;
            this.Result = result;
        }
    }
}
