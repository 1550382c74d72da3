/*
 * Passes both Resolve calls straight to the container and gives property injection to the injector
 * passed in.
 */
using System;
using Cydevel.Core.Helpers.DependencyInjection.PropertyInjection;
using SimpleInjector;

namespace Cydevel.Core.Helpers.DependencyInjection
{
    /// <summary>
    /// The IResolver of one SimpleInjector container.
    /// </summary>
    public sealed class SimpleInjectorResolver : IResolver
    {
        private readonly Container _container;
        private readonly IPropertyInjector _propertyInjector;

        public SimpleInjectorResolver(Container container, IPropertyInjector propertyInjector)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _propertyInjector = propertyInjector ?? throw new ArgumentNullException(nameof(propertyInjector));
        }

        public T Resolve<T>() where T : class => _container.GetInstance<T>();

        public object Resolve(Type type) => _container.GetInstance(type);

        /// <summary>
        /// Fills the properties of an object that already exists. Neither Resolve method calls
        /// this.
        /// </summary>
        public void InjectProperties(object @object) => _propertyInjector.InjectProperties(@object);
    }
}
