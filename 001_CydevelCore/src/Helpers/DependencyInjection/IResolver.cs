/*
 * Resolves services by generic or runtime type and can also inject properties into existing
 * objects.
 */
using Cydevel.Core.Helpers.DependencyInjection.PropertyInjection;

namespace Cydevel.Core.Helpers.DependencyInjection
{
    public interface IResolver : IPropertyInjector
    {
        /// <summary>
        /// The class constraint limits generic resolution to reference types.
        /// </summary>
        T Resolve<T>() where T : class;
        object Resolve(System.Type type);
    }
}
