namespace Cydevel.Core.Features.PriceList.ViewModels
{
    /// <summary>
    /// The view model of the store tab (products in stock at the current store); the container
    /// resolves each tab by its own interface.
    /// </summary>
    public interface IPriceListStoreTabViewModel : IPriceListTabViewModel
    {
    }
}
