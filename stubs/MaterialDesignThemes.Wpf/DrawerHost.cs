// Stand-in for MaterialDesignThemes.Wpf.DrawerHost: a left drawer that slides over the content while IsLeftDrawerOpen.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Shows <see cref="LeftDrawerContent"/> at the left over its content while
    /// <see cref="IsLeftDrawerOpen"/> is true; a click on the dimmed rest closes the drawer.
    /// </summary>
    [TemplatePart(Name = OverlayPartName, Type = typeof(UIElement))]
    public class DrawerHost : ContentControl
    {
        public const string OverlayPartName = "PART_Overlay";

        public static readonly DependencyProperty LeftDrawerContentProperty = DependencyProperty.Register(
            nameof(LeftDrawerContent), typeof(object), typeof(DrawerHost), new PropertyMetadata(null));

        public static readonly DependencyProperty IsLeftDrawerOpenProperty = DependencyProperty.Register(
            nameof(IsLeftDrawerOpen), typeof(bool), typeof(DrawerHost),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private UIElement _overlay;

        static DrawerHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DrawerHost), new FrameworkPropertyMetadata(typeof(DrawerHost)));
        }

        public object LeftDrawerContent
        {
            get => GetValue(LeftDrawerContentProperty);
            set => SetValue(LeftDrawerContentProperty, value);
        }

        public bool IsLeftDrawerOpen
        {
            get => (bool)GetValue(IsLeftDrawerOpenProperty);
            set => SetValue(IsLeftDrawerOpenProperty, value);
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

        private void OverlayOnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // This stub closes only the left drawer, the only one it has; the library's DrawerHost
            // also has top, right and bottom drawers, and an overlay click closes all of them.
            IsLeftDrawerOpen = false;
        }
    }
}
