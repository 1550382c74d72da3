/*
 * Extends a page of results with an optional time the data was synchronized.
 */
using System;

namespace Cydevel.Core.Api
{
    public class SyncronizedPagedDataResponse<T> : PagedData<T>
    {
        public DateTime? SyncronizedAt { get; set; }
    }
}
