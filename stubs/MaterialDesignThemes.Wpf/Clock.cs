// Stand-in for MaterialDesignThemes.Wpf.Clock: a time picker that holds the chosen Time.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Lets the user pick the hour and minute of <see cref="Time"/> from two lists; the date part is kept.
    /// </summary>
    [TemplatePart(Name = HoursPartName, Type = typeof(System.Windows.Controls.Primitives.Selector))]
    [TemplatePart(Name = MinutesPartName, Type = typeof(System.Windows.Controls.Primitives.Selector))]
    public class Clock : Control
    {
        public const string HoursPartName = "PART_Hours";
        public const string MinutesPartName = "PART_Minutes";

        public static readonly DependencyProperty TimeProperty = DependencyProperty.Register(
            nameof(Time), typeof(DateTime), typeof(Clock),
            new FrameworkPropertyMetadata(default(DateTime), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTimeChanged));

        private System.Windows.Controls.Primitives.Selector _hours;
        private System.Windows.Controls.Primitives.Selector _minutes;

        static Clock()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Clock), new FrameworkPropertyMetadata(typeof(Clock)));
        }

        public DateTime Time
        {
            get => (DateTime)GetValue(TimeProperty);
            set => SetValue(TimeProperty, value);
        }

        /// <summary>
        /// This stub picks the time from two selectors filled with 0 to 23 and 0 to 59, with no
        /// AM/PM choice; the library's Clock draws a round dial and switches between hour and
        /// minute display.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (_hours != null) _hours.SelectionChanged -= PartOnSelectionChanged;
            if (_minutes != null) _minutes.SelectionChanged -= PartOnSelectionChanged;

            base.OnApplyTemplate();

            _hours = GetTemplateChild(HoursPartName) as System.Windows.Controls.Primitives.Selector;
            _minutes = GetTemplateChild(MinutesPartName) as System.Windows.Controls.Primitives.Selector;
            if (_hours != null) _hours.ItemsSource = Enumerable.Range(0, 24).ToArray();
            if (_minutes != null) _minutes.ItemsSource = Enumerable.Range(0, 60).ToArray();

            ShowTime();

            if (_hours != null) _hours.SelectionChanged += PartOnSelectionChanged;
            if (_minutes != null) _minutes.SelectionChanged += PartOnSelectionChanged;
        }

        private static void OnTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Clock)d).ShowTime();
        }

        private void ShowTime()
        {
            if (_hours != null && _hours.SelectedIndex != Time.Hour) _hours.SelectedIndex = Time.Hour;
            if (_minutes != null && _minutes.SelectedIndex != Time.Minute) _minutes.SelectedIndex = Time.Minute;
        }

        private void PartOnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var hour = _hours?.SelectedIndex >= 0 ? _hours.SelectedIndex : Time.Hour;
            var minute = _minutes?.SelectedIndex >= 0 ? _minutes.SelectedIndex : Time.Minute;
            Time = Time.Date + new TimeSpan(hour, minute, 0);
        }
    }
}
