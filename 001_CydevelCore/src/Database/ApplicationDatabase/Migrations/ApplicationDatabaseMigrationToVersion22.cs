namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Schema step to version 22: no table of the application database changes its layout here,
    /// so the step only carries the version on from 21 and keeps the chain unbroken.
    /// </summary>
    public sealed class ApplicationDatabaseMigrationToVersion22 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion22(ApplicationDatabaseMigrationToVersion21 migrationToVersion21)
            : base(migrationToVersion21)
        {
        }
    }
}
