/*
 * WPF user control code-behind that builds its content from the companion XAML when constructed.
 */
using System.Windows.Controls;

namespace Cydevel.Wpf.Features.PriceList.Controls
{
    /// <summary>
    /// Логика взаимодействия для PriceListItemControl.xaml
    /// </summary>
    public partial class PriceListItemControl : UserControl
    {
        public PriceListItemControl()
        {
            // Named XAML elements stay null until this generated call runs.
            InitializeComponent();
        }
    }
}
