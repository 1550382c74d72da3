/*
 * Shows one product line in sale statistics with a refund overlay image picked by culture, and
 * passes button clicks to its StatisticSaleItemElement data context. It also exposes an
 * AccountContext dependency property whose change callback writes the new value back to the same
 * property.
 */
#region

using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Item.ViewModels.Sale.Features;
using Cydevel.Wpf.Properties;

#endregion

namespace Cydevel.Wpf.Features.Sale
{
    /// <summary>
    ///     Логика взаимодействия для StatisticProductUserControl.xaml
    /// </summary>
    public partial class StatisticProductUserControl : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty AccountContextProperty = DependencyProperty.Register(
            "AccountContext", typeof(AccountContext), typeof(StatisticProductUserControl),
            new PropertyMetadata(default, AccountContextPropertyChangedCallback));

        public StatisticProductUserControl()
        {
            InitializeComponent();

            // UriSource must be set between BeginInit and EndInit; the image is created with that
            // source at EndInit.
            var b = new BitmapImage();
            b.BeginInit();
            // Only the exact culture name ru-RU gets the Russian image; every other culture,
            // including other Russian locales, uses the default image.
            b.UriSource = new Uri(CultureInfo.CurrentCulture.ToString() == "ru-RU"
                ? "pack://application:,,,/Resources/Images/return_image_ru.png"
                : "pack://application:,,,/Resources/Images/return_image.png");
            b.EndInit();
            RefundedImage.Source = b;
        }

        public AccountContext AccountContext
        {
            get => (AccountContext)GetValue(AccountContextProperty);
            set => SetValue(AccountContextProperty, value);
        }

        /// <summary>
        /// Setting NewValue back gives the property the value it already has, so the property
        /// system raises no further change and the callback does not loop.
        /// </summary>
        private static void AccountContextPropertyChangedCallback(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ((StatisticProductUserControl)dependencyObject).AccountContext =
                (AccountContext)dependencyPropertyChangedEventArgs.NewValue;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The direct cast means a null data context throws NullReferenceException and any other
        /// type throws InvalidCastException.
        /// </summary>
        private void ButtonContainer_OnClick(object sender, RoutedEventArgs e)
        {
            ((StatisticSaleItemElement)DataContext).ClickedCommand();
        }
    }
}
