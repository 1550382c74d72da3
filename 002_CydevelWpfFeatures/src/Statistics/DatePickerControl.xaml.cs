/*
 * Wraps a calendar in an overlay with OK and Cancel buttons for picking one date. Callers create
 * it through InitDatePicker, which limits the selectable days to the given bounds and preselects
 * the initial date. OK reports the chosen date to the listener and leaves the control in place.
 * Cancel removes the control from its parent panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Wpf.Features.Statistics
{
    /// <summary>
    /// Логика взаимодействия для DatePickerControl.xaml
    /// </summary>
    public partial class DatePickerControl
    {
        public DateTime SelectedDate;
        
        private readonly IOnDatePickerDialogResultListener _datePickerDialogListener;

        /// <summary>
        /// Private, so every instance comes from InitDatePicker.
        /// </summary>
        private DatePickerControl(DateTime initDate, DateTime minDate, DateTime maxDate, IOnDatePickerDialogResultListener listener) {
            InitializeComponent();
            ApplyLocalization();

            _datePickerDialogListener = listener;

            CalendarPicker.DisplayDateChanged += OnDisplayDateChanged;

            // Only the date parts are used, so the whole first and last days stay selectable
            // whatever time the bounds carry.
            CalendarPicker.DisplayDateStart = minDate.Date;
            CalendarPicker.DisplayDateEnd = maxDate.Date;

            CalendarPicker.SelectedDate = initDate.Date;
            CalendarPicker.DisplayDate = initDate.Date;
        }

        private void ApplyLocalization() {
            // Gives the calendar the current culture, so month and day names follow the user's
            // locale.
            var lang = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.ToString());
            CalendarPicker.Language = lang;

            ConfirmButton.Content = CommonResources.common_ok;
            CancelButton.Content = CommonResources.common_cancel;
        }

        private void OnDisplayDateChanged(object sender, CalendarDateChangedEventArgs e) {
            // Reacts only while a date is selected.
            if (CalendarPicker.SelectedDate != null) {
                CalendarPicker.DisplayDate = e.AddedDate.Value;
            }
        }

        public static DatePickerControl InitDatePicker(DateTime initDate, DateTime minDate, DateTime maxDate, IOnDatePickerDialogResultListener listener) {
            return new DatePickerControl(initDate, minDate, maxDate, listener);
        }

        private void ConfirmButtonClicked(object sender, RoutedEventArgs e) {
            // With no date selected, OK does nothing and the picker stays open.
            if (CalendarPicker.SelectedDate != null) {
                _datePickerDialogListener.OnDialogResult(this, CalendarPicker.SelectedDate.Value);
            }
        }
        
        /// <summary>
        /// The listener hears only OK, so on Cancel the picker takes itself off the grid it was
        /// added to.
        /// </summary>
        private void CancelButtonClicked(object sender, RoutedEventArgs e) {
            (Parent as Panel)?.Children.Remove(this);
        }

        /// <summary>
        /// Receives only confirmed results; the implementer decides when to remove the picker.
        /// </summary>
        public interface IOnDatePickerDialogResultListener
        {
            void OnDialogResult(DatePickerControl dialog, DateTime selectedDate);
        }
    }
}
