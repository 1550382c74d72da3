/*
 * Absolute is 0 and therefore the default value; Percent is 1.
 */
namespace Cydevel.Core.Database.AccountDatabase.Entities
{
    public enum DiscountType
    {
        Absolute = 0,
        Percent = 1
    }
}
