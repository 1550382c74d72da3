/*
 * A two-button control that sets its button captions from localized resources and turns each
 * button's click into its own public event, so the host decides how to respond.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Wpf.Features.StoreDocuments
{
    public partial class DocumentClosingTypeDialog : UserControl
    {
        public event EventHandler OnHideClicked;
        public event EventHandler OnDeleteClicked;

        public DocumentClosingTypeDialog()
        {
            InitializeComponent();

            HideButton.Content = CommonResources.dialog_hide;
            DeleteButton.Content = CommonResources.common_delete;
        }

        private void HideClicked(object sender, RoutedEventArgs e)
        {
            // The null-conditional invoke means a click with no subscriber is ignored, and the
            // sender is this control rather than the button.
            OnHideClicked?.Invoke(this, EventArgs.Empty);
        }

        private void DeleteClicked(object sender, RoutedEventArgs e)
        {
            OnDeleteClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
