using System;
using System.Windows;
using System.Windows.Controls;

namespace Cydevel.Wpf.Helpers.Controls
{
    /// <summary>
    /// A spinning progress bar with a line of text under it, laid over the content it covers.
    /// A label and an action button can show under the text; the button raises
    /// <see cref="ActionButtonOnClick"/>.
    /// </summary>
    public class ProgressBarControl : UserControl
    {
        private readonly TextBlock _description;
        private readonly Button _actionButton;

        public ProgressBarControl()
        {
            // Out of sight until the page that declares it shows it.
            Visibility = Visibility.Collapsed;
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

            Label = new Label { HorizontalAlignment = HorizontalAlignment.Center };
            panel.Children.Add(Label);

            _actionButton = new Button
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 16, 0, 0),
                Visibility = Visibility.Collapsed
            };
            _actionButton.Click += (sender, args) => ActionButtonOnClick?.Invoke(this, EventArgs.Empty);
            panel.Children.Add(_actionButton);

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

        public event EventHandler ActionButtonOnClick;

        /// <summary>
        /// A second line under the description, set through its Content.
        /// </summary>
        public Label Label { get; }

        public bool ActionButtonVisible
        {
            get => _actionButton.Visibility == Visibility.Visible;
            set => _actionButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        public string ActionButtonText
        {
            get => _actionButton.Content as string;
            set => _actionButton.Content = value;
        }
    }
}
