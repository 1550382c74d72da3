namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Schema step to version 35: no table of the application database changes its layout here,
    /// so the step only carries the version on from 34 and keeps the chain unbroken.
    /// </summary>
    public sealed class ApplicationDatabaseMigrationToVersion35 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion35(ApplicationDatabaseMigrationToVersion34 migrationToVersion34)
            : base(migrationToVersion34)
        {
        }
    }
}
