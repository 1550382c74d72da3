/*
 * Defines the SQLite application database: it passes the connector, name and migration to the base
 * class and keeps the migration itself. On creation it adds the application settings, database
 * settings, account and tenant tables, and when asked for a version without database settings it
 * reports a fixed number.
 */
using Database.Mobile;
using Database.Mobile.Sqlite;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using SQLite.Net;
using System;

namespace Cydevel.Core.Database.ApplicationDatabase
{
	public sealed class ApplicationDatabase : SqliteDatabase, IApplicationDatabase
	{
		private readonly IMigration<SQLiteConnectionWithLock> _migration;

		public ApplicationDatabase(IDatabaseConnector<SQLiteConnectionWithLock> databaseConnector,
			string databaseName, IMigration<SQLiteConnectionWithLock> migration)
			: base(databaseConnector, databaseName, migration)
		{
			// A null migration throws here, but only after the base constructor has already
			// received it.
			_migration = migration ?? throw new ArgumentNullException(nameof(migration));
		}

		protected override void OnCreateImpl(SQLiteConnectionWithLock databaseConnection)
		{
			if (databaseConnection is null)
			{
				throw new ArgumentNullException(nameof(databaseConnection));
			}

			databaseConnection.CreateTable<ApplicationSettings>();
			databaseConnection.CreateTable<DataBaseSettings>();
			databaseConnection.CreateTable<Account>();
			databaseConnection.CreateTable<Tenant>();
		}

		protected override int GetDatabaseVersionWithoutDataBaseSettings(SQLiteConnectionWithLock databaseConnection)
		{
			// Returns 2 for every connection, and never reads the connection.
			return 2;
		}
	}
}
