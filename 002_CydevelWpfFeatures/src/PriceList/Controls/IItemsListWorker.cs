/*
 * Describes what an items list needs from its owner. It exposes flags for showing the amount and
 * price blocks and for category ordering mode, plus commands for clicks on products, folders and
 * the category up and down buttons.
 */
using System.Windows.Input;

namespace Cydevel.Wpf.Features.PriceList.Controls
{
    public interface IItemsListWorker
    {
        bool AmountBlockVisible { get; }
        bool PriceBlockVisible { get; }
        bool CategoriesOrderModeEnabled { get; }

        ICommand ProductClickedCommand { get; }
        ICommand FolderClickedCommand { get; }
        ICommand CategoryUpClickedCommand { get; }
        ICommand CategoryDownClickedCommand { get; }
    }
}
