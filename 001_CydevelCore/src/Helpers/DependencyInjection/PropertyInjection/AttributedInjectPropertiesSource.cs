using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Cydevel.Core.Helpers.DependencyInjection.PropertyInjection
{
    /// <summary>
    /// Gives the writable instance properties marked with TAttribute, public or not, declared on
    /// the type or its base types. The answer for each type is worked out once and kept.
    /// </summary>
    public sealed class AttributedInjectPropertiesSource<TAttribute> : IInjectPropertiesSource
        where TAttribute : Attribute
    {
        private readonly ConcurrentDictionary<Type, IReadOnlyCollection<FastProperyInfo>> _cache =
            new ConcurrentDictionary<Type, IReadOnlyCollection<FastProperyInfo>>();

        public IReadOnlyCollection<FastProperyInfo> GetInjectProperties(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));

            return _cache.GetOrAdd(type, FindProperties);
        }

        private static IReadOnlyCollection<FastProperyInfo> FindProperties(Type type)
        {
            var properties = new List<FastProperyInfo>();
            for (var current = type; current != null && current != typeof(object); current = current.BaseType)
            {
                properties.AddRange(current
                    .GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(p => p.CanWrite && p.GetIndexParameters().Length == 0 && p.IsDefined(typeof(TAttribute), true))
                    .Select(p => new FastProperyInfo(p)));
            }

            return properties;
        }
    }
}
