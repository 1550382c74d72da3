/*
 * Fills injectable properties of an existing object, whatever its static type.
 */
namespace Cydevel.Core.Helpers.DependencyInjection.PropertyInjection
{
    public interface IPropertyInjector
    {
        void InjectProperties(object @object);
    }
}
