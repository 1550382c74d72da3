// Stand-in for MaterialDesignThemes.Wpf.PopupBox: a toggle button that opens its PopupContent in a popup.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Shows its toggle (the <see cref="ContentControl.Content"/>, three dots by default) and, while
    /// <see cref="IsPopupOpen"/>, <see cref="PopupContent"/> below it. A click inside the popup or
    /// outside it closes it.
    /// </summary>
    [ContentProperty(nameof(PopupContent))]
    [TemplatePart(Name = PopupPartName, Type = typeof(Popup))]
    public class PopupBox : ContentControl
    {
        public const string PopupPartName = "PART_Popup";

        public static readonly DependencyProperty PopupContentProperty = DependencyProperty.Register(
            nameof(PopupContent), typeof(object), typeof(PopupBox), new PropertyMetadata(null));

        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register(
            nameof(IsPopupOpen), typeof(bool), typeof(PopupBox),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty PlacementModeProperty = DependencyProperty.Register(
            nameof(PlacementMode), typeof(PopupBoxPlacementMode), typeof(PopupBox), new PropertyMetadata(PopupBoxPlacementMode.Undefined));

        private Popup _popup;

        static PopupBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupBox), new FrameworkPropertyMetadata(typeof(PopupBox)));
        }

        public object PopupContent
        {
            get => GetValue(PopupContentProperty);
            set => SetValue(PopupContentProperty, value);
        }

        public bool IsPopupOpen
        {
            get => (bool)GetValue(IsPopupOpenProperty);
            set => SetValue(IsPopupOpenProperty, value);
        }

        public PopupBoxPlacementMode PlacementMode
        {
            get => (PopupBoxPlacementMode)GetValue(PlacementModeProperty);
            set => SetValue(PlacementModeProperty, value);
        }

        public override void OnApplyTemplate()
        {
            if (_popup != null)
            {
                _popup.RemoveHandler(MouseUpEvent, new MouseButtonEventHandler(PopupOnMouseUp));
            }

            base.OnApplyTemplate();

            _popup = GetTemplateChild(PopupPartName) as Popup;
            if (_popup != null)
            {
                _popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Custom;
                _popup.CustomPopupPlacementCallback = PlacePopup;
                // Added with handledEventsToo, so the items' own MouseUp handlers run first.
                _popup.AddHandler(MouseUpEvent, new MouseButtonEventHandler(PopupOnMouseUp), true);
            }
        }

        /// <summary>
        /// Only BottomAndAlignRightEdges moves the popup: with a 40-wide toggle and a 120-wide
        /// popup, x is -80 and the right edges meet. Every other mode aligns the left edges, though
        /// the library offers more placements.
        /// </summary>
        private CustomPopupPlacement[] PlacePopup(Size popupSize, Size targetSize, Point offset)
        {
            var x = PlacementMode == PopupBoxPlacementMode.BottomAndAlignRightEdges
                ? targetSize.Width - popupSize.Width
                : 0;
            return new[] { new CustomPopupPlacement(new Point(x, targetSize.Height), PopupPrimaryAxis.Horizontal) };
        }

        /// <summary>
        /// Any mouse-up inside the popup closes it, whereas the library keeps it open when its
        /// StaysOpen property is set.
        /// </summary>
        private void PopupOnMouseUp(object sender, MouseButtonEventArgs e)
        {
            IsPopupOpen = false;
        }
    }
}
