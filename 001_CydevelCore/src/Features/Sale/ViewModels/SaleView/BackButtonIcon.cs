/*
 * Selects which of two icons the sale view's back button shows.
 */
namespace Cydevel.Core.Features.Sale.ViewModels.SaleView
{
    public enum BackButtonIcon
    {
        Arrow,
        Cross,
    }
}
