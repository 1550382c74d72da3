/*
 * Tenants move from the version-30 entity to the version-66 entity and take Currency and
 * ReferralEnabled from a matching account's partner. Then accounts move from the version-58 entity
 * to the version-66 entity, with their Partner rebuilt field by field.
 */
using System.Linq;
using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    public sealed class ApplicationDatabaseMigrationToVersion69 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion69(ApplicationDatabaseMigrationToVersion68 migrationToVersion68) :
            base(migrationToVersion68) {}

        protected override void MigrateImpl(SQLiteConnection database)
        {
            // Loads the accounts in their version-58 shape before either conversion, so the tenant
            // step can read their partner data. The account table is converted only afterwards.
            var accounts = database.Table<V58Entities.Account>().ToList();
            database.ConvertTableEntity<V30Entities.Tenant, V66Entities.Tenant>(
                (old, @new) =>
                {
                    @new.Name = old.Name;
                    // The first account whose AccountId.Tenant equals the tenant name supplies the
                    // currency. No match, no Partner or a null Currency all fall back to "RUB".
                    @new.Currency = accounts.FirstOrDefault(t => t.AccountId.Tenant == old.Name)?.Partner?.Currency ??
                                    "RUB";
                    // Uses the same lookup. The flag is true only when the matching account has a
                    // Partner whose ReferralEnabled is true, and false in every other case.
                    @new.ReferralEnabled = accounts.FirstOrDefault(t => t.AccountId.Tenant == old.Name)?.Partner?
                                                   .ReferralEnabled == true;
                });

            // An account with a null Partner keeps a null Partner.
            database.ConvertTableEntity<V58Entities.Account, V66Entities.Account>((old, @new) =>
                {
                    // Copies the partner fields one-for-one. The partner's Currency and
                    // ReferralEnabled, which were read into tenants above, are not copied here.
                    @new.Partner = old.Partner == null ? null : new V66Entities.Partner
                                   {
                                       Id = old.Partner.Id,
                                       InternetFranchiseAllowed = old.Partner.InternetFranchiseAllowed,
                                       IsBlocked = old.Partner.IsBlocked,
                                       Outlets = old.Partner.Outlets,
                                       OutletsJson = old.Partner.OutletsJson,
                                       ReserveStoreId = old.Partner.ReserveStoreId,
                                       SalePriceListId = old.Partner.SalePriceListId,
                                       Suppliers = old.Partner.Suppliers,
                                       SuppliersJson = old.Partner.SuppliersJson
                                   };
                });
        }
    }
}
