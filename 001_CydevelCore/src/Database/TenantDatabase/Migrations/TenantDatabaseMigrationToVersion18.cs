/*
 * Moves the tenant database to version 18. The Sale and Partner tables are rewritten into their
 * V18 shapes, and a ReferralToken table is created. The constructor passes the version 17
 * migration to the base class, which links this step into the chain. Existing column values are
 * copied unchanged, and each new column gets a fixed starting value.
 */
using Database.Mobile.Sqlite;
using JetBrains.Annotations;
using SQLite.Net;

namespace Cydevel.Core.Database.TenantDatabase.Migrations
{
    internal sealed class TenantDatabaseMigrationToVersion18 : TenantDatabaseMigrationBase
    {
        public TenantDatabaseMigrationToVersion18(
            [NotNull] TenantDatabaseMigrationToVersion17 migrationToVersion17
        ) : base(migrationToVersion17)
        {
        }

        protected override void MigrateImpl([NotNull] SQLiteConnection database)
        {
            // Existing sales start with no referral operation, a zero bonus payment, no bonus card
            // JSON, and the bonus card discount switched on. Because of this, every converted sale
            // reads as paid only by cash and cashless.
            database.ConvertTableEntity<V16Entities.Sale, V18Entities.Sale>(old =>
                new V18Entities.Sale
                {
                    ReferralOperationId = default(long?),
                    BonusPayment = decimal.Zero,
                    BonusCardJson = default(string),
                    BonusCardDiscountEnabled = true,
                    CashPayment = old.CashPayment,
                    CashlessPayment = old.CashlessPayment,
                    DepartmentServerId = old.DepartmentServerId,
                    GoSwiffTransactionNumber = old.GoSwiffTransactionNumber,
                    GoSwiffTransactionRef = old.GoSwiffTransactionRef,
                    Id = old.Id,
                    IsCompleted = old.IsCompleted,
                    SellTimeUtc = old.SellTimeUtc,
                    UserServerId = old.UserServerId
                }
            );

            // Partners get a null ReferralEndpoint. Version 23 later turns a blank endpoint into
            // ReferralEnabled = false.
            database.ConvertTableEntity<V16Entities.Partner, V18Entities.Partner>(old =>
                new V18Entities.Partner
                {
                    ReferralEndpoint = default(string),
                    InternetFranchiseAllowed = old.InternetFranchiseAllowed,
                    IsBlocked = old.IsBlocked,
                    PartnerServerId = old.PartnerServerId,
                    ReserveStoreId = old.ReserveStoreId
                }
            );

            // Created empty, because no earlier table holds referral tokens. Version 23 drops this
            // table again.
            database.CreateTable<V18Entities.ReferralToken>();
        }
    }
}
