using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace Cydevel.Core.Helpers.DataList
{
    /// <summary>
    /// List data loaded in parts of partCount items, at most maxCount in all. Each loaded part is
    /// published at once, so listeners see the list grow while loading goes on. Loading stops at
    /// the first part that reports the end or comes back empty, at maxCount, or at an error; the
    /// parts published before an error stay.
    /// </summary>
    public abstract class ListDataLoaderPartial<T, TStatus> : IListDataLoader<T, TStatus>
    {
        private static readonly IReadOnlyList<T> _empty = new T[0];
        private readonly int _maxCount;
        private readonly int _partCount;
        private volatile IReadOnlyList<T> _list = _empty;
        private volatile bool _isDataUnloaded = true;

        protected ListDataLoaderPartial(int maxCount, int partCount)
        {
            if (maxCount < 0) throw new ArgumentOutOfRangeException(nameof(maxCount));
            if (partCount <= 0) throw new ArgumentOutOfRangeException(nameof(partCount));

            _maxCount = maxCount;
            _partCount = partCount;
        }

        protected abstract IOperationStatus<TStatus> GetDataPart(int offset, int count, out bool isEnd, out IReadOnlyList<T> loadedDataPart);

        public bool IsDataUnloaded => _isDataUnloaded;

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event EventHandler DataReloading;
        public event EventHandler<OperationStatusArgs<TStatus>> DataReloaded;
        public event EventHandler DataUnloaded;

        public async Task<IOperationStatus<TStatus>> ReloadDataAsync()
        {
            DataReloading?.Invoke(this, EventArgs.Empty);

            var status = await Task.Run(() => LoadParts()).ConfigureAwait(false);

            DataReloaded?.Invoke(this, new OperationStatusArgs<TStatus>(status));
            return status;
        }

        private IOperationStatus<TStatus> LoadParts()
        {
            var loaded = new List<T>();
            IOperationStatus<TStatus> status = new OkStatus<TStatus>();
            var isEnd = false;

            while (!isEnd && loaded.Count < _maxCount)
            {
                status = GetDataPart(loaded.Count, Math.Min(_partCount, _maxCount - loaded.Count), out isEnd, out var part);
                if (status.IsError) break;
                if (part == null || part.Count == 0) break;

                loaded.AddRange(part);
                _list = loaded.ToArray();
                _isDataUnloaded = false;
                OnCollectionChanged();
            }

            // A load that found nothing still replaces the old list with an empty one.
            if (!status.IsError && loaded.Count == 0)
            {
                _list = _empty;
                _isDataUnloaded = false;
                OnCollectionChanged();
            }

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
