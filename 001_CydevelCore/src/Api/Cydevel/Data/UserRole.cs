/*
 * Three roles numbered 2, 3 and 7; any other value names no member.
 */
namespace Cydevel.Core.Api.Cydevel.Data
{
    public enum UserRole
    {
        Partner = 2,
        Seller = 3,
        SeniorSeller = 7,
    }
}
