/*
 * Lets callers subscribe to any IObservable with lambdas instead of writing an IObserver
 * implementation. FuncObserver adapts up to three optional callbacks to the observer interface and
 * invokes each one only if it was set. The Subscribe extensions build a FuncObserver and hand it
 * to the source's own Subscribe, returning that call's disposable.
 */
using System;

namespace Cydevel.Core.Helpers.Mvvm
{
    public static class ObservableExtensions
    {
        private sealed class FuncObserver<T> : IObserver<T>
        {
            /// <summary>
            /// Set-only from outside: callers assign the callbacks through the public setters,
            /// while the interface methods read them through the private getters.
            /// </summary>
            public Action OnCompleted
            {
                private get;
                set;
            }

            public Action<Exception> OnError
            {
                private get;
                set;
            }

            public Action<T> OnNext
            {
                private get;
                set;
            }

            void IObserver<T>.OnCompleted()
            {
                OnCompleted?.Invoke();
            }

            void IObserver<T>.OnError(Exception error)
            {
                OnError?.Invoke(error);
            }

            void IObserver<T>.OnNext(T value)
            {
                OnNext?.Invoke(value);
            }
        }

        public static IDisposable Subscribe<T>(this IObservable<T> observable,
                                                Action<T> onNext,
                                                Action onCompleted = null,
                                                Action<Exception> onError = null)
        {
            // Callbacks that are not passed stay null, so, for example, a completion or error
            // signal without a handler is ignored.
            return observable.Subscribe(new FuncObserver<T>
            {
                OnNext = onNext,
                OnCompleted = onCompleted,
                OnError = onError
            });
        }

        /// <summary>
        /// Forwards doNotCallOnNext to ReactiveProperty.Subscribe, so passing true skips the
        /// immediate delivery of the current value at subscription time.
        /// </summary>
        public static IDisposable Subscribe<T>(this ReactiveProperty<T> observable,
                                                bool doNotCallOnNext,
                                                Action<T> onNext,
                                                Action onCompleted = null,
                                                Action<Exception> onError = null)
        {
            return observable.Subscribe(doNotCallOnNext, new FuncObserver<T>
            {
                OnNext = onNext,
                OnCompleted = onCompleted,
                OnError = onError
            });
        }
    }
}
