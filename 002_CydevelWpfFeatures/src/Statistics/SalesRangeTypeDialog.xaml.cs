/*
 * Offers five preset sales periods as buttons. Each button's click handler raises
 * SalesRangeTypeSelected with the matching SalesRangeType value. The dialog keeps no state and
 * does not close itself, so subscribers decide what happens after a choice.
 */
using System;
using System.Globalization;
using System.Windows;
using Cydevel.Core.Features.Statistics;
using Cydevel.Core.Helpers;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Wpf.Features.Statistics
{
    /// <summary>
    /// Логика взаимодействия для SalesRangeTypeDialog.xaml
    /// </summary>
    public partial class SalesRangeTypeDialog
    {
        /// <summary>
        /// Raised once per button click, with the chosen period as the argument.
        /// </summary>
        public event EventHandler<SalesRangeType> SalesRangeTypeSelected;

        public SalesRangeTypeDialog() {
            InitializeComponent();
            ApplyLocalization();
        }

        private void ApplyLocalization() {
            TodayButton.Content = CommonResources.dialog_today;
            YesterdayButton.Content = CommonResources.dialog_yesterday;
            WeekButton.Content = CommonResources.statistics_week;
            // Shows the name that ToMonthName gives for the current date, title-cased by
            // invariant-culture rules, and set once at construction.
            MonthButton.Content = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(DateTime.Now.ToMonthName());
            ByDateButton.Content = CommonResources.dialog_by_date;
        }

        /// <summary>
        /// The "today" choice reports Today.
        /// </summary>
        private void OnTodayClicked(object sender, RoutedEventArgs e) {
            SalesRangeTypeSelected?.Invoke(this, SalesRangeType.Today);
        }
        
        private void OnYesterdayClicked(object sender, RoutedEventArgs e) {
            SalesRangeTypeSelected?.Invoke(this, SalesRangeType.Yesterday);
        }
        
        private void OnByDateClicked(object sender, RoutedEventArgs e) {
            // ByDate only reports the choice; picking the actual dates is left to the subscriber.
            SalesRangeTypeSelected?.Invoke(this, SalesRangeType.ByDate);
        }
        
        private void OnWeekClicked(object sender, RoutedEventArgs e) {
            SalesRangeTypeSelected?.Invoke(this, SalesRangeType.Week);
        }
        
        private void OnMonthClicked(object sender, RoutedEventArgs e) {
            SalesRangeTypeSelected?.Invoke(this, SalesRangeType.Month);
        }
    }
}
