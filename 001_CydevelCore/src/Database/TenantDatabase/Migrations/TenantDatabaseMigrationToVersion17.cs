/*
 * Adds version 17 to the tenant database migration chain by passing the version 16 migration to
 * the base class; it overrides no migration logic of its own.
 */
using Database.Mobile.Sqlite;

namespace Cydevel.Core.Database.TenantDatabase.Migrations
{
    internal sealed class TenantDatabaseMigrationToVersion17 : TenantDatabaseMigrationBase
    {
        public TenantDatabaseMigrationToVersion17(TenantDatabaseMigrationToVersion16 migrationToVersion16)
            : base(migrationToVersion16)
        {
        }
    }
}
