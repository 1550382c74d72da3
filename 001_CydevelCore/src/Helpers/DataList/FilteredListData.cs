using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Cydevel.Core.Helpers.DataList
{
    /// <summary>
    /// List made by filtering (or sorting) a source list. OnListChanged takes a fresh snapshot of
    /// the source; OnFiltered, a filter run such as a search, runs Filter over the latest snapshot,
    /// publishes the result and raises CollectionChanged, then Filtered. A change of the source (or
    /// ResetFilteredList) takes a snapshot and filters it again, raising CollectionChanged alone:
    /// Filtered tells of a filter run, not of new items. Derived classes call OnFiltered at the end
    /// of their constructor, once Filter can run; until then the list is empty.
    /// </summary>
    public abstract class FilteredListData<T> : IListData<T>
    {
        private readonly IListData<T> _source;
        private readonly object _locker = new object();
        private IReadOnlyList<T> _sourceList;
        private IReadOnlyList<T> _filteredList = new T[0];
        private long _version;

        protected FilteredListData(IListData<T> source)
        {
            _source = source ?? throw new ArgumentNullException(nameof(source));
            _sourceList = source.GetList();
            _source.CollectionChanged += SourceOnCollectionChanged;
        }

        /// <summary>
        /// When false, the source passes through unchanged.
        /// </summary>
        public abstract bool FilteringEnabled { get; }

        protected abstract IReadOnlyList<T> Filter(IReadOnlyList<T> source);

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event EventHandler Filtered;

        private void SourceOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ResetFilteredList();
        }

        /// <summary>
        /// Filters a fresh snapshot of the source again, without raising Filtered.
        /// </summary>
        public void ResetFilteredList()
        {
            OnListChanged();
            OnFiltered(false);
        }

        protected void OnListChanged()
        {
            lock (_locker)
                _sourceList = _source.GetList();
        }

        protected void OnFiltered() => OnFiltered(true);

        private void OnFiltered(bool raiseFiltered)
        {
            long version;
            IReadOnlyList<T> source;
            lock (_locker)
            {
                version = ++_version;
                source = _sourceList;
            }

            // Filter runs outside the lock; if a newer run started meanwhile, its result wins and
            // this one is dropped without notifying.
            var filtered = FilteringEnabled ? Filter(source) : source;

            lock (_locker)
            {
                if (version != _version) return;
                _filteredList = filtered ?? new T[0];
            }

            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            if (raiseFiltered)
                Filtered?.Invoke(this, EventArgs.Empty);
        }

        public IReadOnlyList<T> GetList()
        {
            lock (_locker)
                return _filteredList;
        }

        public int Count => GetList().Count;

        public IEnumerator<T> GetEnumerator() => GetList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
