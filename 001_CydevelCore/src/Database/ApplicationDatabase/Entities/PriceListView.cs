/*
 * Implicit values: List is 0 and the default, Thumbnail is 1.
 */
namespace Cydevel.Core.Database.ApplicationDatabase.Entities
{
    public enum PriceListView
    {
        List,
        Thumbnail
    }
}
