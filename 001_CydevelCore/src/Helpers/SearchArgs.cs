using System;

namespace Cydevel.Core.Helpers
{
    public sealed class SearchArgs : EventArgs
    {
        public SearchArgs(string query)
        {
            Query = query;
        }

        /// <summary>
        /// The new query; may be null or empty when the search was cleared.
        /// </summary>
        public string Query { get; }
    }
}
