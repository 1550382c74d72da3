using System;
using System.Windows;
using Cydevel.Wpf.Helpers.PreviewTextBox;

namespace Cydevel.Wpf.Helpers.PreviewTextBox
{
    /// <summary>
    /// Provides data for the System.Windows.Controls.TextBoxBase.TextBox.PreviewTextChanged event.
    /// </summary>
    public class PreviewTextChangedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the System.Windows.Controls.TextBoxBase.TextBox.PreviewTextChangedEventArgs class.
        /// </summary>
        /// <param name="routedEvent">The identifier of this routed event instance. The identifier is one of the members of a System.Windows.Controls.TextBox.PreviewTextChanged routed event.</param>
        /// <param name="type">Gets a value indicating the type of the editing operation in the System.Windows.Controls.TextBox.PreviewTextChanged.Text from undo, insert, delete or replace.</param>
        /// <param name="text">Gets the System.Windows.Controls.TextBoxBase.TextBox.Text preview text that was changed.</param>
        public PreviewTextChangedEventArgs(RoutedEvent routedEvent, TextChangedType type, string text) : base(routedEvent) { Type = type; Text = text; }
        /// <summary>
        /// Initializes a new instance of the System.Windows.Controls.TextBoxBase.TextBox.PreviewTextChangedEventArgs class using the provided parameters.
        /// </summary>
        /// <param name="routedEvent">The identifier of this routed event instance. The identifier is one of the members of a System.Windows.Controls.TextBox.PreviewTextChanged routed event.</param>
        /// <param name="source">The object the routed event originates from.</param>
        /// <param name="type">Gets a value indicating the type of the editing operation in the System.Windows.Controls.TextBox.PreviewTextChanged.Text from undo, insert, delete or replace.</param>
        /// <param name="text">Gets the System.Windows.Controls.TextBoxBase.TextBox.Text preview text that was changed.</param>
        public PreviewTextChangedEventArgs(RoutedEvent routedEvent, object source, TextChangedType type, string text) : base(routedEvent, source) { Type = type; Text = text; }

        /// <summary>
        /// Gets the System.Windows.Controls.TextBoxBase.TextBox.Text preview text.
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// Gets a value indicating the type of the editing operation in the System.Windows.Controls.TextBox.PreviewTextChanged.Text from undo,
        /// insert, delete or replace.
        /// </summary>
        public TextChangedType Type { get; private set; }
    }
}
