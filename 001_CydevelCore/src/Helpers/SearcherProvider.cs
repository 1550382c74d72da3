using System;

namespace Cydevel.Core.Helpers
{
    /// <summary>
    /// A searcher whose source can be swapped: screens read queries from it while the view sets
    /// <see cref="WrappedSearcher"/> to the search box it shows (or to a stub before there is one).
    /// <see cref="SearchCalled"/> passes on the searches of the current source only.
    /// </summary>
    public sealed class SearcherProvider : ISearcher
    {
        private ISearcher _wrappedSearcher;

        public static SearcherProvider Default { get; } = new SearcherProvider();

        /// <summary>
        /// Gives <see cref="Default"/> an empty program searcher until a view sets its own.
        /// </summary>
        public static void SetStubSearcher()
        {
            Default.WrappedSearcher = new ProgramSearcher();
        }

        public event EventHandler<SearchArgs> SearchCalled;

        public ISearcher WrappedSearcher
        {
            get => _wrappedSearcher;
            set
            {
                if (_wrappedSearcher != null)
                {
                    _wrappedSearcher.SearchCalled -= OnWrappedSearchCalled;
                }

                _wrappedSearcher = value;

                if (_wrappedSearcher != null)
                {
                    _wrappedSearcher.SearchCalled += OnWrappedSearchCalled;
                }
            }
        }

        public string Query => _wrappedSearcher?.Query;

        private void OnWrappedSearchCalled(object sender, SearchArgs args)
        {
            SearchCalled?.Invoke(this, args);
        }
    }
}
