using Database.Mobile.Sqlite;

namespace Cydevel.Core.Database.AccountDatabase
{
	/// <summary>
	/// The account database file, opened and migrated on the first use of its connection.
	/// </summary>
	public interface IAccountDatabase : ISqliteDatabase
	{
	}
}
