// Stand-in for SQLite.Net-PCL's SQLite.Net.Platform.Win32.SQLitePlatformWin32.
using SQLite.Net.Interop;

namespace SQLite.Net.Platform.Win32
{
    /// <summary>
    /// The desktop platform. Microsoft.Data.Sqlite brings the native library for Windows as well
    /// as for the other systems, so this works wherever the program runs.
    /// </summary>
    public sealed class SQLitePlatformWin32 : ISQLitePlatform
    {
    }
}
