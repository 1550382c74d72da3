namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Schema step to version 34: no table of the application database changes its layout here,
    /// so the step only carries the version on from 33 and keeps the chain unbroken.
    /// </summary>
    public sealed class ApplicationDatabaseMigrationToVersion34 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion34(ApplicationDatabaseMigrationToVersion33 migrationToVersion33)
            : base(migrationToVersion33)
        {
        }
    }
}
