using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.AccountDatabase.Migrations {
    /// <summary>
    /// Schema step to version 42: adds the left-handed mode to the user settings, off.
    /// </summary>
    internal sealed class AccountDatabaseMigrationToVersion42 : AccountDatabaseMigrationBase {
        public AccountDatabaseMigrationToVersion42(AccountDatabaseMigrationToVersion41 migrationToVersion41) : base(migrationToVersion41) { }

        protected override void MigrateImpl(SQLiteConnection database) {
            database.ConvertTableEntity<V30Entities.UserSettings, V42Entities.UserSettings>((old, @new) => {
                @new.LeftHandedMode = false;
            });
        }
    }
}
