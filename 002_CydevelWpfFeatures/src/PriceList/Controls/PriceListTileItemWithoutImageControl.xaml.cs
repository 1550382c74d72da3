/*
 * Code-behind for a user control whose layout and bindings live entirely in its XAML; the
 * constructor only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cydevel.Wpf.Features.PriceList.Controls
{
    /// <summary>
    /// Логика взаимодействия для PriceListTileItemWithoutImageControl.xaml
    /// </summary>
    public partial class PriceListTileItemWithoutImageControl : UserControl
    {
        public PriceListTileItemWithoutImageControl()
        {
            InitializeComponent();
        }
    }
}
