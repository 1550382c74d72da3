/*
 * Subscribes to the source and builds the first list without raising an event. Each source change,
 * or each new TransformFunction, then calls Transform. Transform takes a version number under the
 * lock, runs the function outside it, and stores the result only if no later call has started.
 * GetList reads the stored list under the same lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Cydevel.Core.Helpers.DataList
{
    /// <summary>
    /// List built by running TransformFunction over the whole source list. It is rebuilt when the
    /// source changes and when a new TransformFunction is set; each rebuild is announced as a
    /// Reset.
    /// </summary>
    public sealed class TransformedListData<TSourceItem, TTransformedItem> : ITransformedListData<TSourceItem, TTransformedItem>
    {
        public delegate IReadOnlyList<TTransformedItem> TransformFunc(IReadOnlyList<TSourceItem> source);

        private readonly object _locker = new object();
        private TransformFunc _transformFunction;
        private IReadOnlyList<TTransformedItem> _list = new TTransformedItem[0];
        /// <summary>
        /// Counts calls to Transform, and a run keeps its result only if its number is still the
        /// latest. For example, runs 1 and 2 overlap and 2 stores its list first; then run 1 finds
        /// 2 != 1 and drops its own list.
        /// </summary>
        private long _version;

        public TransformedListData(IListData<TSourceItem> source, TransformFunc transformFunction)
        {
            Source = source ?? throw new ArgumentNullException(nameof(source));
            _transformFunction = transformFunction ?? throw new ArgumentNullException(nameof(transformFunction));

            Source.CollectionChanged += SourceOnCollectionChanged;
            // false, because no handler can be attached while the constructor is still running.
            Transform(false);
        }

        public IListData<TSourceItem> Source { get; }

        public TransformFunc TransformFunction
        {
            get => _transformFunction;
            set
            {
                _transformFunction = value ?? throw new ArgumentNullException(nameof(value));
                Transform(true);
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        private void SourceOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Transform(true);
        }

        private void Transform(bool notify)
        {
            long version;
            lock (_locker)
                version = ++_version;

            // The transform runs outside the lock; a newer run that started meanwhile wins.
            var transformed = _transformFunction(Source.GetList()) ?? new TTransformedItem[0];

            lock (_locker)
            {
                if (version != _version) return;
                _list = transformed;
            }

            // A stale run returns before this point, so only a list that was stored is announced.
            // The event is raised outside the lock.
            if (notify)
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public IReadOnlyList<TTransformedItem> GetList()
        {
            lock (_locker)
                return _list;
        }

        public int Count => GetList().Count;

        public IEnumerator<TTransformedItem> GetEnumerator() => GetList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
