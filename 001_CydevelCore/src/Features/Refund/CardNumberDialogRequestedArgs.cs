/*
 * Value struct pairing a cancel flag with a Referral result; the constructor sets both, and both
 * stay settable afterwards.
 */
using Cydevel.Core.Features.Sale.Domain;

namespace Cydevel.Core.Features.Refund
{
    public struct CardNumberDialogRequestedArgs
    {
        public bool Canceled { get; set; }

        public Sale.Domain.Referral Result { get; set; }

        public CardNumberDialogRequestedArgs(bool canceled, Sale.Domain.Referral result)
        {
            Canceled = canceled;
            Result = result;
        }
    }
}
