/*
 * Shows a sale item without a picture. A click on the button container calls ClickedCommand on the
 * SaleItemElement set as DataContext. An AccountContext dependency property lets markup pass the
 * account in, and the class implements INotifyPropertyChanged through an OnPropertyChanged helper.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Item.ViewModels.Sale.Features;
using Cydevel.Wpf.Properties;

namespace Cydevel.Wpf.Features.Sale
{
    public partial class SaleItemWithoutImageUserControl : INotifyPropertyChanged
    {
        public static readonly DependencyProperty AccountContextProperty = DependencyProperty.Register(
            nameof(AccountContext),
            typeof(AccountContext),
            typeof(SaleItemWithoutImageUserControl),
            new PropertyMetadata(null, AccountContextPropertyChangedCallback)
        );

        public SaleItemWithoutImageUserControl()
        {
            InitializeComponent();
        }

        public AccountContext AccountContext
        {
            get { return (AccountContext) GetValue(AccountContextProperty); }
            set { SetValue(AccountContextProperty, value); }
        }

        private static void AccountContextPropertyChangedCallback(
            DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs
        )
        {
            // Writes NewValue back through the CLR wrapper onto the same property.
            var control = (SaleItemWithoutImageUserControl) dependencyObject;
            control.AccountContext = (AccountContext) dependencyPropertyChangedEventArgs.NewValue;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void ButtonContainer_OnClick(object sender, RoutedEventArgs e)
        {
            // If DataContext is null or not a SaleItemElement, or if ClickedCommand throws, the
            // empty catch absorbs it and the click has no effect.
            try
            {
                ((SaleItemElement) DataContext).ClickedCommand();
            }
            catch
            {
            }
        }
    }
}
