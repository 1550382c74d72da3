/*
 * Exposes the current search query and raises SearchCalled when a search is requested.
 */
using System;

namespace Cydevel.Core.Helpers
{
    public interface ISearcher
    {
        event EventHandler<SearchArgs> SearchCalled;
        string Query { get; }
    }
}
