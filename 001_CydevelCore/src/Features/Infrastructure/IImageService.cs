/*
 * Loads images by URL into a view passed as object, and sets an authorization header from a
 * session id.
 */
namespace Cydevel.Core.Features.Infrastructure
{
    public interface IImageService
    {
        void LoadImage(string url, object imageView);

        void LoadAvatarImage(string url, object imageView);

        void SetAuthorizationHeader(string sessionId);
    }
}
