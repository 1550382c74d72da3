using System;
using SQLite.Net;

namespace Cydevel.Core.Models.Exceptions
{
    /// <summary>
    /// A failed write of queued cache changes; InnerException holds the cause.
    /// </summary>
    public sealed class DatabaseCacheException : Exception
    {
        public DatabaseCacheException(SQLiteConnectionWithLock database, Exception innerException)
            : base($"Saving cached changes to {database?.DatabasePath} failed: {innerException?.Message}", innerException)
        {
        }
    }
}
