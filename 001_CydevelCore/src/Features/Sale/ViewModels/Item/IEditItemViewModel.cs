namespace Cydevel.Core.Features.Sale.ViewModels.Item
{
    /// <summary>
    /// The item editor opened on an item already in a sale.
    /// </summary>
    public interface IEditItemViewModel : IItemViewModel
    {
    }
}
