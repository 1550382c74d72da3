namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Schema step to version 13: no table of the application database changes its layout here,
    /// so the step only carries the version on from 12 and keeps the chain unbroken.
    /// </summary>
    public sealed class ApplicationDatabaseMigrationToVersion13 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion13(ApplicationDatabaseMigrationToVersion12 migrationToVersion12)
            : base(migrationToVersion12)
        {
        }
    }
}
