/*
 * Kind of price-list folder: a category or a product unit.
 */
namespace Cydevel.Core.Features.PriceList
{
    public enum FolderType
    {
        Category,

        ProductUnit,
    }
}
