/*
 * Moves the tenant database to version 19 by rewriting the Sale table into its V19 shape. The
 * rewrite adds a referral confirmation type and a confirmed flag, and copies every other field
 * from the V18 sale.
 */
using System;
using Database.Mobile.Sqlite;
using Cydevel.Core.Features.Infrastructure;
using JetBrains.Annotations;
using SQLite.Net;

namespace Cydevel.Core.Database.TenantDatabase.Migrations
{
    internal sealed class TenantDatabaseMigrationToVersion19 : TenantDatabaseMigrationBase
    {
        public TenantDatabaseMigrationToVersion19(
            [NotNull] TenantDatabaseMigrationToVersion18 migrationToVersion18
        ) : base(migrationToVersion18)
        {
        }

        protected override void MigrateImpl([NotNull] SQLiteConnection database)
        {
            // Fails fast on a null connection, before any table is touched.
            if (database == null) throw new ArgumentNullException(nameof(database));

            // The confirmed flag comes from whether a referral operation id exists. A sale with
            // ReferralOperationId 42 becomes confirmed, and a sale with null stays unconfirmed.
            // Every sale gets ConfirmationType.None, whatever its flag.
            database.ConvertTableEntity<V18Entities.Sale, V19Entities.Sale>(old =>
                new V19Entities.Sale
                {
                    ReferralConfirmationType = V19Entities.ConfirmationType.None,
                    ReferralOperationConfirmed = old.ReferralOperationId.HasValue,
                    ReferralOperationId = old.ReferralOperationId,
                    BonusPayment = old.BonusPayment,
                    BonusCardJson = old.BonusCardJson,
                    BonusCardDiscountEnabled = old.BonusCardDiscountEnabled,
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
        }
    }
}
