/*
 * Code-behind for a user control whose layout is defined in its XAML; the constructor only loads
 * that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cydevel.Wpf.Features.PriceList.Controls
{
    /// <summary>
    /// Логика взаимодействия для CategoryTileItemControl.xaml
    /// </summary>
    public partial class CategoryTileItemControl : UserControl
    {
        public CategoryTileItemControl()
        {
            InitializeComponent();
        }
    }
}
