/*
 * Shows a single refund-all button and forwards its click to the RefundAllItemElement set as
 * DataContext.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Properties;

namespace Cydevel.Wpf.Features.Refund
{
    public partial class RefundAllListControl : System.ComponentModel.INotifyPropertyChanged
    {
        public RefundAllListControl()
        {
            InitializeComponent();
            // The caption is the resource text upper-cased with the current culture.
            RefundAllButton.Content = CommonResources.refund_all_title.ToUpper();
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// DataContext must already be a RefundAllItemElement, or the cast throws.
        /// </summary>
        private void RefundAllButtonOnClicked(object sender, RoutedEventArgs e)
        {
            ((Core.Item.ViewModels.Sale.Features.RefundAllItemElement) DataContext).RefundAllClickedCommand();
        }
    }
}
