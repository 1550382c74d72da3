/*
 * Compiles, once in the constructor, an Action<object, object> that casts the target to the
 * declaring type, casts the value to the property type and assigns it. SetValue then only calls
 * that delegate.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Cydevel.Core.Helpers.DependencyInjection.PropertyInjection
{
    /// <summary>
    /// A property with a setter compiled once, so repeated injection avoids reflection calls.
    /// </summary>
    public sealed class FastProperyInfo
    {
        private readonly Action<object, object> _setter;

        public FastProperyInfo(PropertyInfo propertyInfo)
        {
            PropertyInfo = propertyInfo ?? throw new ArgumentNullException(nameof(propertyInfo));

            var target = Expression.Parameter(typeof(object), "target");
            var value = Expression.Parameter(typeof(object), "value");
            // Converting the value unboxes value types. A value of another type makes the setter
            // throw, and so does a null for a value type property.
            var assign = Expression.Assign(
                Expression.Property(Expression.Convert(target, propertyInfo.DeclaringType), propertyInfo),
                Expression.Convert(value, propertyInfo.PropertyType));
            _setter = Expression.Lambda<Action<object, object>>(assign, target, value).Compile();
        }

        public PropertyInfo PropertyInfo { get; }

        public Type PropertyType => PropertyInfo.PropertyType;

        public void SetValue(object target, object value) => _setter(target, value);
    }
}
