using System;
using System.Linq;
using SQLite.Net;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Schema step to version 30: accounts are keyed by tenant and login together, and the tenant
    /// and application settings tables are added.
    /// </summary>
    public sealed class ApplicationDatabaseMigrationToVersion30 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion30(ApplicationDatabaseMigrationToVersion29 migrationToVersion29)
            : base(migrationToVersion29)
        {
        }

        protected override void MigrateImpl(SQLiteConnection database)
        {
            // The old rows are read before their table is dropped, as both layouts share the name
            // Account.
            var oldAccounts = database.Table<V16Entities.Account>().ToList();

            database.DropTable<V16Entities.Account>();
            database.CreateTable<V30Entities.Account>();
            database.CreateTable<V30Entities.Tenant>();
            // The settings table starts empty; its row comes from the WPF part's version 32 step
            // or, without it, from the first save of the settings.
            database.CreateTable<V30Entities.ApplicationSettings>();

            // The new key needs both a tenant and a login, so a row lacking either can't be kept;
            // of several rows for one tenant and login only the newest, by id, stays.
            var accounts = oldAccounts
                .Where(t => !string.IsNullOrWhiteSpace(t.Tenant) && !string.IsNullOrWhiteSpace(t.Login))
                .GroupBy(t => new V30Entities.AccountId(t.Tenant, t.Login).Serialize())
                .Select(t => t.OrderByDescending(account => account.Id).First())
                .ToList();

            foreach (var account in accounts)
            {
                database.Insert(new V30Entities.Account
                {
                    AccountId = new V30Entities.AccountId(account.Tenant, account.Login),
                    // No user or partner was kept before this version; they stay empty until the
                    // account is next refreshed.
                    LastUpdate = DateTime.MinValue,
                    User = null,
                    Partner = null,
                    // The version 27 token text has the wire shape of the version 30 token, so it
                    // is kept as it is.
                    Token = account.Token
                });
            }

            foreach (var tenant in accounts.Select(t => t.Tenant).Distinct())
            {
                database.Insert(new V30Entities.Tenant
                {
                    Name = tenant
                });
            }
        }
    }
}
