/*
 * Code-behind for a sale item tile. It exposes an AccountContext dependency property for binding
 * and picks Russian or default return and archive overlay images from the current culture once, in
 * the constructor. Clicks on the button container and mouse-downs on the main grid both go to the
 * ClickedCommand of the DataContext. That DataContext is cast to SaleItemElement, and any
 * exception from the cast or the command is swallowed, so a wrong or missing DataContext makes a
 * click do nothing.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Sale.ViewModels.Item;
using Cydevel.Core.Item.ViewModels.Sale.Features;
using Cydevel.Wpf.Properties;

namespace Cydevel.Wpf.Features.Sale
{
    /// <summary>
    /// Interaction logic for SaleItemUserControl.xaml
    /// </summary>
    public partial class SaleItemUserControl
        : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Bound from XAML by the registered name "AccountContext", the same name as the field
        /// holding the registration, AccountContextProperty.
        /// </summary>
        public AccountContext AccountContext
        {
            get => (AccountContext)GetValue(AccountContextProperty);
            set => SetValue(AccountContextProperty, value);
        }

        /// <summary>
        /// The <see cref="DependencyProperty" />'s one.
        /// </summary>
        public static readonly DependencyProperty AccountContextProperty = DependencyProperty.Register(
            "AccountContext",
            typeof(AccountContext),
            typeof(SaleItemUserControl),
            new PropertyMetadata(null, AccountContextPropertyChangedCallback));

        /// <summary>
        /// WPF calls this after AccountContext has changed; it assigns NewValue back through the
        /// CLR setter, so the property keeps holding that same value.
        /// </summary>
        private static void AccountContextPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var instance = (SaleItemUserControl)dependencyObject;
            instance.AccountContext = (AccountContext)dependencyPropertyChangedEventArgs.NewValue;
        }

        public SaleItemUserControl()
        {
            InitializeComponent();
            // Each bitmap is configured between BeginInit and EndInit, so UriSource is set before
            // the image loads at EndInit.
            var imageReturned = new BitmapImage();
            var imageArchive = new BitmapImage();
            var culture = System.Globalization.CultureInfo.CurrentCulture;

            imageReturned.BeginInit();
            // Only the exact culture name ru-RU selects the Russian image; every other culture,
            // including other Russian ones such as ru-KZ, gets the default PNG from the
            // application's pack resources.
            imageReturned.UriSource =
                (culture.ToString() == "ru-RU") ?
                        (new Uri(@"pack://application:,,,/Resources/Images/return_image_ru.png", UriKind.RelativeOrAbsolute)) :
                        (new Uri(@"pack://application:,,,/Resources/Images/return_image.png", UriKind.RelativeOrAbsolute));
            imageReturned.EndInit();

            RefundedImage.Source = imageReturned;

            imageArchive.BeginInit();
            // Same culture rule as the return image, applied to the archive overlay.
            imageArchive.UriSource =
                (culture.ToString() == "ru-RU") ?
                        (new Uri(@"pack://application:,,,/Resources/Images/archive_image_ru.png", UriKind.RelativeOrAbsolute)) :
                        (new Uri(@"pack://application:,,,/Resources/Images/archive_image.png", UriKind.RelativeOrAbsolute));
            imageArchive.EndInit();

            ArchiveOverlay.Source = imageArchive;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call skips raising the event when nobody has subscribed;
            // propertyName defaults to the caller's member name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        private void ButtonContainer_OnClick(object sender, RoutedEventArgs e)
        {
            // A null DataContext causes a NullReferenceException and a non-SaleItemElement causes
            // an InvalidCastException; both are caught and ignored, as is any exception thrown by
            // ClickedCommand.
            try
            {
                ((SaleItemElement)DataContext).ClickedCommand();
            }
            catch
            { }
        }

        private void MainGrid_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same cast-and-call as ButtonContainer_OnClick, with every exception ignored in the
            // same way.
            try
            {
                ((SaleItemElement)DataContext).ClickedCommand();
            }
            catch
            { }
        }
    }
}
