// Stand-in for the maker's Database.Mobile library (Database.Mobile.IDatabaseConnector<T>).
namespace Database.Mobile
{
    /// <summary>
    /// Opens database files.
    /// </summary>
    public interface IDatabaseConnector<out TConnection>
    {
        /// <summary>
        /// Opens the database at the path, creating an empty file where there is none.
        /// </summary>
        TConnection Connect(string databasePath);
    }
}
