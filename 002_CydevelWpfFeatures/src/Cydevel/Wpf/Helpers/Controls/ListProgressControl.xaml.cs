/*
 * Fills the ListProgressIndicator content host with a spinning, indeterminate circular progress
 * bar when the control is built.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cydevel.Wpf.Helpers.Controls {
    /// <summary>
    /// Interaction logic for ListProgressControl.xaml
    /// </summary>
    public partial class ListProgressControl : UserControl {
        public ListProgressControl() {
            InitializeComponent();
            // If the style isn't found, TryFindResource returns null, so the bar keeps its default
            // look instead of throwing.
            ListProgressIndicator.Content = new ProgressBar {
                IsIndeterminate = true,
                Style = (Style)TryFindResource("MaterialDesignCircularProgressBar")
            };
        }
    }
}
