/*
 * Edits a begin and end date-time pair, either as one day or as a range. Clicking a date or time
 * label adds a date or time picker over MainContainerGrid. The picker reports back through one of
 * the OnDialogResult overloads, which updates the begin or end value and removes the picker. The
 * _isEndRangeEdit and _isEndTimeRangeEdit flags are set on each click and tell the result handlers
 * which value to change. The range toggle shows or hides the end-date row and moves the end
 * value's date while keeping its time. OK passes both values and the toggle state to
 * ChangeDateHandler.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Wpf.Features.Statistics
{
    /// <summary>
    /// Логика взаимодействия для RangeDatePickerDialog.xaml
    /// </summary>
    public partial class RangeDatePickerDialog : DatePickerControl.IOnDatePickerDialogResultListener, TimePickerControl.IOnTimePickerDialogResultListener
    {
        /// <summary>
        /// Arguments are the dialog, the begin value, the end value and whether range mode is on.
        /// </summary>
        public Action<RangeDatePickerDialog, DateTime, DateTime, bool> ChangeDateHandler;
        public Action RangeDatePickerCanceled;


        private DateTime _beginRangeDays;
        private DateTime _endRangeDays;
        
        /// <summary>
        /// Lower bound of the begin-date picker.
        /// </summary>
        private readonly DateTime _minDate = new DateTime(2013, 09, 01);
        /// <summary>
        /// Taken once at construction, so it stays fixed while the dialog is open, and the range
        /// toggle uses its date as the end date.
        /// </summary>
        private readonly DateTime _maxDate = DateTime.Now;

        //Флаг устанавливается в true при нажатии на конечную дату и сбрасывается об вновь выбранной дате начала в виджете 
        private bool _isEndRangeEdit;

        //Флаг устанавливается в true при нажатии на конечное время и сбрасывается об вновь выбранном времени начала в виджете 
        private bool _isEndTimeRangeEdit;

        public RangeDatePickerDialog(DateTime beginDateTime, DateTime endDateTime)
        {
            _beginRangeDays = beginDateTime;
            _endRangeDays = endDateTime;

            InitializeComponent();
            ApplyLocalization();
            // The toggle handlers are attached on Loaded and detached on Unloaded, so they are
            // active only while the dialog is in the visual tree.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            StartDate.Content = _beginRangeDays.ToShortDateString();
            FinishDate.Content = _endRangeDays.ToShortDateString();
            StartTime.Content = _beginRangeDays.ToShortTimeString();
            FinishTime.Content = _endRangeDays.ToShortTimeString();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            DateRangeToggleButton.Checked += DateRangeChecked;
            DateRangeToggleButton.Unchecked += DateRangeUnChecked;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            DateRangeToggleButton.Checked -= DateRangeChecked;
            DateRangeToggleButton.Unchecked -= DateRangeUnChecked;
        }

        private void DateRangeChecked(object sender, RoutedEventArgs e)
        {
            FinishDateGrid.Visibility = Visibility.Visible;
            StartDateTitle.Content = FromAndroidResources.date_range_text;
            // In range mode the end moves to today's date and keeps its hour, minute and second.
            // For example, an end of 10:30:15 on the 3rd becomes 10:30:15 today; milliseconds are
            // dropped.
            _endRangeDays = _maxDate.Date + new TimeSpan(_endRangeDays.Hour, _endRangeDays.Minute, _endRangeDays.Second);
            FinishDate.Content = _endRangeDays.ToShortDateString();
            StartTime.Content = _beginRangeDays.ToShortTimeString();
            FinishTime.Content = _endRangeDays.ToShortTimeString();
        }

        private void DateRangeUnChecked(object sender, RoutedEventArgs e)
        {
            FinishDateGrid.Visibility = Visibility.Collapsed;
            StartDateTitle.Content = FromAndroidResources.date_text;
            // In single-day mode the end moves onto the begin's date and keeps its time, so both
            // values share one day.
            _endRangeDays = _beginRangeDays.Date + new TimeSpan(_endRangeDays.Hour, _endRangeDays.Minute, _endRangeDays.Second);
            FinishDate.Content = _endRangeDays.ToShortDateString();
            StartTime.Content = _beginRangeDays.ToShortTimeString();
            FinishTime.Content = _endRangeDays.ToShortTimeString();
        }

        private void ConfirmButtonClicked(object sender, RoutedEventArgs e)
        {
            // The last argument says whether range mode is on.
            ChangeDateHandler?.Invoke(this, _beginRangeDays, _endRangeDays, DateRangeToggleButton.IsChecked.Value);
        }

        private void StartDateOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Makes the date result handler update the begin value.
            _isEndRangeEdit = false;
            ShowDatePicker(true);
        }

        private void FinishDateOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Makes the date result handler update the end value.
            _isEndRangeEdit = true;
            ShowDatePicker(false);
        }

        private void ShowDatePicker(bool isBeginRange)
        {
            // The begin picker runs from _minDate and, in range mode, stops at the end value,
            // otherwise at _maxDate. The end picker runs from the begin value to _maxDate.
            DateTime minCalendarDate = isBeginRange ? _minDate : _beginRangeDays;
            DateTime maxCalendarDate = isBeginRange && DateRangeToggleButton.IsChecked != null && isBeginRange && DateRangeToggleButton.IsChecked.Value ? _endRangeDays : _maxDate;
            // The picker opens on the current moment only if that moment is not later than
            // midnight at the start of the upper bound's day; otherwise it opens on the begin
            // value.
            var initDate = DateTime.Now > maxCalendarDate.Date ? _beginRangeDays : DateTime.Now;

            DatePickerControl datePickerControl = DatePickerControl.InitDatePicker(initDate, minCalendarDate, maxCalendarDate, this);
            // The picker overlays the dialog until OnDialogResult or its own Cancel removes it.
            MainContainerGrid.Children.Add(datePickerControl);
        }

        private void ApplyLocalization()
        {
            DateRangeTitle.Content = CommonResources.common_date_range;
            StartDateTitle.Content = FromAndroidResources.date_range_text;
            FinishDateTitle.Content = FromAndroidResources.date_end_range_text;

            StartTimeTitle.Content = FromAndroidResources.time_begin_range_text;
            FinishTimeTitle.Content = FromAndroidResources.time_end_range_text;

            CancelButton.Content = CommonResources.common_cancel;
            ConfirmButton.Content = CommonResources.common_ok;
        }

        /// <summary>
        /// Replaces only the date of the edited value and keeps its time of day. For example, a
        /// begin of 14:20 on the 1st with the 5th picked becomes 14:20 on the 5th.
        /// </summary>
        public void OnDialogResult(DatePickerControl dialog, DateTime selectedDate)
        {
            if (_isEndRangeEdit)
            {
                var curTime = _endRangeDays.TimeOfDay;
                _endRangeDays = selectedDate.Date + curTime;
                FinishDate.Content = _endRangeDays.ToShortDateString();
            }
            else
            {
                var curTime = _beginRangeDays.TimeOfDay;
                _beginRangeDays = selectedDate.Date + curTime;
                StartDate.Content = _beginRangeDays.ToShortDateString();

                // In single-day mode the end follows the begin onto its new date, keeping the
                // end's hour, minute and second.
                if(DateRangeToggleButton.IsChecked == false)
                {
                    _endRangeDays = _beginRangeDays.Date + new TimeSpan(_endRangeDays.Hour, _endRangeDays.Minute, _endRangeDays.Second);
                    FinishDate.Content = _endRangeDays.ToShortDateString();
                }
            }

            // Closes the picker that reported, whichever value was edited.
            MainContainerGrid.Children.Remove(dialog);
        }

        private void CancelButtonClicked(object sender, RoutedEventArgs e)
        {
            // Only raises the event; nothing here closes or removes the dialog.
            RangeDatePickerCanceled?.Invoke();
        }

        private void StartTimeOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            _isEndTimeRangeEdit = false;
            var timePickerControl = new TimePickerControl(_beginRangeDays, this);
            MainContainerGrid.Children.Add(timePickerControl);
        }

        private void FinishTimeOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            _isEndTimeRangeEdit = true;
            var timePickerControl = new TimePickerControl(_endRangeDays, this);
            MainContainerGrid.Children.Add(timePickerControl);
        }

        /// <summary>
        /// Keeps the date of the edited value and sets hour and minute from the picker, with
        /// seconds zeroed. For example, an end of 18:45:30 with 09:15 picked becomes 09:15:00 on
        /// the same day.
        /// </summary>
        public void OnDialogResult(TimePickerControl dialog, DateTime selectedTime)
        {
            if (_isEndTimeRangeEdit)
            {
                _endRangeDays = new DateTime(_endRangeDays.Year, _endRangeDays.Month, _endRangeDays.Day, selectedTime.Hour, selectedTime.Minute, 0);
                FinishTime.Content = _endRangeDays.ToShortTimeString();
            }
            else
            {
                _beginRangeDays = new DateTime(_beginRangeDays.Year, _beginRangeDays.Month, _beginRangeDays.Day, selectedTime.Hour, selectedTime.Minute, 0);
                StartTime.Content = _beginRangeDays.ToShortTimeString();
            }

            MainContainerGrid.Children.Remove(dialog);
        }
    }
}
