/*
 * Reads and writes PartnerSettings rows in the tenant database, keyed by partner id. Get falls
 * back to an unsaved default row. The two writers replace any existing row with the same key, one
 * synchronously under the connection lock and one through an async decorator over the same
 * database.
 */
using System;
using System.Threading.Tasks;
using Database.Mobile.Sqlite;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.TenantDatabase;
using Cydevel.Core.Database.TenantDatabase.Entities;
using SQLite.Net;

namespace Cydevel.Core.Features.Partner
{
	internal sealed class SQLitePartnerSettingsRepository : IPartnerSettingsRepository
	{
		private readonly ITenantDatabase _database;
		private readonly SQLiteDatabaseAsyncDecorator _databaseAsync;

		public SQLitePartnerSettingsRepository(ITenantDatabase database)
		{
			_database = database ?? throw new ArgumentNullException(nameof(database));
			_databaseAsync = new SQLiteDatabaseAsyncDecorator(database);
		}

		public PartnerSettings Get(Guid partnerId)
		{
			// The read holds the connection's lock until the using block ends.
			using (_database.DatabaseConnection.Lock())
			{
				var settings = _database.DatabaseConnection.Find<PartnerSettings>(partnerId);
				// Find returns null when no row has this key. The defaults built here point every
				// tab at the root category and root unit, group by category, and are not stored
				// until an insert method is called.
				if (settings == null)
				{
					settings = new PartnerSettings();
					settings.PartnerId = partnerId;
					settings.PriceListAllTabCategoryId = Category.RootCategoryId;
					settings.PriceListFavoritesTabCategoryId = Category.RootCategoryId;
					settings.PriceListStoreTabCategoryId = Category.RootCategoryId;
					settings.StocktakeCategoryId = Category.RootCategoryId;
					settings.ProductsGroupByMode = ProductsGroupByMode.ByCategory;
					settings.PriceListAllTabGroupByUnitId = ProductUnit.RootUnitId;
					settings.PriceListFavoritesTabGroupByUnitId = ProductUnit.RootUnitId;
					settings.PriceListStoreTabGroupByUnitId = ProductUnit.RootUnitId;
					settings.StocktakeGroupByUnitId = ProductUnit.RootUnitId;
				}
				return settings;
			}
		}

		public async Task InsertOrUpdateAsync(PartnerSettings partnerSettings)
		{
			if (partnerSettings == null)
			{
				throw new ArgumentNullException(nameof(partnerSettings));
			}
			// Unlike InsertOrUpdate, this takes no explicit connection lock.
			await _databaseAsync.DatabaseConnection.InsertOrReplaceAsync(partnerSettings);
		}

		public void InsertOrUpdate(PartnerSettings partnerSettings)
		{
			if (partnerSettings == null)
			{
				throw new ArgumentNullException(nameof(partnerSettings));
			}
			using (_database.DatabaseConnection.Lock())
			{
				_database.DatabaseConnection.InsertOrReplace(partnerSettings);
			}
		}
	}
}
