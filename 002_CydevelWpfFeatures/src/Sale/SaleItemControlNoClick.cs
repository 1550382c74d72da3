/*
 * Once the inherited layout is loaded, sets the RefundedImage picture for the current culture, a
 * white item grid background and an arrow cursor over the main grid.
 */
using System.Globalization;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Cydevel.Wpf.Features.Sale
{
    public class SaleItemControlNoClick : SaleItemUserControl
    {
        public SaleItemControlNoClick()
        {
            InitializeComponent();
        
            var imageSource = new BitmapImage();
            // UriSource is set between BeginInit and EndInit, so the image is built once from the
            // chosen path.
            imageSource.BeginInit();
            imageSource.UriSource =
                new System.Uri(CultureInfo.CurrentCulture.ToString() == "ru-RU"
                    ? "pack://application:,,,/Resources/Images/return_image_ru.png"
                    : "pack://application:,,,/Resources/Images/return_image.png");
            imageSource.EndInit();
            
            RefundedImage.Source = imageSource;
            SaleItemGrid.Background = Brushes.White;
            MainGrid.Cursor = Cursors.Arrow;
        }
    }
}
