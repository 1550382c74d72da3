namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Schema step to version 23: no table of the application database changes its layout here,
    /// so the step only carries the version on from 22 and keeps the chain unbroken.
    /// </summary>
    public sealed class ApplicationDatabaseMigrationToVersion23 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion23(ApplicationDatabaseMigrationToVersion22 migrationToVersion22)
            : base(migrationToVersion22)
        {
        }
    }
}
