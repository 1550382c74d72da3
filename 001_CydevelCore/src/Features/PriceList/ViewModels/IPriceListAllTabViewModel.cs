namespace Cydevel.Core.Features.PriceList.ViewModels
{
    /// <summary>
    /// The view model of the all-products tab; the container resolves each tab by its own interface.
    /// </summary>
    public interface IPriceListAllTabViewModel : IPriceListTabViewModel
    {
    }
}
