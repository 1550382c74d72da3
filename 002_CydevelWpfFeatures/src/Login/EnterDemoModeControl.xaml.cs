/*
 * Shows a demo-mode welcome prompt with OK and Cancel buttons and reports which one was pressed
 * through ControlClosed; the host then decides what follows and removes the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Wpf.Features.Login
{
    public partial class EnterDemoModeControl : UserControl
    {
        /// <summary>
        /// Raised with Positive for OK and Negative for Cancel; with no subscriber a click does
        /// nothing.
        /// </summary>
        public event Action<ConfirmDialogButton> ControlClosed;

        public EnterDemoModeControl()
        {
            InitializeComponent();
            TitleText.Text = CommonResources.demo_mode_welcome_title;
            MessageText.Text = CommonResources.demo_mode_welcome_message;
            ConfirmButton.Content = CommonResources.common_ok;
            CancelButton.Content = CommonResources.common_cancel;
        }

        private void ConfirmButtonOnClick(object sender, RoutedEventArgs e)
        {
            ControlClosed?.Invoke(ConfirmDialogButton.Positive);
        }

        private void CancelButtonOnClick(object sender, RoutedEventArgs e)
        {
            ControlClosed?.Invoke(ConfirmDialogButton.Negative);
        }
    }
}
