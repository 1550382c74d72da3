using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Cydevel.Core.Helpers.DataList
{
    /// <summary>
    /// Reads its items through a function on every access, so it always shows the source as it is
    /// now. It tells listeners of a change when SourceChanged is called, or when the source event
    /// given by subscribe fires; that event is only listened to while this list has listeners, so
    /// an unwatched proxy is not kept alive by its source.
    /// </summary>
    public class ListDataProxy<T> : IListData<T>
    {
        private readonly Func<IReadOnlyList<T>> _getList;
        private readonly Action<NotifyCollectionChangedEventHandler> _subscribe;
        private readonly Action<NotifyCollectionChangedEventHandler> _unsubscribe;
        private readonly NotifyCollectionChangedEventHandler _sourceHandler;
        private readonly IObservable<object> _sourceChanges;
        private readonly object _locker = new object();
        private NotifyCollectionChangedEventHandler _collectionChanged;
        private IDisposable _sourceChangesSubscription;

        public ListDataProxy(Func<IReadOnlyList<T>> getList,
                             Action<NotifyCollectionChangedEventHandler> subscribe = null,
                             Action<NotifyCollectionChangedEventHandler> unsubscribe = null)
        {
            _getList = getList ?? throw new ArgumentNullException(nameof(getList));
            _subscribe = subscribe;
            _unsubscribe = unsubscribe;
            _sourceHandler = (sender, args) => OnSourceEvent();
        }

        /// <summary>
        /// Every value of sourceChanges tells that the source has changed.
        /// </summary>
        public ListDataProxy(Func<IReadOnlyList<T>> getList, IObservable<object> sourceChanges)
            : this(getList)
        {
            _sourceChanges = sourceChanges ?? throw new ArgumentNullException(nameof(sourceChanges));
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                lock (_locker)
                {
                    var hadListeners = _collectionChanged != null;
                    _collectionChanged += value;
                    if (!hadListeners && _collectionChanged != null)
                        SubscribeSource();
                }
            }
            remove
            {
                lock (_locker)
                {
                    if (_collectionChanged == null)
                        return;
                    _collectionChanged -= value;
                    if (_collectionChanged == null)
                        UnsubscribeSource();
                }
            }
        }

        protected virtual void SubscribeSource()
        {
            _subscribe?.Invoke(_sourceHandler);
            if (_sourceChanges != null)
                _sourceChangesSubscription = _sourceChanges.Subscribe(_ => OnSourceEvent());
        }

        protected virtual void UnsubscribeSource()
        {
            _unsubscribe?.Invoke(_sourceHandler);
            _sourceChangesSubscription?.Dispose();
            _sourceChangesSubscription = null;
        }

        /// <summary>
        /// The source event's own arguments describe another list, so listeners get a Reset.
        /// </summary>
        protected void OnSourceEvent()
        {
            SourceChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void SourceChanged(NotifyCollectionChangedEventArgs args)
        {
            NotifyCollectionChangedEventHandler handler;
            lock (_locker)
                handler = _collectionChanged;
            handler?.Invoke(this, args ?? new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public IReadOnlyList<T> GetList() => _getList() ?? new T[0];

        public int Count => GetList().Count;

        public IEnumerator<T> GetEnumerator() => GetList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
