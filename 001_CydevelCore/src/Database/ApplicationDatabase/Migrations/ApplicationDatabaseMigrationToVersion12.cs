namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Schema step to version 12: no table of the application database changes its layout here,
    /// so the step only carries the version on from 11 and keeps the chain unbroken.
    /// </summary>
    public sealed class ApplicationDatabaseMigrationToVersion12 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion12(ApplicationDatabaseMigrationToVersion11 migrationToVersion11)
            : base(migrationToVersion11)
        {
        }
    }
}
