// Stand-in for the Tools library's scope extensions Let and Apply.
using System;

namespace Tools
{
    public static class ScopeExtensions
    {
        /// <summary>
        /// Returns func applied to the value, so an expression can go on with its result.
        /// </summary>
        public static TResult Let<T, TResult>(this T value, Func<T, TResult> func)
        {
            if (func == null)
                throw new ArgumentNullException(nameof(func));
            return func(value);
        }

        /// <summary>
        /// Runs action on the value and returns the value itself, so an object can be set up
        /// inside an expression.
        /// </summary>
        public static T Apply<T>(this T value, Action<T> action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            action(value);
            return value;
        }
    }
}
