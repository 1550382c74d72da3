/*
 * Code-behind for a user control whose layout lives entirely in its XAML; the constructor only
 * loads that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cydevel.Wpf.Features.PriceList.Controls
{
    /// <summary>
    /// Логика взаимодействия для PriceListItemWithoutImageControl.xaml
    /// </summary>
    public partial class PriceListItemWithoutImageControl : UserControl
    {
        public PriceListItemWithoutImageControl()
        {
            InitializeComponent();
        }
    }
}
