/*
 * Moves the tenant database to version 26. Sale items gain an initial unit price, and users gain a
 * price-change permission. All other fields are copied unchanged.
 */
using System;
using Database.Mobile.Sqlite;
using Cydevel.Core.Features.Infrastructure;
using JetBrains.Annotations;
using SQLite.Net;

namespace Cydevel.Core.Database.TenantDatabase.Migrations
{
    internal sealed class TenantDatabaseMigrationToVersion26 : TenantDatabaseMigrationBase
    {
        public TenantDatabaseMigrationToVersion26(
            [NotNull] TenantDatabaseMigrationToVersion25 migrationToVersion25
        ) : base(migrationToVersion25)
        {
        }

        protected override void MigrateImpl([NotNull] SQLiteConnection database)
        {
            // Fails fast on a null connection, before either table is converted.
            if (database == null) throw new ArgumentNullException(nameof(database));

            // InitialPricePerUnit is seeded from the current SellPricePerUnit, so existing items
            // show no difference between their initial price and their sell price.
            database.ConvertTableEntity<V21Entities.SaleItem, V26Entities.SaleItem>(old =>
                new V26Entities.SaleItem
                {
                    Amount = old.Amount,
                    Discount = old.Discount,
                    DiscountType = old.DiscountType,
                    Id = old.Id,
                    IsGift = old.IsGift,
                    ProductServerId = old.ProductServerId,
                    SaleId = old.SaleId,
                    SellPricePerUnit = old.SellPricePerUnit, 
                    InitialPricePerUnit = old.SellPricePerUnit
                }
            );

            // Every existing user is granted ChangePriceAbility = true. The user id, role,
            // partner, UTC offset and avatar carry over.
            database.ConvertTableEntity<V16Entities.User, V26Entities.User>(old =>
                new V26Entities.User
                {
                    UserServerId = old.UserServerId,
                    UserName = old.UserName,
                    Role = old.Role,
                    PartnerServerId = old.PartnerServerId,
                    UtcOffsetTicks = old.UtcOffsetTicks,
                    AvatarURL = old.AvatarURL,
                    ChangePriceAbility = true
                }
            );
        }
    }
}
