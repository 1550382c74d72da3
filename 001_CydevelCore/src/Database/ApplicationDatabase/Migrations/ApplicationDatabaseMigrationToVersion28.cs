namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Schema step to version 28: no table of the application database changes its layout here,
    /// so the step only carries the version on from 27 and keeps the chain unbroken.
    /// </summary>
    public sealed class ApplicationDatabaseMigrationToVersion28 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion28(ApplicationDatabaseMigrationToVersion27 migrationToVersion27)
            : base(migrationToVersion27)
        {
        }
    }
}
