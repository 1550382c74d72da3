/*
 * Sort orders by name, price or count, each in a plain and a Desc form, plus None.
 */
namespace Cydevel.Core.Features.PriceList
{
    public enum PriceListSortMode
    {
        None,
        ByName,
        ByNameDesc,
        ByPrice,
        ByPriceDesc,
        ByCount,
        ByCountDesc
    }
}
