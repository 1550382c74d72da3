using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Database.Mobile.Sqlite;
using Cydevel.Core.Database.AccountDatabase;
using Cydevel.Core.Database.AccountDatabase.Entities;
using SQLite.Net;

namespace Cydevel.Core.Features.User
{
	/// <summary>
	/// One UserSettings row per user in the account database. A user without a row gets fresh
	/// settings with no current department and no chosen price lists; they are stored only when
	/// written.
	/// </summary>
	internal sealed class SQLiteUserSettingsRepository : IUserSettingsRepository
	{
		private readonly IAccountDatabase _database;
		private readonly SQLiteDatabaseAsyncDecorator _databaseAsync;

		public SQLiteUserSettingsRepository(IAccountDatabase database)
		{
			_database = database ?? throw new ArgumentNullException(nameof(database));
			_databaseAsync = new SQLiteDatabaseAsyncDecorator(database);
		}

		public UserSettings GetUserSettings(Guid userServerId)
		{
			using (_database.DatabaseConnection.Lock())
			{
				return _database.DatabaseConnection.Find<UserSettings>(userServerId)
				       ?? new UserSettings
				       {
					       UserServerId = userServerId,
					       SelectedPriceLists = new Dictionary<Guid?, Guid?>()
				       };
			}
		}

		public async Task InsertOrUpdateUserSettingsAsync(UserSettings userSettings)
		{
			if (userSettings == null)
			{
				throw new ArgumentNullException(nameof(userSettings));
			}

			await _databaseAsync.DatabaseConnection.InsertOrReplaceAsync(userSettings).ConfigureAwait(false);
		}

		public void InsertOrUpdateUserSettings(UserSettings userSettings)
		{
			if (userSettings == null)
			{
				throw new ArgumentNullException(nameof(userSettings));
			}

			using (_database.DatabaseConnection.Lock())
			{
				_database.DatabaseConnection.InsertOrReplace(userSettings);
			}
		}
	}
}
