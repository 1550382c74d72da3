namespace Cydevel.Core.Features.Sale.ViewModels.Item
{
    /// <summary>
    /// The item editor opened to add a product to the sale.
    /// </summary>
    public interface IAddItemViewModel : IItemViewModel
    {
    }
}
