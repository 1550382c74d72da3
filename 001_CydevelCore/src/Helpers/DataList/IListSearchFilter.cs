/*
 * Narrows a read-only list to the items that match a text query and returns the result.
 */
using System.Collections.Generic;

namespace Cydevel.Core.Helpers.DataList
{
    public interface IListSearchFilter<T>
    {
        IReadOnlyList<T> SearchFilter(IReadOnlyList<T> source, string searchQuery);
    }
}
