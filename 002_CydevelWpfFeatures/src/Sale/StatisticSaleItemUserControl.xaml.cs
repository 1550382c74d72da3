/*
 * Shows one sale item line in statistics with a refund image chosen by culture. The image is shown
 * or hidden through a binding to the data context's OverlayVisibility. Clicks go to ClickedCommand
 * on whichever of two element types is the data context. The AccountContext dependency property's
 * change callback writes the new value back to itself.
 */
#region

using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Item.ViewModels.Sale.Features;
using Cydevel.Wpf.Properties;

#endregion

namespace Cydevel.Wpf.Features.Sale
{
    /// <summary>
    ///     Логика взаимодействия для StatisticSaleItemUserControl.xaml
    /// </summary>
    public partial class StatisticSaleItemUserControl : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty AccountContextProperty = DependencyProperty.Register(
            "AccountContext", typeof(AccountContext), typeof(StatisticSaleItemUserControl),
            new PropertyMetadata(default, AccountContextPropertyChangedCallback));

        public StatisticSaleItemUserControl()
        {
            InitializeComponent();

            var b = new BitmapImage();
            b.BeginInit();
            // Culture name ru-RU exactly selects the Russian image; any other name falls back to
            // the default one.
            b.UriSource = new Uri(CultureInfo.CurrentCulture.ToString() == "ru-RU"
                ? "pack://application:,,,/Resources/Images/return_image_ru.png"
                : "pack://application:,,,/Resources/Images/return_image.png");
            b.EndInit();
            RefundedImage.Source = b;
            // The binding has no explicit source, so it reads OverlayVisibility from the inherited
            // DataContext: true shows the image and false collapses it.
            RefundedImage.SetBinding(VisibilityProperty, new Binding(nameof(StatisticSaleItemElement.OverlayVisibility)) { Converter = new BooleanToVisibilityConverter() });
        }

        public AccountContext AccountContext
        {
            get => (AccountContext)GetValue(AccountContextProperty);
            set => SetValue(AccountContextProperty, value);
        }

        /// <summary>
        /// Writing NewValue back sets an unchanged value, so no second change notification follows.
        /// </summary>
        private static void AccountContextPropertyChangedCallback(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ((StatisticSaleItemUserControl)dependencyObject).AccountContext =
                (AccountContext)dependencyPropertyChangedEventArgs.NewValue;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void ButtonContainer_OnClick(object sender, RoutedEventArgs e)
        {
            // A StatisticSaleItemElement runs its own ClickedCommand; anything else is cast to
            // SaleItemElement, so a null context throws NullReferenceException and an unrelated
            // type throws InvalidCastException.
            if(DataContext is StatisticSaleItemElement)
                ((StatisticSaleItemElement)DataContext).ClickedCommand();
            else
                ((SaleItemElement)DataContext).ClickedCommand();
        }
    }
}
