/*
 * Code-behind for a user control whose layout and bindings live entirely in its XAML; the
 * constructor only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cydevel.Wpf.Features.PriceList.Controls
{
    /// <summary>
    /// Логика взаимодействия для CategoryTileItemWithoutImageControl.xaml
    /// </summary>
    public partial class CategoryTileItemWithoutImageControl : UserControl
    {
        public CategoryTileItemWithoutImageControl()
        {
            InitializeComponent();
        }
    }
}
