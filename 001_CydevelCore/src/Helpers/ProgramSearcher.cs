/*
 * An ISearcher whose Query is set from code: assigning a value that differs by SmartEquals stores
 * it and raises SearchCalled with the new query.
 */
using System;

namespace Cydevel.Core.Helpers
{
    public sealed class ProgramSearcher : ISearcher
    {
        private string _query;

        public string Query
        {
            get { return _query; }
            set
            {
                if (_query.SmartEquals(value)) return;
                _query = value;
                OnSearchCalled(value);
            }
        }

        public event EventHandler<SearchArgs> SearchCalled;

        /// <summary>
        /// The starting query is stored without raising SearchCalled.
        /// </summary>
        public ProgramSearcher(string query = null)
        {
            _query = query;
        }

        private void OnSearchCalled(string query)
        {
            SearchCalled?.Invoke(this, new SearchArgs(query));
        }
    }
}
