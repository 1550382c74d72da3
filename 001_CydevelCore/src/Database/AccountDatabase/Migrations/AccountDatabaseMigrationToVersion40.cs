using System;
using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.AccountDatabase.Migrations {
    /// <summary>
    /// Schema step to version 40: sales can be deferred; existing sales are not.
    /// </summary>
    internal sealed class AccountDatabaseMigrationToVersion40 : AccountDatabaseMigrationBase {
        public AccountDatabaseMigrationToVersion40(AccountDatabaseMigrationToVersion39 migrationToVersion39) : base(migrationToVersion39) { }

        protected override void MigrateImpl(SQLiteConnection database) {
            database.ConvertTableEntity<V31Entities.Sale, V40Entities.Sale>((old, @new) => {
                @new.IsDeferred = false;
                @new.DeferTimeUtc = default(DateTime);
            });
        }
    }
}
