/*
 * Wraps a reference that may be null in a struct, so absence becomes a value rather than a null
 * reference. A null T and default(Maybe<T>) both mean no value; the implicit conversion from T is
 * the only way to build a filled one, and the static helpers rely on it. Equality compares the
 * wrapped references with the default comparer and also lets a Maybe be compared directly with a T
 * or with null.
 */
using System;
using System.Collections.Generic;

namespace Cydevel.Core.Helpers
{
    public static class Maybe
    {
        public static Maybe<T> Create<T>(T value) where T : class
        {
            // The implicit conversion wraps value; a null value gives an empty Maybe.
            return value;
        }

        public static Maybe<T> AsMaybe<T>(this T value) where T : class
        {
            return value;
        }

        public static Maybe<T> None<T>() where T : class
        {
            return default(Maybe<T>);
        }
    }

    public struct Maybe<T> : IEquatable<Maybe<T>>, IEquatable<T>
        where T : class

    {
        private readonly T _value;

        /// <summary>
        /// Throws InvalidOperationException when empty; check HasValue or use ValueOr first.
        /// </summary>
        public T Value
        {
            get
            {
                if (_value == null)
                {
                    throw new InvalidOperationException();
                }

                return _value;
            }
        }

        public T ValueOr(T or) => HasValue ? _value : or;

        /// <summary>
        /// lazyOr runs only when the Maybe is empty, so a costly fallback is built only when
        /// needed.
        /// </summary>
        public T LazyValueOr(Func<T> lazyOr) => HasValue ? _value : lazyOr();

        /// <summary>
        /// A Maybe with no value, the same as default(Maybe&lt;T&gt;).
        /// </summary>
        public static Maybe<T> Empty => default(Maybe<T>);

        public bool HasValue => _value != null;
        public bool HasNoValue => !HasValue;

        private Maybe(T value)
        {
            _value = value;
        }

        public override string ToString()
        {
            // An empty Maybe prints as "" rather than null.
            return HasValue ? _value.ToString() : "";
        }

        public static implicit operator Maybe<T>(T value)
        {
            return new Maybe<T>(value);
        }
        public override bool Equals(object other)
        {
            // An empty Maybe equals a null object.
            if (this.HasNoValue && other == null) return true;
            if (other is Maybe<T>)
            {
                var objMaybe = (Maybe<T>) other;
                // Two empty Maybes are equal, since the default comparer treats two nulls as
                // equal.
                return System.Collections.Generic.EqualityComparer<T>.Default.Equals(_value, objMaybe._value);
            }
            else
            {
                // An object of any other type gives false, as does a null compared with a filled
                // Maybe.
                T objT = other as T;
                return (object) objT != null && System.Collections.Generic.EqualityComparer<T>.Default.Equals(_value, objT);
            }
        }

        public bool Equals(T other)
        {
            return System.Collections.Generic.EqualityComparer<T>.Default.Equals(_value, other);
        }

        public bool Equals(Maybe<T> other)
        {
            return System.Collections.Generic.EqualityComparer<T>.Default.Equals(_value, other._value);
        }

        public static bool operator ==(Maybe<T> a, Maybe<T> b) => a.Equals(b);

        public static bool operator !=(Maybe<T> a, Maybe<T> b) => !(a == b);

        /// <summary>
        /// With b null this is true exactly when a is empty.
        /// </summary>
        public static bool operator ==(Maybe<T> a, T b) => a.Equals(b);

        public static bool operator !=(Maybe<T> a, T b) => !(a == b);

        public static bool operator ==(T a, Maybe<T> b) => b.Equals(a);

        public static bool operator !=(T a, Maybe<T> b) => !(a == b);

        public override int GetHashCode()
        {
            // Empty maps to 0, in step with every empty Maybe being equal to every other.
            return HasValue ? System.Collections.Generic.EqualityComparer<T>.Default.GetHashCode(_value) : 0;
        }
    }
}
