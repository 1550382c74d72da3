using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Cydevel.Core.Helpers.DataList
{
    /// <summary>
    /// Always empty list data; it never changes, so it never raises CollectionChanged.
    /// </summary>
    public sealed class NullListData<T> : IListData<T>
    {
        private static readonly IReadOnlyList<T> _empty = new T[0];

        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add { }
            remove { }
        }

        public int Count => 0;

        public IReadOnlyList<T> GetList() => _empty;

        public IEnumerator<T> GetEnumerator() => _empty.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
