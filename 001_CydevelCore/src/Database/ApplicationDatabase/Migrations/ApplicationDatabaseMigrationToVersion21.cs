namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Schema step to version 21: no table of the application database changes its layout here,
    /// so the step only carries the version on from 20 and keeps the chain unbroken.
    /// </summary>
    public sealed class ApplicationDatabaseMigrationToVersion21 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion21(ApplicationDatabaseMigrationToVersion20 migrationToVersion20)
            : base(migrationToVersion20)
        {
        }
    }
}
