namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Schema step to version 33: no table of the application database changes its layout here,
    /// so the step only carries the version on from 32 and keeps the chain unbroken.
    /// </summary>
    public sealed class ApplicationDatabaseMigrationToVersion33 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion33(ApplicationDatabaseMigrationToVersion32 migrationToVersion32)
            : base(migrationToVersion32)
        {
        }
    }
}
