/*
 * After the inherited layout loads, picks the RefundedImage picture by current culture, paints the
 * item grid white and puts an arrow cursor over the button area.
 */
using System.Globalization;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Cydevel.Wpf.Features.Sale
{
    public class SaleCompositeItemControlNoClick : SaleCompositeItemUserControl
    {
        public SaleCompositeItemControlNoClick()
        {
            InitializeComponent();

            var imageSource = new BitmapImage();
            imageSource.BeginInit();
            // Only an exact "ru-RU" culture name selects the Russian image; "ru" or "ru-BY" get
            // the default one.
            imageSource.UriSource =
                new System.Uri(CultureInfo.CurrentCulture.ToString() == "ru-RU"
                    ? "pack://application:,,,/Resources/Images/return_image_ru.png"
                    : "pack://application:,,,/Resources/Images/return_image.png");
            imageSource.EndInit();

            RefundedImage.Source = imageSource;
            SaleItemGrid.Background = Brushes.White;
            ButtonContainer.Cursor = Cursors.Arrow;
        }
    }
}
