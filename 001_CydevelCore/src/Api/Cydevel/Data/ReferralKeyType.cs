/*
 * Phone is 0 and therefore the default value, although CardNumber is listed first.
 */
namespace Cydevel.Core.Api.Cydevel.Data
{
    public enum ReferralKeyType
    {
        CardNumber = 1,
        Phone = 0,
    }
}
