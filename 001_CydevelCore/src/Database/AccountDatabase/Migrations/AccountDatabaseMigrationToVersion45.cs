using System.Linq;
using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.AccountDatabase.Migrations {
    /// <summary>
    /// Schema step to version 45: a sale item's barcodes change from plain strings to barcode
    /// objects.
    /// </summary>
    internal sealed class AccountDatabaseMigrationToVersion45 : AccountDatabaseMigrationBase {
        public AccountDatabaseMigrationToVersion45(AccountDatabaseMigrationToVersion44 migrationToVersion44) : base(migrationToVersion44) { }

        protected override void MigrateImpl(SQLiteConnection database) {
            // The old barcode JSON is an array of strings, which does not read as barcode objects,
            // so the row is rebuilt by hand. Each barcode keeps its text; its unit is not known.
            database.ConvertTableEntity<V44Entities.SaleItem, V45Entities.SaleItem>(old =>
                new V45Entities.SaleItem {
                    Id = old.Id,
                    SaleId = old.SaleId,
                    ProductServerId = old.ProductServerId,
                    UnitTitle = old.UnitTitle,
                    Title = old.Title,
                    BaseToUnitRatio = old.BaseToUnitRatio,
                    Discount = old.Discount,
                    DiscountType = old.DiscountType,
                    SellPricePerUnit = old.SellPricePerUnit,
                    InitialPricePerUnit = old.InitialPricePerUnit,
                    IsGift = old.IsGift,
                    Amount = old.Amount,
                    Barcodes = old.Barcodes
                        .Select(t => new V45Entities.ProductBarcode {
                            UnitId = null,
                            Title = t
                        })
                        .ToArray(),
                    Article = old.Article,
                    Components = old.Components
                }
            );
        }
    }
}
