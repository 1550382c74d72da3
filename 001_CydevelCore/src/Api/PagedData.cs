/*
 * Carries one page of results with its total count, page number and page size.
 */
using System.Collections.Generic;

namespace Cydevel.Core.Api
{
    public class PagedData<T>
    {
        public List<T> Data { get; set; }

        public int Total { get; set; }

        public int Page { get; set; }

        public int PageSize { get; set; }
    }
}
