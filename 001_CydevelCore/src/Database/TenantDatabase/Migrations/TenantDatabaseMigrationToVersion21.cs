/*
 * Moves the tenant database to version 21. User settings gain a stocktake category. Sale items,
 * stocktake items and store amounts get decimal amounts. Each sale's stored payments are then
 * rescaled so that together they equal the sale's recomputed net price. The rescaling reads the
 * already converted V21 sale items, so the item conversion must run before the payment loop. The
 * private helpers price one sale item from its discount type, using two-decimal rounding.
 */
using System;
using System.Linq;
using Database.Mobile.Sqlite;
using Cydevel.Core.Features.Infrastructure;
using JetBrains.Annotations;
using SQLite.Net;

namespace Cydevel.Core.Database.TenantDatabase.Migrations
{
    internal sealed class TenantDatabaseMigrationToVersion21 : TenantDatabaseMigrationBase
    {
        public TenantDatabaseMigrationToVersion21(
            [NotNull] TenantDatabaseMigrationToVersion20 migrationToVersion20
        ) : base(migrationToVersion20)
        {
        }

        protected override void MigrateImpl([NotNull] SQLiteConnection database)
        {
            // Fails fast on a null connection, before any table is converted.
            if (database == null) throw new ArgumentNullException(nameof(database));

            // Existing users start stocktaking at the root category. Every other setting is copied
            // as is.
            database.ConvertTableEntity<V20Entities.UserSettings, V21Entities.UserSettings>(old =>
                new V21Entities.UserSettings
                {
                    UserServerId = old.UserServerId,
                    CurrentDepartmentServerId = old.CurrentDepartmentServerId,
                    WhatsNew = old.WhatsNew,
                    ScannerAlertOn = old.ScannerAlertOn,
                    ItemAddedAlertOn = old.ItemAddedAlertOn,
                    LastPriceWindowTabNumber = old.LastPriceWindowTabNumber,
                    TabletMode = old.TabletMode,
                    PhoneModePriceListView = old.PhoneModePriceListView,
                    TabletModePriceListView = old.TabletModePriceListView,
                    PriceListAllTabCategoryId = old.PriceListAllTabCategoryId,
                    PriceListFavoritesTabCategoryId = old.PriceListFavoritesTabCategoryId,
                    PriceListStoreTabCategoryId = old.PriceListStoreTabCategoryId,
                    StocktakeCategoryId = V20Entities.Category.RootCategoryId,
                }
            );

            // The amount is cast explicitly to decimal, so later price math on these items runs in
            // decimal. The payment loop below reads this converted table.
            database.ConvertTableEntity<V16Entities.SaleItem, V21Entities.SaleItem>(old =>
                new V21Entities.SaleItem
                {
                    Amount = (decimal) old.Amount,
                    Discount = old.Discount,
                    DiscountType = old.DiscountType,
                    Id = old.Id,
                    IsGift = old.IsGift,
                    ProductServerId = old.ProductServerId,
                    SaleId = old.SaleId,
                    SellPricePerUnit = old.SellPricePerUnit
                }
            );

            // Same explicit decimal cast for stocktake item amounts. The other fields are copied.
            database.ConvertTableEntity<V16Entities.StocktakeItem, V21Entities.StocktakeItem>(old =>
                new V21Entities.StocktakeItem
                {
                    Amount = (decimal) old.Amount,
                    Id = old.Id,
                    ProductServerId = old.ProductServerId,
                    StocktakingServerId = old.StocktakingServerId
                }
            );
            
            // Same explicit decimal cast for store product amounts.
            database.ConvertTableEntity<V16Entities.StoreProductAmount, V21Entities.StoreProductAmount>(old =>
                new V21Entities.StoreProductAmount
                {
                    Amount = (decimal) old.Amount,
                    Id = old.Id,
                    ProductServerId = old.ProductServerId,
                    StoreServerId = old.StoreServerId
                }
            );
            
            // The Sale table still has its V19 shape here, because this migration does not convert
            // it. All sales are loaded into memory so they can be changed and written back in one
            // UpdateAll call.
            var sales = database.Table<V19Entities.Sale>().ToList();

            foreach (var sale in sales)
            {
                // A sale without a bonus card skips this step. Otherwise the card's balance is
                // floored with FloorTo at a 0.01 step.
                if (sale.BonusCard != null)
                {
                    sale.BonusCard.Balance = sale.BonusCard.Balance.FloorTo(0.01m);
                }

                decimal cashPayment = sale.CashPayment, cashlessPayment = sale.CashlessPayment, bonusPayment = sale.BonusPayment;

                var sumPayment = cashPayment + cashlessPayment + bonusPayment;

                // Sales whose payments add up to zero or less keep their stored values. This guard
                // also keeps the division below from dividing by zero.
                if (sumPayment > decimal.Zero)
                {
                    // The net price is the sum of each item's discounted line total for this sale.
                    // When a bonus card is attached, each line also loses its rounded internal
                    // card discount.
                    var netPrice = database
                        .Table<V21Entities.SaleItem>()
                        .Where(t => t.SaleId == sale.Id)
                        .ToList()
                        .Sum(t =>
                             {
                                 var price = NetPrice(t.DiscountType, t.Discount, t.Amount, t.SellPricePerUnit);

                                 if (sale.BonusCard != null)
                                 {
                                     // The flag multiplies the discount by one or zero, so a
                                     // disabled card discount subtracts nothing. For example, a
                                     // 100.00 line with InternalDiscount 0.05 and the flag on
                                     // gives 100.00 - 5.00 = 95.00.
                                     price -= RoundPrice(price * sale.BonusCard.InternalDiscount * (sale.BonusCardDiscountEnabled
                                                                                                        ? decimal.One
                                                                                                        : decimal.Zero));
                                 }

                                 return price;
                             });
                    
                    // Cash keeps its share of the old total. With cash 50, cashless 30, bonus 20
                    // and a net price of 90, cash becomes round(50 / 100 × 90) = 45.00.
                    sale.CashPayment = RoundPrice(cashPayment / sumPayment * netPrice);
                    // Cashless takes its share of what remains after cash. In the example that is
                    // 30 / 50 × (90 - 45) = 27.00. If cash was the whole old total, cashless
                    // becomes zero and no division takes place.
                    sale.CashlessPayment = sumPayment - cashPayment > decimal.Zero
                                               ? RoundPrice(cashlessPayment / (sumPayment - cashPayment) * (netPrice - sale.CashPayment))
                                               : decimal.Zero;
                    // Bonus takes the remainder, 90 - 72 = 18.00 in the example. This makes the
                    // three payments add up to the net price exactly, whatever rounding happened
                    // above.
                    sale.BonusPayment = netPrice - (sale.CashPayment + sale.CashlessPayment);
                }
            }

            // Writes back every loaded sale, including sales the loop skipped, which keep their
            // old values.
            database.UpdateAll(sales);
        }

