// Stand-in for MaterialDesignThemes.Wpf.DialogHost: shows its DialogContent over its Content while IsOpen.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Holds a dialog over its content: while <see cref="IsOpen"/> is true the template shows
    /// <see cref="DialogContent"/> on a dimmed overlay. Closing raises <see cref="DialogClosingEvent"/>.
    /// </summary>
    [TemplatePart(Name = OverlayPartName, Type = typeof(UIElement))]
    public class DialogHost : ContentControl
    {
        public const string OverlayPartName = "PART_Overlay";

        /// <summary>
        /// Closes the nearest dialog host; the command parameter is passed on as the closing parameter.
        /// </summary>
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand(nameof(CloseDialogCommand), typeof(DialogHost));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(DialogHost),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(
            nameof(DialogContent), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

        public static readonly DependencyProperty CloseOnClickAwayProperty = DependencyProperty.Register(
            nameof(CloseOnClickAway), typeof(bool), typeof(DialogHost), new PropertyMetadata(false));

        public static readonly DependencyProperty DialogThemeProperty = DependencyProperty.Register(
            nameof(DialogTheme), typeof(BaseTheme), typeof(DialogHost), new PropertyMetadata(BaseTheme.Inherit));

        public static readonly RoutedEvent DialogClosingEvent = EventManager.RegisterRoutedEvent(
            nameof(DialogClosing), RoutingStrategy.Bubble, typeof(DialogClosingEventHandler), typeof(DialogHost));

        private UIElement _overlay;
        private object _closeParameter;

        static DialogHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(typeof(DialogHost)));
        }

        public DialogHost()
        {
            CommandBindings.Add(new CommandBinding(CloseDialogCommand, CloseDialogHandler, CloseDialogCanExecute));
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public object DialogContent
        {
            get => GetValue(DialogContentProperty);
            set => SetValue(DialogContentProperty, value);
        }

        public bool CloseOnClickAway
        {
            get => (bool)GetValue(CloseOnClickAwayProperty);
            set => SetValue(CloseOnClickAwayProperty, value);
        }

        public BaseTheme DialogTheme
        {
            get => (BaseTheme)GetValue(DialogThemeProperty);
            set => SetValue(DialogThemeProperty, value);
        }

        /// <summary>
        /// Raised when an open dialog closes, whether by <see cref="IsOpen"/>, the close command or a click away.
        /// </summary>
        public event DialogClosingEventHandler DialogClosing
        {
            add => AddHandler(DialogClosingEvent, value);
            remove => RemoveHandler(DialogClosingEvent, value);
        }

        public override void OnApplyTemplate()
        {
            if (_overlay != null)
            {
                _overlay.MouseLeftButtonUp -= OverlayOnMouseLeftButtonUp;
            }

            base.OnApplyTemplate();

            _overlay = GetTemplateChild(OverlayPartName) as UIElement;
            if (_overlay != null)
            {
                _overlay.MouseLeftButtonUp += OverlayOnMouseLeftButtonUp;
            }
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = (DialogHost)d;
            // Here DialogClosing is raised only after IsOpen has already turned false, so no
            // handler can keep the dialog open, unlike the library, whose closing arguments can
            // cancel the close. Nothing is raised on opening, where the library raises
            // DialogOpened.
            if ((bool)e.OldValue && !(bool)e.NewValue)
            {
                var parameter = host._closeParameter;
                host._closeParameter = null;
                host.RaiseEvent(new DialogClosingEventArgs(DialogClosingEvent, host, parameter));
            }
        }

        private void OverlayOnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only a click on the dimmed overlay itself counts, not one inside the dialog content.
            if (CloseOnClickAway && ReferenceEquals(e.OriginalSource, _overlay))
            {
                // A click away closes with a null parameter in this stub, while the library passes
                // its CloseOnClickAwayParameter.
                IsOpen = false;
            }
        }

        private void CloseDialogCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsOpen;
        }

        private void CloseDialogHandler(object sender, ExecutedRoutedEventArgs e)
        {
            _closeParameter = e.Parameter;
            IsOpen = false;
            e.Handled = true;
        }
    }
}
