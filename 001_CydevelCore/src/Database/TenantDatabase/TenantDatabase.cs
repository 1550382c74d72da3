/*
 * Defines the tenant's SQLite database on top of the shared SqliteDatabase base. It supplies the
 * tables created for a fresh database. It also infers a schema version for a database that has no
 * stored version settings. The migration object is passed to the base and also kept in a private
 * field.
 */
using System;
using Database.Mobile;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.AccountDatabase.Entities;
using Cydevel.Core.Database.TenantDatabase.Entities;
using Database.Mobile.Sqlite;
using SQLite.Net;
using SQLite.Net.Async;
using Category = Cydevel.Core.Database.TenantDatabase.Entities.Category;

namespace Cydevel.Core.Database.TenantDatabase
{
    internal sealed class TenantDatabase : SqliteDatabase, ITenantDatabase
    {
        private readonly IMigration<SQLiteConnectionWithLock> _migration;

        public TenantDatabase(IDatabaseConnector<SQLiteConnectionWithLock> databaseConnector, string databaseName, IMigration<SQLiteConnectionWithLock> migration)
            : base(databaseConnector, databaseName, migration)
        {
            // Null is rejected with ArgumentNullException, so the field is never null once
            // construction completes.
            _migration = migration ?? throw new ArgumentNullException(nameof(migration));
        }

        /// <summary>
        /// Infers a version from schema markers, checking the newest marker first: an
        /// Item.PictureUrl column means 11, otherwise a Stocktaking table means 10, otherwise 0.
        /// For example, a database with a Stocktaking table but no PictureUrl column on Item yields
        /// 10.
        /// </summary>
        protected override int GetDatabaseVersionWithoutDataBaseSettings(SQLiteConnectionWithLock databaseConnection)
        {
            if (databaseConnection == null)
            {
                throw new ArgumentNullException(nameof(databaseConnection));
            }

            if (databaseConnection.IsColumnExists("Item", "PictureUrl"))
            {
                return 11;
            }

            if (databaseConnection.IsTableExists("Stocktaking"))
            {
                return 10;
            }

            return 0;
        }

        protected override void OnCreateImpl(SQLiteConnectionWithLock databaseConnection)
        {
            if (databaseConnection == null)
            {
                throw new ArgumentNullException(nameof(databaseConnection));
            }

            // Creates the tables of the schema for a new database. The two StoreDocument types are
            // written out in full because they come from the StoreDocuments feature's Post models.
            databaseConnection.CreateTable<CategoryOrderPosition>();
            databaseConnection.CreateTable<PriceElementHidden>();
            databaseConnection.CreateTable<PartnerSettings>();
            databaseConnection.CreateTable<ProductFavorite>();

            databaseConnection.CreateTable<Product>();
            databaseConnection.CreateTable<Price>();
            databaseConnection.CreateTable<PriceListPricesSynchronizationResult>();
            databaseConnection.CreateTable<StoreAmountsSynchronizationResult>();
            databaseConnection.CreateTable<StoreProductAmount>();

            databaseConnection.CreateTable<Category>();

            databaseConnection.CreateTable<SupplierSynchronizationResult>();

            databaseConnection.CreateTable<Features.StoreDocuments.Models.Post.StoreDocument>();
            databaseConnection.CreateTable<Features.StoreDocuments.Models.Post.StoreDocumentItem>();

            databaseConnection.CreateTable<OutletPricesList>();
        }
    }
}
