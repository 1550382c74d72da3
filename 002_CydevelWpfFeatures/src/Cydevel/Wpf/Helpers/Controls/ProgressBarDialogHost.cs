/*
 * Builds a modal progress overlay in code: a half-transparent black layer fills the control and
 * centres a card holding a label, a bar and a cancel button. The cancel button only raises
 * CancelClicked, so whoever shows the dialog must hide it and stop the work. The bar starts
 * indeterminate, and subclasses reach it through the protected Bar to show a set value, as
 * PercentProgressBarDialogHost does.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Cydevel.Wpf.Helpers.Controls
{
    /// <summary>
    /// A modal progress dialog over the whole window: a spinning bar, a text and a cancel
    /// button that raises <see cref="CancelClicked"/>.
    /// </summary>
    public class ProgressBarDialogHost : UserControl
    {
        /// <summary>
        /// Raised with empty arguments on each click of the cancel button; with no subscriber a
        /// click does nothing.
        /// </summary>
        public event EventHandler CancelClicked;

        public ProgressBarDialogHost()
        {
            Label = new Label
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                FontSize = 16
            };
            Bar = new ProgressBar
            {
                Width = 240,
                Height = 8,
                Margin = new Thickness(0, 8, 0, 8),
                IsIndeterminate = true
            };
            var cancelButton = new Button
            {
                Content = Cydevel.Core.Resources.Strings.CommonResources.common_cancel,
                HorizontalAlignment = HorizontalAlignment.Right,
                Style = (Style)TryFindResource("MaterialDesignFlatButton")
            };
            cancelButton.Click += (sender, args) => CancelClicked?.Invoke(this, EventArgs.Empty);

            // Falls back to white when the paper brush resource is not found, so the card stays
            // opaque over the dim layer.
            var card = new Border
            {
                Background = (Brush)TryFindResource("MaterialDesignPaper") ?? Brushes.White,
                Padding = new Thickness(24),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Child = new StackPanel { Children = { Label, Bar, cancelButton } }
            };

            // Spanning 100 rows and columns lets the overlay cover every cell of a parent Grid
            // with up to that many; outside a Grid these attached values have no effect.
            Grid.SetRowSpan(this, 100);
            Grid.SetColumnSpan(this, 100);
            // Alpha 0x80 gives a half-opaque black, and a Grid with a background takes mouse hits,
            // so the content beneath cannot be clicked.
            Content = new Grid
            {
                Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)),
                Children = { card }
            };
        }

        /// <summary>
        /// The text over the bar.
        /// </summary>
        public Label Label { get; }

        /// <summary>
        /// Protected so that only subclasses change Value, Maximum or IsIndeterminate.
        /// </summary>
        protected ProgressBar Bar { get; }

        public string Description
        {
            // Returns null when the label's content was set to something other than a string.
            get => Label.Content as string;
            set => Label.Content = value;
        }
    }
}
