/*
 * Bundles a sale-domain referral with whether its remove button is enabled; the full type name
 * keeps Referral from resolving to this namespace.
 */
using Cydevel.Core.Features.Sale.Domain;

namespace Cydevel.Core.Features.Referral
{
    public struct BonusCardInfoArgs
    {
        public Cydevel.Core.Features.Sale.Domain.Referral Referral { get; set; }
        public bool RemoveButtonEnabled { get; set; }

        public BonusCardInfoArgs(Cydevel.Core.Features.Sale.Domain.Referral referral, bool removeButtonEnabled)
        {
            Referral = referral;
            RemoveButtonEnabled = removeButtonEnabled;
        }
    }
}
