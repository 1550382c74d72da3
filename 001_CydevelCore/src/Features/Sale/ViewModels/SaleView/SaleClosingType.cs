/*
 * Closing choice for a sale. Unselected is the zero value and so the default.
 */
namespace Cydevel.Core.Features.Sale.ViewModels.SaleView
{
    public enum SaleClosingType
    {
        Unselected,
        Hide,
        Delete,
    }
}
