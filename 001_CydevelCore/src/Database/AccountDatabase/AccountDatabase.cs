/*
 * Manages an account-level SQLite database on top of SqliteDatabase. It infers a schema version
 * from whichever marker table or column is present. On creation it builds the sales, refund,
 * stocktake and user-settings tables, then moves sale rows staged in the tenant database into them
 * and drops the staging tables.
 */
using System;
using System.Linq;
using Database.Mobile;
using Database.Mobile.Sqlite;
using Cydevel.Core.Database.AccountDatabase.Entities;
using Cydevel.Core.Database.AccountDatabase.Migrations;
using Cydevel.Core.Database.TenantDatabase;
using Cydevel.Core.Api.Cydevel.Data;
using SQLite.Net;

namespace Cydevel.Core.Database.AccountDatabase
{
	internal sealed class AccountDatabase : SqliteDatabase, IAccountDatabase
	{
		private readonly IMigration<SQLiteConnectionWithLock> _migration;
		private readonly ITenantDatabase _tenantDatabase;

		public AccountDatabase(IDatabaseConnector<SQLiteConnectionWithLock> databaseConnector, string databaseName, IMigration<SQLiteConnectionWithLock> migration, ITenantDatabase tenantDatabase) : base(databaseConnector, databaseName, migration)
		{
			_migration = migration ?? throw new ArgumentNullException(nameof(migration));
			// Required because OnCreateImpl reads and drops the staging tables through this
			// database's connection.
			_tenantDatabase = tenantDatabase ?? throw new ArgumentNullException(nameof(tenantDatabase));
		}

		protected override int GetDatabaseVersionWithoutDataBaseSettings(SQLiteConnectionWithLock databaseConnection)
		{
			if(databaseConnection == null)
			{
				throw new ArgumentNullException(nameof(databaseConnection));
			}
			// The newest marker is checked first, so a schema that has both the PictureUrl column
			// and the Stocktaking table reports 11, not 10; a schema with neither reports 0.
			if(databaseConnection.IsColumnExists("Item", "PictureUrl"))
			{
				return 11;
			}
			if(databaseConnection.IsTableExists("Stocktaking"))
			{
				return 10;
			}
			return 0;
		}

		protected override void OnCreateImpl(SQLiteConnectionWithLock databaseConnection)
		{
			if(databaseConnection == null)
			{
				throw new ArgumentNullException(nameof(databaseConnection));
			}
			databaseConnection.CreateTable<Entities.UserSettings>();
			databaseConnection.CreateTable<Entities.Sale>();
			databaseConnection.CreateTable<Entities.SaleItem>();
			databaseConnection.CreateTable<Refund>();
			databaseConnection.CreateTable<Stocktake>();
			databaseConnection.CreateTable<StocktakeItem>();
			// Each staging table is copied and then dropped separately; if InsertAll throws,
			// DropTable is not reached and the staged rows remain in the tenant database.
			if(_tenantDatabase.DatabaseConnection.IsTableExists("SaleMigrationToVersion30"))
			{
				var sales = _tenantDatabase.DatabaseConnection.Query<Migrations.AccountDatabaseMigrationBase.V30Entities.Sale>("select * from SaleMigrationToVersion30").ToList();
				databaseConnection.InsertAll(sales);
				_tenantDatabase.DatabaseConnection.DropTable("SaleMigrationToVersion30");

			}
			if(_tenantDatabase.DatabaseConnection.IsTableExists("SaleItemMigrationToVersion30"))
			{
				var saleItems = _tenantDatabase.DatabaseConnection.Query<Migrations.AccountDatabaseMigrationBase.V30Entities.SaleItem>("select * from SaleItemMigrationToVersion30").ToList();
				databaseConnection.InsertAll(saleItems);
				_tenantDatabase.DatabaseConnection.DropTable("SaleItemMigrationToVersion30");
			}
		}
	}
}
