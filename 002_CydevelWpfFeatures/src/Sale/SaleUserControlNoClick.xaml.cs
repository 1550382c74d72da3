/*
 * Sale control variant that, once its markup loads, paints the grid white and shows an arrow
 * cursor over the grid and button.
 */
using System.Windows.Input;
using System.Windows.Media;

namespace Cydevel.Wpf.Features.Sale
{
    public class SaleUserControlNoClick : SaleUserControl
    {
        public SaleUserControlNoClick()
        {
            InitializeComponent();

            SaleGrid.Background = Brushes.White;
            SaleButton.Cursor = Cursors.Arrow;
            SaleGrid.Cursor = Cursors.Arrow;
        }
    }
}
