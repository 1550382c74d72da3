// Stand-in for the Tools library's LetFunc: calling a function on a value as a plain static call.
using System;

namespace Tools
{
    public static class LetFunc
    {
        /// <summary>
        /// Returns func applied to value.
        /// </summary>
        public static TResult Let<T, TResult>(T value, Func<T, TResult> func)
        {
            if (func == null)
                throw new ArgumentNullException(nameof(func));
            return func(value);
        }
    }
}
