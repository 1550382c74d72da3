namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Schema step to version 25: no table of the application database changes its layout here,
    /// so the step only carries the version on from 24 and keeps the chain unbroken.
    /// </summary>
    public sealed class ApplicationDatabaseMigrationToVersion25 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion25(ApplicationDatabaseMigrationToVersion24 migrationToVersion24)
            : base(migrationToVersion24)
        {
        }
    }
}
