// Stand-in for CachedImage.Image: an Image whose picture is loaded from ImageUrl and kept in the system's download cache.
using System;
using System.Net.Cache;
using System.Windows;
using System.Windows.Media.Imaging;

namespace CachedImage
{
    /// <summary>
    /// Shows the picture at <see cref="ImageUrl"/>. A picture already downloaded is taken from the
    /// cache; a failed download or decode raises <see cref="System.Windows.Controls.Image.ImageFailed"/>.
    /// An empty or malformed URL shows nothing.
    /// </summary>
    public class Image : System.Windows.Controls.Image
    {
        public static readonly DependencyProperty ImageUrlProperty = DependencyProperty.Register(
            nameof(ImageUrl), typeof(string), typeof(Image), new PropertyMetadata(null, OnImageUrlChanged));

        private static readonly RequestCachePolicy _cachePolicy = new RequestCachePolicy(RequestCacheLevel.CacheIfAvailable);

        public string ImageUrl
        {
            get => (string)GetValue(ImageUrlProperty);
            set => SetValue(ImageUrlProperty, value);
        }

        private static void OnImageUrlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var image = (Image)d;
            var url = (string)e.NewValue;

            if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out var uri))
            {
                image.Source = null;
                return;
            }

            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = uri;
            bitmap.UriCachePolicy = _cachePolicy;
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();
            image.Source = bitmap;
        }
    }
}
