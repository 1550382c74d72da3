using System.Windows;
using System.Windows.Controls;

namespace Cydevel.Wpf.Helpers.Controls {
    /// <summary>
    /// Interaction logic for InfoView.xaml
    /// </summary>
    public partial class InfoView : UserControl {
        public InfoView() {
            // Loads InfoView.xaml, whose markup holds no content, so this view renders empty.
            InitializeComponent();
        }
    }
}
