/*
 * An observable that holds a current value. Subscribers normally receive that value at once and
 * then every value passed to OnNext. One lock guards both the value and the observer list, and
 * notifications run on a snapshot outside the lock. Unlike Event, a value sent while there are no
 * observers is still stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cydevel.Core.Helpers.Mvvm
{
    public class ReactiveProperty<T> : IObservable<T>
    {
        private sealed class Subscribtion : IDisposable
        {
            private readonly ReactiveProperty<T> _outer;
            private readonly IObserver<T> _observer;

            public Subscribtion(ReactiveProperty<T> outer, IObserver<T> observer)
            {
                _outer = outer;
                _observer = observer;
            }

            public void Dispose()
            {
                lock (_outer._locker)
                {
                    _outer._observers.Remove(_observer);
                }
            }
        }

        private readonly object _locker = new object();
        private readonly List<IObserver<T>> _observers = new List<IObserver<T>>();

        public T Value
        {
            get
            {
                lock (_locker)
                {
                    return _value;
                }
            }
        }

        private T _value;

        public ReactiveProperty(T initialValue)
        {
            _value = initialValue;
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            return Subscribe(false, observer);
        }

        public IDisposable Subscribe(bool doNotCallOnNext, IObserver<T> observer)
        {
            T value;

            lock (_locker)
            {
                // Value takes the same lock again, which a Monitor allows on the thread that
                // already holds it.
                value = Value;
                _observers.Add(observer);
            }

            if (!doNotCallOnNext)
            {
                observer.OnNext(value);
            }

            return new Subscribtion(outer: this, observer: observer);
        }

        public void OnNext(T value)
        {
            List<IObserver<T>> observers;

            lock (_locker)
            {
                // The value is stored before the observer check, so a later subscriber still
                // receives it; there is no equality test, so sending the same value again notifies
                // again.
                _value = value;

                if (_observers.Count == 0)
                {
                    return;
                }

                observers = _observers.ToList();
            }

            foreach (IObserver<T> observer in observers)
            {
                observer.OnNext(value);
            }
        }
    }
}
