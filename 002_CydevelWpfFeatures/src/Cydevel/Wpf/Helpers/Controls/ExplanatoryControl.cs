using System;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.ViewModel;

namespace Cydevel.Wpf.Helpers.Controls
{
    /// <summary>
    /// Shown in place of empty or failed content: a title, a description and an optional button.
    /// Pressing the button runs the action given to <see cref="Show(string, string, string, Action, string, ExplanatoryMessageType)"/>
    /// and raises <see cref="ButtonClicked"/>; <see cref="ExplanatoryTag"/> tells the handler which message it was.
    /// </summary>
    public class ExplanatoryControl : UserControl
    {
        private readonly TextBlock _title;
        private readonly TextBlock _description;
        private readonly Button _button;
        private Action _buttonAction;

        public event EventHandler ButtonClicked;

        public ExplanatoryControl()
        {
            _title = new TextBlock
            {
                FontSize = 20,
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap
            };
            _description = new TextBlock
            {
                FontSize = 14,
                Margin = new Thickness(0, 8, 0, 0),
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap
            };
            _button = new Button
            {
                Margin = new Thickness(0, 16, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Center,
                Style = (Style)TryFindResource("MaterialDesignFlatButton")
            };
            _button.Click += (sender, args) =>
            {
                _buttonAction?.Invoke();
                ButtonClicked?.Invoke(this, EventArgs.Empty);
            };

            Content = new StackPanel
            {
                Margin = new Thickness(24),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Children = { _title, _description, _button }
            };
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The tag of the message shown last.
        /// </summary>
        public string ExplanatoryTag { get; private set; }

        /// <summary>
        /// The kind of the message shown last.
        /// </summary>
        public ExplanatoryMessageType MessageType { get; private set; }

        public void Show(ExplanatoryInfo info)
        {
            Show(info.Title, info.Description, info.ButtonText, info.ButtonAction, info.Tag, info.MessageType);
        }

        public void Show(Maybe<ExplanatoryInfo> info)
        {
            Show(info.Value);
        }

        public void Show(string title, string description, string buttonText, Action buttonAction, string tag,
                         ExplanatoryMessageType messageType)
        {
            _title.Text = title;
            _title.Visibility = string.IsNullOrEmpty(title) ? Visibility.Collapsed : Visibility.Visible;
            _description.Text = description;
            _description.Visibility = string.IsNullOrEmpty(description) ? Visibility.Collapsed : Visibility.Visible;
            _button.Content = buttonText;
            _button.Visibility = string.IsNullOrEmpty(buttonText) ? Visibility.Collapsed : Visibility.Visible;
            _buttonAction = buttonAction;
            ExplanatoryTag = tag;
            MessageType = messageType;
            Visibility = Visibility.Visible;
        }
    }
}
