using System;
using System.Collections.Generic;
using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.AccountDatabase.Migrations {
    /// <summary>
    /// Schema step to version 52: user settings gain the selected price lists, none for existing
    /// users.
    /// </summary>
    internal sealed class AccountDatabaseMigrationToVersion52 : AccountDatabaseMigrationBase {
        public AccountDatabaseMigrationToVersion52(AccountDatabaseMigrationToVersion51 migrationToVersion51) : base(migrationToVersion51) { }

        protected override void MigrateImpl(SQLiteConnection database) {
            database.ConvertTableEntity<V42Entities.UserSettings, V52Entities.UserSettings>((old, @new) => {
                @new.SelectedPriceLists = new Dictionary<Guid?, Guid?>();
            });
        }
    }
}
