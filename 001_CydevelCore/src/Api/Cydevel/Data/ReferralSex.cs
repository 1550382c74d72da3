/*
 * Female is 0 and therefore the default value; Male is 1.
 */
namespace Cydevel.Core.Api.Cydevel.Data
{
    public enum ReferralSex
    {
        Male = 1,
        Female = 0,
    }
}
