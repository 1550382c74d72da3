using System;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Helpers.ViewModel;

namespace Cydevel.Wpf.Features.Login
{
    public partial class EnterDemoModeControl : UserControl
    {
        public event Action<ConfirmDialogButton> ControlClosed;

        public EnterDemoModeControl()
        {
            InitializeComponent();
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
