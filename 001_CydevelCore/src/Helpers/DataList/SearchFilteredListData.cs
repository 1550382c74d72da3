/*
 * Refilters through the base class whenever the searcher reports a search, and passes the
 * searcher's current query to the search filter.
 */
using System;
using System.Collections.Generic;

namespace Cydevel.Core.Helpers.DataList
{
    /// <summary>
    /// Filters the source by the searcher's query and refilters on every new query. An empty
    /// query shows the source unchanged.
    /// </summary>
    public sealed class SearchFilteredListData<T> : FilteredListData<T>
    {
        private readonly ISearcher _searcher;
        private readonly IListSearchFilter<T> _searchFilter;

        public SearchFilteredListData(IListData<T> source, ISearcher searcher, IListSearchFilter<T> searchFilter)
            : base(source)
        {
            _searcher = searcher ?? throw new ArgumentNullException(nameof(searcher));
            _searchFilter = searchFilter ?? throw new ArgumentNullException(nameof(searchFilter));

            // The handler ignores the query in the arguments, because Filter and FilteringEnabled
            // read _searcher.Query afresh.
            _searcher.SearchCalled += SearcherOnSearchCalled;

            // Called only after both fields are set, because Filter and FilteringEnabled read
            // them.
            OnFiltered();
        }

        private void SearcherOnSearchCalled(object sender, SearchArgs e)
        {
            OnFiltered();
        }

        /// <summary>
        /// A query made only of spaces is not empty, so it still turns filtering on.
        /// </summary>
        public override bool FilteringEnabled => !string.IsNullOrEmpty(_searcher.Query);

        protected override IReadOnlyList<T> Filter(IReadOnlyList<T> source)
        {
            return _searchFilter.SearchFilter(source, _searcher.Query);
        }
    }
}
