/*
 * Moves the tenant database to version 23. The ReferralToken table is dropped, and product
 * favorites move into their own table. Products, partners and sales are rewritten into V23 shapes.
 * Each old sale's embedded bonus card is rebuilt as a referral object with a session, a card, a
 * single card strategy and a client profile. Favorites are copied out before the Product
 * conversion, because that conversion carries no IsFavorite value.
 */
using System;
using System.Linq;
using Database.Mobile.Sqlite;
using JetBrains.Annotations;
using SQLite.Net;

namespace Cydevel.Core.Database.TenantDatabase.Migrations
{
    internal sealed class TenantDatabaseMigrationToVersion23 : TenantDatabaseMigrationBase
    {
        public TenantDatabaseMigrationToVersion23(
            [NotNull] TenantDatabaseMigrationToVersion22 migrationToVersion22
        ) : base(migrationToVersion22)
        {
        }

        protected override void MigrateImpl([NotNull] SQLiteConnection database)
        {
            // Removes the ReferralToken table that version 18 created.
            database.DropTable<V18Entities.ReferralToken>();

            // The favorites table must exist and be filled before the Product rewrite below, or
            // the favorite flags would be lost.
            database.CreateTable<V23Entities.ProductFavorite>();

            foreach (var favorite in database.Table<V20Entities.Product>().Where(t => t.IsFavorite))
            {
                // Each favorite row is keyed by the product's server id and always stored with
                // IsFavorite = true. Products that are not favorites get no row.
                database.Insert(new V23Entities.ProductFavorite
                {
                    ProductId = favorite.ServerId,
                    IsFavorite = true
                });
            }

            // Only the listed product fields survive, and the favorite flag is not among them.
            database.ConvertTableEntity<V20Entities.Product, V23Entities.Product>(old =>
                new V23Entities.Product
                {
                    ServerId = old.ServerId,
                    Article = old.Article,
                    Barcode = old.Barcode,
                    Title = old.Title,
                    RecommendedPrice = old.RecommendedPrice,
                    CanBeSold = old.CanBeSold,
                    PictureUrl = old.PictureUrl,
                    Categories = old.Categories
                }
            );

            // Referrals are enabled only for partners with a non-blank endpoint. A null, empty or
            // whitespace-only ReferralEndpoint gives false.
            database.ConvertTableEntity<V18Entities.Partner, V23Entities.Partner>(old =>
                new V23Entities.Partner
                {
                    PartnerServerId = old.PartnerServerId,
                    InternetFranchiseAllowed = old.InternetFranchiseAllowed,
                    IsBlocked = old.IsBlocked,
                    ReserveStoreId = old.ReserveStoreId,
                    ReferralEnabled = !string.IsNullOrWhiteSpace(old.ReferralEndpoint)
                }
            );

            // BonusCardDiscountEnabled becomes ReferralDiscountEnabled, and payments are copied
            // unchanged. A sale without a bonus card gets a null Referral. Otherwise one is built
            // with an active session that never expires, a null confirmation code and the fixed id
            // "oldReferralCardOperation".
            database.ConvertTableEntity<V19Entities.Sale, V23Entities.Sale>(old =>
                new V23Entities.Sale
                {
                    Id = old.Id,
                    DepartmentServerId = old.DepartmentServerId,
                    UserServerId = old.UserServerId,
                    IsCompleted = old.IsCompleted,
                    SellTimeUtc = old.SellTimeUtc,
                    CashPayment = old.CashPayment,
                    CashlessPayment = old.CashlessPayment,
                    BonusPayment = old.BonusPayment,
                    GoSwiffTransactionNumber = old.GoSwiffTransactionNumber,
                    GoSwiffTransactionRef = old.GoSwiffTransactionRef,
                    ReferralDiscountEnabled = old.BonusCardDiscountEnabled,
                    Referral = old.BonusCard == null
                                   ? null
                                   : new V23Entities.Referral(
                                       new V23Entities.ReferralSession
                                       {
                                           ConfirmationCode = null,
                                           Expires = DateTimeOffset.MaxValue,
                                           Id = "oldReferralCardOperation",
                                           Status = V23Entities.ReferralSessionStatus.Active
                                       },
                                       new V23Entities.ReferralCard
                                       {
                                           Balance = old.BonusCard.Balance,
                                           LastPurchaseDate = default(DateTime?),
                                           IssueDate = old.BonusCard.Client.RegistrationDate,
                                           Number = old.BonusCard.CardNumber,
                                           Cashflow = old.BonusCard.Cashflow,
                                           CardStrategyId = long.MinValue
                                       },
                                       new[]
                                       {
                                           new V23Entities.ReferralCardStrategy
                                           {
                                               // This id matches the card's CardStrategyId of
                                               // long.MinValue, which links the rebuilt card to
                                               // this single strategy. The strategy keeps the old
                                               // card discount and has zero invite and welcome
                                               // bonuses.
                                               Id = long.MinValue,
                                               Title = string.Empty,
                                               InviteBonus = decimal.Zero,
                                               WelcomeBonus = decimal.Zero,
                                               Discount = old.BonusCard.Discount,
                                               IsBlocked = false,
                                               ReferralCashbackPolicies = new[]
                                               {
                                                   new V23Entities.ReferralCashbackPolicy
                                                   {
                                                       // A single cashback policy at level 0 with zero
                                                       // cashback, so rebuilt cards earn no referral
                                                       // cashback.
                                                       Level = 0,
                                                       Cashback = decimal.Zero
                                                   }
                                               }
                                           }
                                       },
                                       new V23Entities.ReferralClient
                                       {
                                           Level = 0,
                                           ReferrerCardNumber = null,
                                           Profile = new V23Entities.ReferralProfile
                                           {
                                               BirthDate = old.BonusCard.Client.BirthDate,
                                               City = old.BonusCard.Client.City,
                                               Email = old.BonusCard.Client.Email,
                                               FirstName = old.BonusCard.Client.FirstName,
                                               LastName = old.BonusCard.Client.LastName,
                                               Patronymic = old.BonusCard.Client.Patronimyc,
                                               Phone = old.BonusCard.Client.Phone,
                                               Sex = default(V23Entities.ReferralSex?),
                                           }
                                       }
                                   )
                }
            );
        }
    }
}
