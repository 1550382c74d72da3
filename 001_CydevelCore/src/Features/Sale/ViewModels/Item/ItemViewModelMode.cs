/*
 * Two internal modes for the item view model: Adding and Editing.
 */
namespace Cydevel.Core.Features.Sale.ViewModels.Item
{
    internal enum ItemViewModelMode
    {
        Adding,
        Editing,
    }
}
