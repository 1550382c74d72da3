using System;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Wpf.Features.Statistics
{
    /// <summary>
    /// Логика взаимодействия для TimePickerControl.xaml
    /// </summary>
    public partial class TimePickerControl
    {
        private readonly IOnTimePickerDialogResultListener _timePickerDialogListener;

        /// <summary>
        /// The listener is stored before InitializeComponent, so it is in place before any control
        /// event can fire.
        /// </summary>
        public TimePickerControl(DateTime selectedTime, IOnTimePickerDialogResultListener timePickerDialogListener) {
            _timePickerDialogListener = timePickerDialogListener;
            InitializeComponent();
            TimeClock.Time = selectedTime;
            CancelButton.Content = CommonResources.common_cancel;
            ConfirmButton.Content = CommonResources.common_ok;
        }

        /// <summary>
        /// Only OK reports a time. Cancel closes the host through CloseDialogCommand without
        /// calling the listener.
        /// </summary>
        private void ConfirmButtonClicked(object sender, RoutedEventArgs e) {
            _timePickerDialogListener.OnDialogResult(this, TimeClock.Time);
        }
        
        /// <summary>
        /// The listener hears only OK, so on Cancel the picker takes itself off the grid it was
        /// added to.
        /// </summary>
        private void CancelButtonClicked(object sender, RoutedEventArgs e) {
            (Parent as Panel)?.Children.Remove(this);
        }

        public interface IOnTimePickerDialogResultListener
        {
            void OnDialogResult(TimePickerControl dialog, DateTime selectedTime);
        }
    }
}
