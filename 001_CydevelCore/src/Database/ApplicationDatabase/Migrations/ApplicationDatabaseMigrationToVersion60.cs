/*
 * Converts stored accounts from the V38 to the V58 layout, rebuilding each partner's outlet list.
 * Every outlet gains an empty additional price list set, while its other fields are copied one by
 * one.
 */
using System;
using System.Linq;
using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    public sealed class ApplicationDatabaseMigrationToVersion60 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion60(ApplicationDatabaseMigrationToVersion59 migrationToVersion59)
            : base(migrationToVersion59)
        {
        }

        protected override void MigrateImpl(SQLiteConnection database)
        {
            database.ConvertTableEntity<V38Entities.Account, V58Entities.Account>((old, @new) =>
            {
                // An account with a null Partner keeps a null Partner.
                if (old.Partner == null)
                    return;

                // Builds a fresh V58 outlet for each old outlet, keeping order and count; for
                // example, three old outlets give three new ones. A null Outlets array would make
                // Select throw.
                @new.Partner.Outlets = old.Partner.Outlets.Select(t => new V58Entities.Outlet
                {
                    Id = t.Id,
                    Country = t.Country,
                    City = t.City,
                    Title = t.Title,
                    PictureUrl = t.PictureUrl,
                    IsPickupPoint = t.IsPickupPoint,
                    StoreId = t.StoreId,
                    PriceListId = t.PriceListId,
                    AllowSubzeroSales = t.AllowSubzeroSales,
                    AdditionalPriceListIds = new Guid[] { }
                })
                .ToArray();
            });
        }
    }
}
