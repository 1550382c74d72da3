/*
 * Implicit values: Medium is 0 and the default, Large is 1.
 */
namespace Cydevel.Core.Database.ApplicationDatabase.Entities
{
    public enum PriceListAreaWidth
    {
        Medium,
        Large
    }
}
