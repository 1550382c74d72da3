// Stand-in for MaterialDesignThemes.Wpf.Card: a raised, rounded panel around its content.
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Draws its content on a rounded <see cref="Control.Background"/> with <see cref="Control.Padding"/>.
    /// </summary>
    public class Card : ContentControl
    {
        static Card()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Card), new FrameworkPropertyMetadata(typeof(Card)));
        }
    }
}
