using System;
using System.Collections.Generic;

namespace Cydevel.Core.Helpers.DataList
{
    /// <summary>
    /// Search filter given as a function. Without a function the source passes unchanged.
    /// </summary>
    public sealed class FuncListSearchFilter<T> : IListSearchFilter<T>
    {
        public Func<IReadOnlyList<T>, string, IReadOnlyList<T>> SearchFilter { get; set; }

        IReadOnlyList<T> IListSearchFilter<T>.SearchFilter(IReadOnlyList<T> source, string searchQuery)
        {
            return SearchFilter == null ? source : SearchFilter(source, searchQuery);
        }
    }
}
