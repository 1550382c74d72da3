using System;
using System.Threading;

namespace Cydevel.Core.Helpers
{
    /// <summary>
    /// A lazily computed value kept inside the owner's field, without a separate Lazy object. The
    /// factory runs on the first read of Value; two threads reading at once may both run it, and
    /// either result is kept.
    /// </summary>
    public struct ValueLazy<T>
    {
        private readonly Func<T> _factory;
        private T _value;
        private bool _isValueCreated;

        public ValueLazy(Func<T> factory)
        {
            _factory = factory ?? throw new ArgumentNullException(nameof(factory));
            _value = default(T);
            _isValueCreated = false;
        }

        public T Value
        {
            get
            {
                if (Volatile.Read(ref _isValueCreated))
                    return _value;

                _value = _factory();
                Volatile.Write(ref _isValueCreated, true);
                return _value;
            }
        }
    }
}
