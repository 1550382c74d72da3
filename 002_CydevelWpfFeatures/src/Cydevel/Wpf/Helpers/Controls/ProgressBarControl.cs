using System.Windows;
using System.Windows.Controls;

namespace Cydevel.Wpf.Helpers.Controls
{
    /// <summary>
    /// A spinning progress bar with a line of text under it, laid over the content it covers.
    /// </summary>
    public class ProgressBarControl : UserControl
    {
        private readonly TextBlock _description;

        public ProgressBarControl()
        {
            _description = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 16, 0, 0),
                FontSize = 16
            };

            var panel = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            panel.Children.Add(new ProgressBar
            {
                IsIndeterminate = true,
                Width = 48,
                Height = 48,
                Style = (Style)TryFindResource("MaterialDesignCircularProgressBar")
            });
            panel.Children.Add(_description);

            Content = new Grid
            {
                Background = (System.Windows.Media.Brush)TryFindResource("MaterialDesignPaper"),
                Children = { panel }
            };
        }

        /// <summary>
        /// The text under the bar; none when empty.
        /// </summary>
        public string Description
        {
            get => _description.Text;
            set
            {
                _description.Text = value;
                _description.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }
    }
}
