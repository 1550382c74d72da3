/*
 * Both public load methods go through Load, which requires a WPF Image, clears it for an empty or
 * non-absolute URL, and otherwise either hands the URL to a CachedImage.Image while no session is
 * set or downloads it here. Download fetches the bytes with a shared HttpClient, adds a bearer
 * header from the session captured at call time, decodes them into a frozen BitmapImage and sets
 * Source through the control's Dispatcher; any failure clears the image. SetAuthorizationHeader
 * only stores the session for later loads.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows;
using System.Windows.Media.Imaging;
using Cydevel.Core.Features.Infrastructure;

namespace Cydevel.Wpf.Features.Infrastructure
{
    /// <summary>
    /// Loads pictures into WPF image controls. A CachedImage control takes the URL itself and keeps
    /// the picture in the download cache; once a session is set, pictures are downloaded here with
    /// the session as a bearer token. A URL that is empty or fails to load leaves the control
    /// empty.
    /// </summary>
    internal sealed class WpfImageService : IImageService
    {
        /// <summary>
        /// One client for all instances; headers go on each request, not on the client.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        private string _sessionId;

        public void LoadImage(string url, object imageView) => Load(url, imageView);

        public void LoadAvatarImage(string url, object imageView) => Load(url, imageView);

        public void SetAuthorizationHeader(string sessionId)
        {
            _sessionId = sessionId;
        }

        private void Load(string url, object imageView)
        {
            if (!(imageView is System.Windows.Controls.Image image))
            {
                // Anything else throws, naming its type, e.g. "null is not an image control."
                throw new ArgumentException($"{imageView?.GetType().Name ?? "null"} is not an image control.", nameof(imageView));
            }

            // A relative URL such as "images/a.png" fails TryCreate and clears the image.
            if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                image.Source = null;
                return;
            }

            if (string.IsNullOrEmpty(_sessionId) && image is CachedImage.Image cachedImage)
            {
                cachedImage.ImageUrl = url;
                return;
            }

            // The session is passed by value, so a later SetAuthorizationHeader does not change a
            // download already running.
            Download(uri, image, _sessionId);
        }

        private static async void Download(Uri uri, System.Windows.Controls.Image image, string sessionId)
        {
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, uri))
                {
                    if (!string.IsNullOrEmpty(sessionId))
                    {
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", sessionId);
                    }

                    // ConfigureAwait(false) may resume off the UI thread, which is why the Source
                    // is set through Dispatcher.Invoke.
                    using (var response = await _httpClient.SendAsync(request).ConfigureAwait(false))
                    {
                        // A non-success status throws and reaches the catch, which clears the
                        // image.
                        response.EnsureSuccessStatusCode();
                        var bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        image.Dispatcher.Invoke(() => image.Source = CreateBitmap(bytes));
                    }
                }
            }
            catch (Exception)
            {
                image.Dispatcher.Invoke(() => image.Source = null);
            }
        }

        private static BitmapImage CreateBitmap(byte[] bytes)
        {
            var bitmap = new BitmapImage();
            using (var stream = new MemoryStream(bytes))
            {
                bitmap.BeginInit();
                // OnLoad reads the whole stream during EndInit, so disposing the MemoryStream
                // right after is allowed.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
            }

            // Freezing makes the bitmap read-only and usable from any thread.
            bitmap.Freeze();
            return bitmap;
        }
    }
}
