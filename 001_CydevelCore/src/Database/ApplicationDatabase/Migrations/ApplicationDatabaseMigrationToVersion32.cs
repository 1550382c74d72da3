namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Schema step to version 32: no table of the application database changes its layout here,
    /// so the step only carries the version on from 31. It stays open for a platform step (the
    /// WPF part's) that refills the version 31 settings row from its own fiscal store before
    /// calling this one.
    /// </summary>
    public class ApplicationDatabaseMigrationToVersion32 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion32(ApplicationDatabaseMigrationToVersion31 migrationToVersion31)
            : base(migrationToVersion31)
        {
        }
    }
}
