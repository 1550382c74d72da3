/*
 * Reports a closed client-info view: a cancelled flag and the edited sale-domain referral, reached
 * through the relative Sale.Domain path.
 */
namespace Cydevel.Core.Features.Referral
{
    public struct ReferralClientInfoClosedArgs
    {
        public bool Cancelled { get; set; }
        public Sale.Domain.Referral EditedReferral { get; set; }

        public ReferralClientInfoClosedArgs(bool cancelled, Sale.Domain.Referral editedReferral)
        {
            Cancelled = cancelled;
            EditedReferral = editedReferral;
        }
    }
}
