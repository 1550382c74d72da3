/*
 * A request channel from view-model to view. Values go to current observers as in Event, but a
 * value sent while nobody is subscribed is kept and handed to the next subscriber instead of being
 * lost. The non-generic ViewRequest allows OnNext to be called with no argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cydevel.Core.Helpers.Mvvm
{
    public class ViewRequest : ViewRequest<object>
    {
        public void OnNext(object value = null)
        {
            base.OnNext(value);
        }
    }

    public class ViewRequest<T> : IObservable<T>
    {
        private sealed class Subscribtion : IDisposable
        {
            private readonly ViewRequest<T> _outer;
            private readonly IObserver<T> _observer;

            public Subscribtion(ViewRequest<T> outer, IObserver<T> observer)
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
        /// <summary>
        /// Only the latest unhandled value is buffered: two sends with no observer keep just the
        /// second one.
        /// </summary>
        private bool _hasLastUnhandled;
        private T _lastUnhandled;

        public IDisposable Subscribe(IObserver<T> observer)
        {
            bool hasLastUnhandled;
            T lastUnhandled;

            lock (_locker)
            {
                hasLastUnhandled = _hasLastUnhandled;
                lastUnhandled = _lastUnhandled;

                // The buffer is cleared while the first new observer subscribes, so only that
                // subscriber receives the held value and later ones get nothing.
                if (_hasLastUnhandled)
                {
                    _hasLastUnhandled = false;
                    _lastUnhandled = default(T);
                }

                _observers.Add(observer);
            }

            // Delivered outside the lock, after the observer has been registered.
            if (hasLastUnhandled)
            {
                observer.OnNext(lastUnhandled);
            }

            return new Subscribtion(outer: this, observer: observer);
        }

        public void OnNext(T value)
        {
            List<IObserver<T>> observers;

            lock (_locker)
            {
                if (_observers.Count == 0)
                {
                    _hasLastUnhandled = true;
                    _lastUnhandled = value;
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
