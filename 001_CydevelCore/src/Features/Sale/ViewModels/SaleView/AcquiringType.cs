/*
 * Lists the two acquiring kinds a sale view can distinguish.
 */
namespace Cydevel.Core.Features.Sale.ViewModels.SaleView
{
    public enum AcquiringType
    {
        Sberbank,
        Ucs,
    }
}
