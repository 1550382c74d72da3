// Stand-in for MaterialDesignThemes.Wpf.Snackbar: a bar that shows the messages of its MessageQueue.
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Shows each message of <see cref="MessageQueue"/> in turn; <see cref="IsActive"/> is true while
    /// one is on screen and <see cref="Message"/> holds it.
    /// </summary>
    public class Snackbar : Control
    {
        public static readonly DependencyProperty MessageQueueProperty = DependencyProperty.Register(
            nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar), new PropertyMetadata(null, OnMessageQueueChanged));

        /// <summary>
        /// Holds the queued content itself, whereas in the library Message is a SnackbarMessage
        /// that wraps that content.
        /// </summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
            nameof(Message), typeof(object), typeof(Snackbar), new PropertyMetadata(null));

        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            nameof(IsActive), typeof(bool), typeof(Snackbar), new PropertyMetadata(false));

        static Snackbar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(typeof(Snackbar)));
        }

        public SnackbarMessageQueue MessageQueue
        {
            get => (SnackbarMessageQueue)GetValue(MessageQueueProperty);
            set => SetValue(MessageQueueProperty, value);
        }

        public object Message
        {
            get => GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        internal void Show(object message)
        {
            Message = message;
            IsActive = true;
        }

        internal void Hide()
        {
            IsActive = false;
        }

        private static void OnMessageQueueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var snackbar = (Snackbar)d;
            (e.OldValue as SnackbarMessageQueue)?.Pair(null);
            snackbar.IsActive = false;
            (e.NewValue as SnackbarMessageQueue)?.Pair(snackbar);
        }
    }
}
