/*
 * Writes a read-only list to some storage; the contravariant type lets a wider item type accept
 * narrower lists.
 */
using System.Collections.Generic;

namespace Cydevel.Core.Helpers.DataList
{
    public interface IListStorage<in T>
    {
        void SaveToStorage(IReadOnlyList<T> listForSaving);
    }
}
