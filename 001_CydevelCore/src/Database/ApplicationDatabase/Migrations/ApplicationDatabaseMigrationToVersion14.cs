namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Schema step to version 14: no table of the application database changes its layout here,
    /// so the step only carries the version on from 13 and keeps the chain unbroken.
    /// </summary>
    public sealed class ApplicationDatabaseMigrationToVersion14 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion14(ApplicationDatabaseMigrationToVersion13 migrationToVersion13)
            : base(migrationToVersion13)
        {
        }
    }
}
