/*
 * Adapts a pair of delegates to IEqualityComparer<T> for dictionaries, sets and LINQ operators
 * that take a comparer. Both delegates are required and must agree: values that _equals calls
 * equal need the same hash from _getHashCode, or hash-based lookups will miss them.
 */
using System;
using System.Collections.Generic;

namespace Cydevel.Core.Helpers
{
    public sealed class FuncEqualityComparer<T> : IEqualityComparer<T>
    {
        public delegate bool EqualsDelegate(T x, T y);

        public delegate int GetHashCodeDelegate(T obj);

        private readonly EqualsDelegate _equals;
        private readonly GetHashCodeDelegate _getHashCode;

        public FuncEqualityComparer(EqualsDelegate equals, GetHashCodeDelegate getHashCode)
        {
            _equals = equals ?? throw new ArgumentNullException(nameof(equals));
            _getHashCode = getHashCode ?? throw new ArgumentNullException(nameof(getHashCode));
        }

        /// <summary>
        /// Null arguments are passed straight to the delegate, which must handle them.
        /// </summary>
        public bool Equals(T x, T y)
        {
            return _equals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return _getHashCode(obj);
        }
    }
}
