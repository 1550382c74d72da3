// Stand-in for MaterialDesignThemes.Wpf.PackIcon: an icon control chosen by Kind, drawn here as a Unicode symbol.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Shows the icon named by <see cref="Kind"/>. The library's vector paths are not available, so
    /// each kind is drawn as a close Unicode symbol in <see cref="Control.Foreground"/>, scaled to the control.
    /// </summary>
    public class PackIcon : Control
    {
        /// <summary>
        /// Several kinds share one symbol here (Refresh and Autorenew, EyeOff and Cancel,
        /// Check-style pairs), so icons that the library draws differently look the same in this
        /// stub.
        /// </summary>
        private static readonly Dictionary<PackIconKind, string> _glyphs = new Dictionary<PackIconKind, string>
        {
            { PackIconKind.Alert, "\u26A0" },
            { PackIconKind.AlertCircle, "\u2757" },
            { PackIconKind.ArrowCollapseLeft, "\u21E4" },
            { PackIconKind.ArrowLeft, "\u2190" },
            { PackIconKind.ArrowRight, "\u2192" },
            { PackIconKind.ArrowUp, "\u2191" },
            { PackIconKind.Autorenew, "\u27F3" },
            { PackIconKind.Barcode, "\u2590\u258C\u2590" },
            { PackIconKind.BarcodeScan, "\u2590\u258C\u2590" },
            { PackIconKind.Calendar, "\U0001F4C5" },
            { PackIconKind.CalendarMonth, "\U0001F4C6" },
            { PackIconKind.CalendarMonthOutline, "\U0001F4C6" },
            { PackIconKind.Cancel, "\u2298" },
            { PackIconKind.Cart, "\U0001F6D2" },
            { PackIconKind.Cash, "\U0001F4B5" },
            { PackIconKind.Check, "\u2713" },
            { PackIconKind.CheckCircle, "\u2714" },
            { PackIconKind.CheckboxMarkedOutline, "\u2611" },
            { PackIconKind.Close, "\u2715" },
            { PackIconKind.CloseCircleOutline, "\u2297" },
            { PackIconKind.Comment, "\U0001F4AC" },
            { PackIconKind.CreditCard, "\U0001F4B3" },
            { PackIconKind.Delete, "\U0001F5D1" },
            { PackIconKind.ExportVariant, "\u21EA" },
            { PackIconKind.Eye, "\U0001F441" },
            { PackIconKind.EyeOff, "\u2298" },
            { PackIconKind.Filter, "\u25BC" },
            { PackIconKind.FilterMinus, "\u25BD" },
            { PackIconKind.InformationOutline, "\u24D8" },
            { PackIconKind.Keyboard, "\u2328" },
            { PackIconKind.Minus, "\u2212" },
            { PackIconKind.Pencil, "\u270E" },
            { PackIconKind.Plus, "+" },
            { PackIconKind.Printer, "\U0001F5B6" },
            { PackIconKind.PrinterPosOutline, "\U0001F5B6" },
            { PackIconKind.Refresh, "\u27F3" },
            { PackIconKind.Reload, "\u21BB" },
            { PackIconKind.Scale, "\u2696" },
            { PackIconKind.Send, "\u27A4" },
            { PackIconKind.Sort, "\u21C5" },
            { PackIconKind.Star, "\u2605" },
            { PackIconKind.StarOutline, "\u2606" },
            { PackIconKind.Sync, "\u21C4" },
            { PackIconKind.ViewList, "\u2630" },
            { PackIconKind.ViewListOutline, "\u2630" },
            { PackIconKind.ViewModule, "\u25A6" },
            { PackIconKind.ViewModuleOutline, "\u25A6" },
            { PackIconKind.WindowClose, "\u2715" },
            { PackIconKind.WindowMaximize, "\u25A1" },
            { PackIconKind.WindowMinimize, "\u2581" },
            { PackIconKind.WindowRestore, "\u2750" },
            { PackIconKind.WizardHat, "\U0001F3A9" },
            { PackIconKind.Wrench, "\U0001F527" },
        };

        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon), new PropertyMetadata(default(PackIconKind), OnKindChanged));

        private static readonly DependencyPropertyKey GlyphPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(Glyph), typeof(string), typeof(PackIcon), new PropertyMetadata(_glyphs[default(PackIconKind)]));

        public static readonly DependencyProperty GlyphProperty = GlyphPropertyKey.DependencyProperty;

        static PackIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(typeof(PackIcon)));
        }

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        /// <summary>
        /// The symbol drawn for <see cref="Kind"/>.
        /// </summary>
        public string Glyph => (string)GetValue(GlyphProperty);

        private static void OnKindChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The glyph is looked up with the indexer, so a kind with no entry in the table throws
            // KeyNotFoundException here, whereas the library has a drawing for every kind.
            d.SetValue(GlyphPropertyKey, _glyphs[(PackIconKind)e.NewValue]);
        }
    }
}
