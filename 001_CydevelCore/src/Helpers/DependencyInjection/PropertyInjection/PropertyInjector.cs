/*
 * Takes the properties the source gives for the object's runtime type. It sets each one to the
 * container's instance of that property's type.
 */
using System;
using SimpleInjector;

namespace Cydevel.Core.Helpers.DependencyInjection.PropertyInjection
{
    /// <summary>
    /// Fills the properties that the properties source names with instances from the container.
    /// </summary>
    public sealed class PropertyInjector : IPropertyInjector
    {
        private readonly Container _container;
        private readonly IInjectPropertiesSource _injectPropertiesSource;

        public PropertyInjector(Container container, IInjectPropertiesSource injectPropertiesSource)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _injectPropertiesSource = injectPropertiesSource ?? throw new ArgumentNullException(nameof(injectPropertiesSource));
        }

        public void InjectProperties(object @object)
        {
            if (@object == null) throw new ArgumentNullException(nameof(@object));

            foreach (var property in _injectPropertiesSource.GetInjectProperties(@object.GetType()))
            {
                // If GetInstance throws, the properties set before this one keep their new values.
                property.SetValue(@object, _container.GetInstance(property.PropertyType));
            }
        }
    }
}
