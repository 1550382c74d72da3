/*
 * Shows one composite sale item. The constructor loads the refunded and archive overlay images,
 * using a Russian variant when the current culture is ru-RU and the default variant otherwise. A
 * click on the button container calls ClickedCommand on the SaleItemElement set as DataContext. An
 * AccountContext dependency property lets markup pass the account in, and a PropertyChanged event
 * is declared with its raise helper.
 */
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Item.ViewModels.Sale.Features;
using Cydevel.Wpf.Properties;

namespace Cydevel.Wpf.Features.Sale
{
    public partial class SaleCompositeItemUserControl
    {
        public static readonly DependencyProperty AccountContextProperty = DependencyProperty.Register(
            nameof(AccountContext),
            typeof(AccountContext),
            typeof(SaleCompositeItemUserControl),
            new PropertyMetadata(null, AccountContextPropertyChangedCallback)
        );

        public SaleCompositeItemUserControl()
        {
            InitializeComponent();

            var refundedImage = new BitmapImage();
            var archiveImage = new BitmapImage();
            // BitmapImage needs UriSource set between BeginInit and EndInit; the pack URIs point
            // at images built into the application.
            refundedImage.BeginInit();
            // The culture name must match exactly, so a culture such as ru-UA or the neutral ru
            // gets the default image.
            refundedImage.UriSource = new System.Uri(CultureInfo.CurrentCulture.ToString() == "ru-RU" ? "pack://application:,,,/Resources/Images/return_image_ru.png" : "pack://application:,,,/Resources/Images/return_image.png");
            refundedImage.EndInit();
            RefundedImage.Source = refundedImage;
            archiveImage.BeginInit();
            archiveImage.UriSource = new System.Uri(CultureInfo.CurrentCulture.ToString() == "ru-RU" ? "pack://application:,,,/Resources/Images/archive_image_ru.png" : "pack://application:,,,/Resources/Images/archive_image.png");
            archiveImage.EndInit();
            ArchiveOverlay.Source = archiveImage;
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
            var control = (SaleCompositeItemUserControl) dependencyObject;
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
            // empty catch absorbs the exception and the click does nothing.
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
