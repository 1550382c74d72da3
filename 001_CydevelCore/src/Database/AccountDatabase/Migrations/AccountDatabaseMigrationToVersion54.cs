using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.AccountDatabase.Migrations {
    /// <summary>
    /// Schema step to version 54: the left-handed mode leaves the user settings; the other columns
    /// are kept.
    /// </summary>
    internal sealed class AccountDatabaseMigrationToVersion54 : AccountDatabaseMigrationBase {
        public AccountDatabaseMigrationToVersion54(AccountDatabaseMigrationToVersion53 migrationToVersion53) : base(migrationToVersion53) { }

        protected override void MigrateImpl(SQLiteConnection database) {
            // Only LeftHandedMode is gone; the selected price lists are kept.
            database.ConvertTableEntity<V52Entities.UserSettings, V54Entities.UserSettings>((old, @new) => {
                @new.SelectedPriceLists = old.SelectedPriceLists;
            });
        }
    }
}
