namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Schema step to version 26: no table of the application database changes its layout here,
    /// so the step only carries the version on from 25 and keeps the chain unbroken.
    /// </summary>
    public sealed class ApplicationDatabaseMigrationToVersion26 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion26(ApplicationDatabaseMigrationToVersion25 migrationToVersion25)
            : base(migrationToVersion25)
        {
        }
    }
}
