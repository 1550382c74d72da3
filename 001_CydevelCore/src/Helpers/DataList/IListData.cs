using System.Collections.Generic;
using System.Collections.Specialized;

namespace Cydevel.Core.Helpers.DataList
{
    /// <summary>
    /// Read-only list that tells its listeners when it changes. GetList returns a snapshot that
    /// is replaced, never changed in place, so a list handed out earlier stays as it was.
    /// </summary>
    public interface IListData<out T> : IReadOnlyCollection<T>, INotifyCollectionChanged
    {
        IReadOnlyList<T> GetList();
    }
}
