/*
 * Shows one image from a URL in its own window and zooms it with the mouse wheel around the
 * pointer. The constructor puts a scale transform at index 0 of the image's transform group, and
 * the wheel handler casts that index back, so the order must stay.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Cydevel.Wpf.Features.Infrastructure
{
    /// <summary>
    /// Interaction logic for WpfItemFullsizeImageControl.xaml
    /// </summary>
    public partial class WpfItemFullsizeImageControl : Window
    {
        public WpfItemFullsizeImageControl(string url, string title)
        {
            InitializeComponent();
            TransformGroup transformGroup = new TransformGroup();
            ScaleTransform scaleTransform = new ScaleTransform();
            transformGroup.Children.Add(scaleTransform);
            TranslateTransform translateTransform = new TranslateTransform();
            transformGroup.Children.Add(translateTransform);
            FullsizeImage.RenderTransform = transformGroup;
            BitmapImage src = new BitmapImage();
            src.BeginInit();
            src.UriSource = new System.Uri(url);
            src.EndInit();
            FullsizeImage.Source = src;
            this.Title = title;
        }

        private void FullsizeImage_OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScaleTransform scaleTransform = (ScaleTransform)((TransformGroup)FullsizeImage.RenderTransform).Children[0];
            double zoom = e.Delta > 0 ? .1 : -.1;

            // Each notch changes both scales by 0.1, and a step that would leave the scale at 1 or
            // below is skipped, so the image never shrinks under its starting size.
            if (!(scaleTransform.ScaleX + zoom <= 1d && scaleTransform.ScaleY + zoom <= 1d))
            {
                scaleTransform.ScaleX += zoom;
                scaleTransform.ScaleY += zoom;

                // The origin is the pointer as a fraction of the image size: (150, 50) on a
                // 300×100 image gives (0.5, 0.5).
                FullsizeImage.RenderTransformOrigin = new Point(e.GetPosition(FullsizeImage).X / FullsizeImage.ActualWidth, e.GetPosition(FullsizeImage).Y / FullsizeImage.ActualHeight);
            };
        }
    }
}
