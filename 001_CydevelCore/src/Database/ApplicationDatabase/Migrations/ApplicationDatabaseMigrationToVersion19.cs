namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Schema step to version 19: no table of the application database changes its layout here,
    /// so the step only carries the version on from 18 and keeps the chain unbroken.
    /// </summary>
    public sealed class ApplicationDatabaseMigrationToVersion19 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion19(ApplicationDatabaseMigrationToVersion18 migrationToVersion18)
            : base(migrationToVersion18)
        {
        }
    }
}
