using Database.Mobile.Sqlite;

namespace Cydevel.Core.Database.ApplicationDatabase
{
	/// <summary>
	/// The application database file, opened and migrated on the first use of its connection.
	/// </summary>
	public interface IApplicationDatabase : ISqliteDatabase
	{
	}
}
