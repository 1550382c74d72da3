/*
 * Sale item statistic control variant that chooses a culture-specific refund image and shows the
 * item grid white with an arrow cursor.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Cydevel.Wpf.Features.Sale
{
    public class StatisticSaleItemControlNoClick : StatisticSaleItemUserControl
    {
        public StatisticSaleItemControlNoClick()
        {
            InitializeComponent();

            var bmp = new BitmapImage();
            bmp.BeginInit();
            // The culture name must match exactly, so "ru-RU" loads the Russian image and any
            // other culture, such as "en-GB", loads the default image.
            bmp.UriSource =
                new Uri(CultureInfo.CurrentCulture.ToString() == "ru-RU"
                    ? "pack://application:,,,/Resources/Images/return_image_ru.png"
                    : "pack://application:,,,/Resources/Images/return_image.png");
            bmp.EndInit();
            RefundedImage.Source = bmp;

            SaleItemGrid.Background = Brushes.White;
            ButtonContainer.Cursor = Cursors.Arrow;
        }
    }
}
