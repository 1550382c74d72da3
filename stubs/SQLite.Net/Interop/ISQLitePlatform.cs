// Stand-in for SQLite.Net-PCL's SQLite.Net.Interop.ISQLitePlatform.
namespace SQLite.Net.Interop
{
    /// <summary>
    /// The platform a connection runs on. Here every platform goes through Microsoft.Data.Sqlite,
    /// which loads the native sqlite3 library itself, so the interface carries no members.
    /// </summary>
    public interface ISQLitePlatform
    {
    }
}
