/*
 * ReloadDataAsync raises DataReloading, awaits GetData and, if the returned status is not an
 * error, swaps in the new list, clears the unloaded flag and raises a Reset. DataReloaded follows
 * either way, carrying the status. UnloadData drops the list at once and raises Reset, then
 * DataUnloaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace Cydevel.Core.Helpers.DataList
{
    /// <summary>
    /// List data loaded in one piece by GetData. A failed load keeps the previous list; only a
    /// successful one replaces it and marks the data as loaded.
    /// </summary>
    public abstract class ListDataLoader<T, TStatus> : IListDataLoader<T, TStatus>
    {
        /// <summary>
        /// One empty array per element type stands in for "no data", so GetList never returns null.
        /// </summary>
        private static readonly IReadOnlyList<T> _empty = new T[0];
        /// <summary>
        /// The list is replaced whole, never changed in place; volatile lets readers on other
        /// threads see the newest reference.
        /// </summary>
        private volatile IReadOnlyList<T> _list = _empty;
        /// <summary>
        /// True until the first successful load, and again after UnloadData.
        /// </summary>
        private volatile bool _isDataUnloaded = true;

        protected abstract Task<Tuple<IOperationStatus<TStatus>, IReadOnlyList<T>>> GetData();

        public bool IsDataUnloaded => _isDataUnloaded;

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event EventHandler DataReloading;
        public event EventHandler<OperationStatusArgs<TStatus>> DataReloaded;
        public event EventHandler DataUnloaded;

        public async Task<IOperationStatus<TStatus>> ReloadDataAsync()
        {
            DataReloading?.Invoke(this, EventArgs.Empty);

            // Because of ConfigureAwait(false), the events below may be raised off the calling
            // thread, so UI handlers must marshal.
            var data = await GetData().ConfigureAwait(false);
            var status = data.Item1;
            // Example: an error status leaves the list and flag unchanged and raises no
            // CollectionChanged, yet DataReloaded still reports it.
            if (!status.IsError)
            {
                // A successful load returning null becomes the empty list.
                _list = data.Item2 ?? _empty;
                _isDataUnloaded = false;
                OnCollectionChanged();
            }

            DataReloaded?.Invoke(this, new OperationStatusArgs<TStatus>(status));
            return status;
        }

        public void UnloadData()
        {
            _list = _empty;
            _isDataUnloaded = true;
            OnCollectionChanged();
            DataUnloaded?.Invoke(this, EventArgs.Empty);
        }

        private void OnCollectionChanged()
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public IReadOnlyList<T> GetList() => _list;

        public int Count => _list.Count;

        public IEnumerator<T> GetEnumerator() => _list.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
