/*
 * A lock-guarded push source: observers are kept in a list, and OnNext copies that list under the
 * lock and then notifies each observer outside it. A value raised while there are no observers is
 * simply dropped. The non-generic Event lets OnNext be called with no argument, in which case it
 * passes null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cydevel.Core.Helpers.Mvvm
{
    public class Event : Event<object>
    {
        public void OnNext(object value = null)
        {
            base.OnNext(value);
        }
    }

    public class Event<T> : IObservable<T>
    {
        private readonly object _locker = new object();
        private readonly List<IObserver<T>> _observers = new List<IObserver<T>>();

        private sealed class Subscribtion : IDisposable
        {
            private readonly Event<T> _outer;
            private readonly IObserver<T> _observer;

            public Subscribtion(Event<T> outer, IObserver<T> observer)
            {
                _outer = outer;
                _observer = observer;
            }

            public void Dispose()
            {
                lock (_outer._locker)
                {
                    // Remove takes only the first match, so an observer that was subscribed twice
                    // needs two disposals to stop receiving values.
                    _outer._observers.Remove(_observer);
                }
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            lock (_locker)
            {
                _observers.Add(observer);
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
                    return;
                }

                // Notifying a copy lets observers subscribe or dispose during the callback without
                // altering the list being iterated, and no lock is held while their code runs.
                observers = _observers.ToList();
            }

            foreach (IObserver<T> observer in observers)
            {
                observer.OnNext(value);
            }
        }
    }
}
