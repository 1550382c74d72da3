/*
 * Carries the outcome of a referral view model closing: whether it was cancelled and the referral
 * it produced.
 */
using Cydevel.Core.Features.Sale.Domain;

namespace Cydevel.Core.Features.Referral
{
    public struct ReferralViewModelCloseArgs
    {
        public bool Cancelled { get; set; }
        public Cydevel.Core.Features.Sale.Domain.Referral Result { get; set; }

        /// <summary>
        /// The referral defaults to null for cancelled closes.
        /// </summary>
        public ReferralViewModelCloseArgs(bool cancelled, Cydevel.Core.Features.Sale.Domain.Referral referral = null)
        {
            Cancelled = cancelled;
            Result = referral;
        }
    }
}