        /// <summary>
        /// Rounds to two decimals with midpoint values rounded away from zero, so 0.125 becomes
        /// 0.13 and -0.125 becomes -0.13.
        /// </summary>
        private static decimal RoundPrice(decimal price)
        {
            return Math.Round(price, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// The line total, amount × unit price, is rounded first, and then the discount is
        /// subtracted as a fixed sum.
        /// </summary>
        private decimal FinalPriceForAbsoluteDiscount(decimal absoluteDiscount, decimal amount, decimal sellPricePerUnit)
        {
            return (amount * sellPricePerUnit).RoundPrice() - absoluteDiscount;
        }
        
        /// <summary>
        /// A percent discount is first turned into a fixed sum, so both discount kinds share one
        /// subtraction path.
        /// </summary>
        private decimal FinalPriceForPercentDiscount(decimal percentDiscount, decimal amount, decimal sellPricePerUnit)
        {
            return FinalPriceForAbsoluteDiscount(ConvertToAbsoluteDiscount(percentDiscount, amount, sellPricePerUnit), amount, sellPricePerUnit);
        }

        /// <summary>
        /// Any discount type other than Absolute or Percent throws. That exception ends the whole
        /// migration partway through the sales loop.
        /// </summary>
        private decimal NetPrice(V16Entities.DiscountType discountType, decimal discount, decimal amount, decimal sellPricePerUnit)
        {
            switch (discountType)
            {
                case V16Entities.DiscountType.Absolute:
                    return FinalPriceForAbsoluteDiscount(discount, amount, sellPricePerUnit);

                case V16Entities.DiscountType.Percent:
                    return FinalPriceForPercentDiscount(discount, amount, sellPricePerUnit);

                default:
                    throw new ArgumentOutOfRangeException(nameof(discountType), discountType, null);
            }
        }
        
        /// <summary>
        /// The percent value multiplies the rounded line total directly, and the result is rounded
        /// again. A stored 0.1 on a 10.00 line gives a 1.00 discount.
        /// </summary>
        private decimal ConvertToAbsoluteDiscount(decimal percentDiscount, decimal amount, decimal sellPricePerUnit)
        {
            return (percentDiscount * (amount * sellPricePerUnit).RoundPrice()).RoundPrice();
        }
    }
}
