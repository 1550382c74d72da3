/*
 * Builds the application-wide dependency resolver with no input.
 */
using Cydevel.Core.Helpers.DependencyInjection;

namespace Cydevel.Core.Features.Ioc
{
    public interface IApplicationCompositionRootService
    {
        IResolver CreateAndConfigureResolver();
    }
}
