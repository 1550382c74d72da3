/*
 * Applies the app's culture, which covers language and formatting.
 */
namespace Cydevel.Core.Features.Infrastructure
{
    public interface IAppCultureService
    {
        void ApplyCulture();
    }
}
