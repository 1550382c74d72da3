/*
 * Shows a plain message box on the UI thread: directly when already there, otherwise queued
 * without waiting for the user.
 */
using Cydevel.Wpf.Features.Helpers;

namespace Cydevel.Wpf.Features.Infrastructure
{
    using System.Windows;
    using Core.Features.Infrastructure;

    internal sealed class WpfGlobalAlertDialogService : IGlobalAlertDialogService
    {
        public void ShowDialog(string message)
        {
            Application.Current.Dispatcher.RunOnUiThread(() =>
            {
                MessageBox.Show(message);
            });
        }
    }
}
