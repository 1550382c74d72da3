/*
 * Operating system the app runs on: Android or Windows.
 */
namespace Cydevel.Core.Features.Infrastructure
{
    public enum Platform
    {
        Android,
        Windows,
    }
}
