// Stand-in for the maker's Database.Mobile library (Database.Mobile.IMigration<T>).
namespace Database.Mobile
{
    /// <summary>
    /// One step of a database's upgrade chain, leading to Version.
    /// </summary>
    public interface IMigration<in TConnection>
    {
        /// <summary>
        /// The schema version the database has after this step.
        /// </summary>
        int Version { get; }

        /// <summary>
        /// Brings a database of currentVersion up to Version, running the earlier steps first;
        /// a database at Version or above is left as it is.
        /// </summary>
        void Migrate(TConnection connection, int currentVersion);
    }
}
