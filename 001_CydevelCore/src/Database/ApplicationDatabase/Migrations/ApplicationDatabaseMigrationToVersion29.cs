namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Schema step to version 29: no table of the application database changes its layout here,
    /// so the step only carries the version on from 28 and keeps the chain unbroken.
    /// </summary>
    public sealed class ApplicationDatabaseMigrationToVersion29 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion29(ApplicationDatabaseMigrationToVersion28 migrationToVersion28)
            : base(migrationToVersion28)
        {
        }
    }
}
