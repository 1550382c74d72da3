using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Cydevel.Core.Helpers.DataList
{
    /// <summary>
    /// Stable list for a view to bind to while the list behind it is swapped. Without a wrapped
    /// list it is empty; every swap is announced as a Reset.
    /// </summary>
    public sealed class ListDataWrapper<T> : IListData<T>
    {
        private static readonly IReadOnlyList<T> _empty = new T[0];
        private readonly object _locker = new object();
        private IListData<T> _wrappedList;
        private int _suspendCount;
        private bool _changedWhileSuspended;

        public ListDataWrapper(IListData<T> wrappedList = null)
        {
            _wrappedList = wrappedList;
            if (_wrappedList != null)
                _wrappedList.CollectionChanged += WrappedListOnCollectionChanged;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public void SetWrappedList(IListData<T> wrappedList)
        {
            lock (_locker)
            {
                if (_wrappedList != null)
                    _wrappedList.CollectionChanged -= WrappedListOnCollectionChanged;
                _wrappedList = wrappedList;
                if (_wrappedList != null)
                    _wrappedList.CollectionChanged += WrappedListOnCollectionChanged;
            }

            OnListChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Empties the wrapper until another list is set.
        /// </summary>
        public void ResetWrappedList() => SetWrappedList(null);

        /// <summary>
        /// Holds change notifications until the returned object is disposed; then one Reset is
        /// raised if anything changed meanwhile. Suspensions may nest.
        /// </summary>
        public IDisposable SuspendListChanged()
        {
            lock (_locker)
                _suspendCount++;

            return new Suspension(this);
        }

        /// <summary>
        /// Raises CollectionChanged with the given arguments, so a view can redraw some rows.
        /// While suspended, the change is only noted.
        /// </summary>
        public void OnListChanged(NotifyCollectionChangedEventArgs args)
        {
            lock (_locker)
            {
                if (_suspendCount > 0)
                {
                    _changedWhileSuspended = true;
                    return;
                }
            }

            CollectionChanged?.Invoke(this, args);
        }

        private void ResumeListChanged()
        {
            bool raise;
            lock (_locker)
            {
                _suspendCount--;
                raise = _suspendCount == 0 && _changedWhileSuspended;
                if (raise) _changedWhileSuspended = false;
            }

            if (raise)
                OnListChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private sealed class Suspension : IDisposable
        {
            private ListDataWrapper<T> _owner;

            public Suspension(ListDataWrapper<T> owner)
            {
                _owner = owner;
            }

            public void Dispose()
            {
                // A second Dispose does nothing.
                System.Threading.Interlocked.Exchange(ref _owner, null)?.ResumeListChanged();
            }
        }

        private void WrappedListOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnListChanged(e ?? new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public IReadOnlyList<T> GetList() => _wrappedList?.GetList() ?? _empty;

        public int Count => GetList().Count;

        public IEnumerator<T> GetEnumerator() => GetList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
