namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Schema step to version 11, the first step of the chain: it is built on no earlier step.
    /// No table kept in the base changes its layout here, so the step only carries the version
    /// (a file without settings counts as version 2).
    /// </summary>
    public sealed class ApplicationDatabaseMigrationToVersion11 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion11()
            : base(null)
        {
        }
    }
}
