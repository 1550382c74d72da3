/*
 * Forwards this control's click to ClickCommand on its DataContext. The DataContext must be a
 * StoreStocktakeViewModel, or the cast throws.
 */
using System.Windows;

namespace Cydevel.Wpf.Features.Stocktake
{
    public partial class StockUserControl
    {
        public StockUserControl()
        {
            InitializeComponent();
        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            ((Core.Features.Stocktake.StoreStocktakeViewModel)DataContext).ClickCommand();
        }
    }
}
