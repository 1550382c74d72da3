using Database.Mobile.Sqlite;

namespace Cydevel.Core.Database.TenantDatabase
{
    /// <summary>
    /// The tenant database file, opened and migrated on the first use of its connection.
    /// </summary>
    public interface ITenantDatabase : ISqliteDatabase
    {
    }
}
