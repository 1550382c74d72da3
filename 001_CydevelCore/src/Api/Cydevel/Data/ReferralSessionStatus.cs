/*
 * Two referral session states; Active is 0 and therefore the default value.
 */
namespace Cydevel.Core.Api.Cydevel.Data
{
    public enum ReferralSessionStatus
    {
        Active = 0,
        NotConfirmed = 1,
    }
}
