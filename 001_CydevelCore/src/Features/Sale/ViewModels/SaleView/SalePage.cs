/*
 * Names the three sale view pages. Items is the zero value and so the default.
 */
namespace Cydevel.Core.Features.Sale.ViewModels.SaleView
{
    public enum SalePage
    {
        Items,
        FullSale,
        Payment,
    }
}
