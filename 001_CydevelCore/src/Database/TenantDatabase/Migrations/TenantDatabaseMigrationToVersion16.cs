using System;
using System.Linq;
using Database.Mobile.Sqlite;
using JetBrains.Annotations;
using SQLite.Net;

namespace Cydevel.Core.Database.TenantDatabase.Migrations
{
    /// <summary>
    /// The first step of the chain, built on no earlier step. Trade points become departments,
    /// items are matched by product server id, report items become sale items, amounts are kept
    /// per store, and the user, user settings and partner tables are added.
    /// </summary>
    internal sealed class TenantDatabaseMigrationToVersion16 : TenantDatabaseMigrationBase
    {
        public TenantDatabaseMigrationToVersion16()
            : base(null)
        {
        }

        protected override void MigrateImpl([NotNull] SQLiteConnection database)
        {
            if (database == null) throw new ArgumentNullException(nameof(database));

            // Stocktake items were matched to products by article; the server ids are looked up
            // before the product table is converted below. An item whose article names no product
            // can't be matched and is not kept.
            var productServerIds = database.Table<V12Entities.Product>()
                .ToList()
                .Where(t => t.Article != null)
                .GroupBy(t => t.Article)
                .ToDictionary(t => t.Key, t => t.First().ServerId);

            var stocktakeItems = database.Table<V15Entities.StocktakeItem>().ToList();
            database.DropTable<V15Entities.StocktakeItem>();
            database.CreateTable<V16Entities.StocktakeItem>();
            database.InsertAll(stocktakeItems
                .Where(t => t.Article != null && productServerIds.ContainsKey(t.Article))
                .Select(old => new V16Entities.StocktakeItem
                {
                    StocktakingServerId = old.StocktakingServerId,
                    Amount = old.Amount,
                    ProductServerId = productServerIds[old.Article]
                })
                .ToList());

            // The product is keyed by its server id from here on.
            database.ConvertTableEntity<V12Entities.Product, V16Entities.Product>(old =>
                new V16Entities.Product
                {
                    ServerId = old.ServerId,
                    Article = old.Article,
                    Barcode = old.BarcodeValue,
                    Title = old.ItemName,
                    RecommendedPrice = old.RecommendedPrice,
                    CanBeSold = old.CanBeSold,
                    PictureUrl = old.PictureUrl,
                    IsFavorite = old.IsFavorite
                }
            );

            database.ConvertTableEntity<V15Entities.Sale, V16Entities.Sale>(old =>
                new V16Entities.Sale
                {
                    Id = old.Id,
                    DepartmentServerId = old.TradePointServerId,
                    UserServerId = old.UserServerId,
                    IsCompleted = old.IsClosed,
                    SellTimeUtc = old.SellTimeUTC,
                    CashPayment = old.CashPayment,
                    CashlessPayment = old.CashlessPayment,
                    GoSwiffTransactionNumber = old.GoSwiffTransactionNumber,
                    GoSwiffTransactionRef = old.GoSwiffTransactionRef
                }
            );

            // Report items become sale items, each with a new Guid key. A discount had no type
            // before; it takes the type's first member, Absolute.
            var reportItems = database.Table<V15Entities.ReportItem>().ToList();
            database.CreateTable<V16Entities.SaleItem>();
            database.InsertAll(reportItems
                .Select(old => new V16Entities.SaleItem
                {
                    Id = Guid.NewGuid(),
                    SaleId = old.SaleId,
                    ProductServerId = old.ServerItemId,
                    Discount = old.Discount,
                    DiscountType = V16Entities.DiscountType.Absolute,
                    SellPricePerUnit = old.SellPrice,
                    IsGift = old.IsGift,
                    Amount = old.Amount
                })
                .ToList());
            database.DropTable<V15Entities.ReportItem>();

            database.ConvertTableEntity<V15Entities.DepartmentProductPrice, V16Entities.DepartmentProductPrice>(old =>
                new V16Entities.DepartmentProductPrice
                {
                    ProductServerId = old.ItemServerId,
                    DepartmentServerId = old.TradePointServerId,
                    Price = old.Price
                }
            );

            database.ConvertTableEntity<V15Entities.Stocktaking, V16Entities.Stocktaking>(old =>
                new V16Entities.Stocktaking
                {
                    ServerId = old.ServerId,
                    StoreTitle = old.StoreTitle,
                    StoreServerId = old.StoreServerId,
                    TradePointServerId = old.TradePointServerId,
                    UserServerId = old.UserServerId
                }
            );

            // A version 15 department row was kept for each user; keyed by its server id now, one
            // row stays per department. The old row has no store id, so it starts at 0.
            var departments = database.Table<V15Entities.Department>().ToList();
            database.DropTable<V15Entities.Department>();
            database.CreateTable<V16Entities.Department>();
            database.InsertAll(departments
                .GroupBy(t => t.ServerId)
                .Select(t => t.First())
                .Select(old => new V16Entities.Department
                {
                    ServerId = old.ServerId,
                    StoreId = 0,
                    Country = old.Country,
                    City = old.City,
                    Title = old.Title,
                    IsPickupPoint = old.IsPickupPoint
                })
                .ToList());

            // Amounts are kept per store now, and a trade point id names no store, so the trade
            // point amounts and their synchronisation results are dropped; the store tables start
            // empty, as for stores never synchronised.
            database.DropTable<V15Entities.DepartmentProductAmount>();
            database.DropTable<V15Entities.DepartmentAmountsSynchronizationResult>();
            database.CreateTable<V16Entities.StoreProductAmount>();
            database.CreateTable<V16Entities.StoreAmountsSynchronizationResult>();

            // No earlier layout of these tables is kept: CreateTable adds them, or the columns an
            // older table lacks.
            database.CreateTable<V16Entities.User>();
            database.CreateTable<V16Entities.UserSettings>();
            database.CreateTable<V16Entities.Partner>();
        }
    }
}
