namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Schema step to version 20: no table of the application database changes its layout here,
    /// so the step only carries the version on from 19 and keeps the chain unbroken.
    /// </summary>
    public sealed class ApplicationDatabaseMigrationToVersion20 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion20(ApplicationDatabaseMigrationToVersion19 migrationToVersion19)
            : base(migrationToVersion19)
        {
        }
    }
}
