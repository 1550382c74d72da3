namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Schema step to version 24: no table of the application database changes its layout here,
    /// so the step only carries the version on from 23 and keeps the chain unbroken.
    /// </summary>
    public sealed class ApplicationDatabaseMigrationToVersion24 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion24(ApplicationDatabaseMigrationToVersion23 migrationToVersion23)
            : base(migrationToVersion23)
        {
        }
    }
}
