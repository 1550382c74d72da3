// Stand-in for Dragablz.TabablzControl: a tab control whose tabs the library lets the user drag; here a plain TabControl.
using System.Windows;
using System.Windows.Controls;

namespace Dragablz
{
    /// <summary>
    /// A <see cref="TabControl"/>; <see cref="FixedHeaderCount"/> is the number of leading tabs that
    /// keep their place (tabs are not dragged in this stand-in, so all keep it).
    /// </summary>
    public class TabablzControl : TabControl
    {
        public static readonly DependencyProperty FixedHeaderCountProperty = DependencyProperty.Register(
            nameof(FixedHeaderCount), typeof(int), typeof(TabablzControl), new PropertyMetadata(0));

        public int FixedHeaderCount
        {
            get => (int)GetValue(FixedHeaderCountProperty);
            set => SetValue(FixedHeaderCountProperty, value);
        }
    }
}
