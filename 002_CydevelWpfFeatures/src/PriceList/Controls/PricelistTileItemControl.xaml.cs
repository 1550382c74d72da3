/*
 * Switches a tile between its item image and a placeholder: the placeholder is collapsed when the
 * image element raises Loaded and shown again whenever ImageFailed fires.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cydevel.Wpf.Features.PriceList.Controls
{
    public partial class PriceListTileItemControl : UserControl
    {
        public PriceListTileItemControl()
        {
            InitializeComponent();
            ItemImage.Loaded += ImageLoaded;
            ItemImage.ImageFailed += ImageFailed;
        }

        private void ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            PlaceholderImage.Visibility = Visibility.Visible;
        }

        private void ImageLoaded(object sender, RoutedEventArgs e)
        {
            PlaceholderImage.Visibility = Visibility.Collapsed;
        }
    }
}
