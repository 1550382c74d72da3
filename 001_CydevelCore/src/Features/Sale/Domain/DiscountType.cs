/*
 * Marks a discount as an absolute amount (0) or a percent (1).
 */
namespace Cydevel.Core.Features.Sale.Domain
{
    public enum DiscountType
    {
        Absolute = 0,
        Percent = 1,
    }
}
