// Stand-in for the maker's Database.Mobile.Sqlite library (Database.Mobile.Sqlite.SQLiteMigration).
using System;
using SQLite.Net;

namespace Database.Mobile.Sqlite
{
    /// <summary>
    /// One upgrade step, built on the step before it. The step leads to the version its type's
    /// name ends with; it runs in its own transaction, which also stores that version, so a step
    /// that throws leaves the database at the version before it.
    /// </summary>
    public abstract class SQLiteMigration : IMigration<SQLiteConnectionWithLock>
    {
        private readonly IMigration<SQLiteConnectionWithLock> _prevMigration;

        /// <summary>
        /// The first step of a chain has no step before it and passes null.
        /// </summary>
        protected SQLiteMigration(IMigration<SQLiteConnectionWithLock> prevMigration)
        {
            _prevMigration = prevMigration;
            Version = MigrationVersion.Of(GetType());
        }

        public int Version { get; }

        public void Migrate(SQLiteConnectionWithLock connection, int currentVersion)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));
            if (currentVersion >= Version)
                return;
            using (connection.Lock())
            {
                _prevMigration?.Migrate(connection, currentVersion);
                connection.RunInTransaction(() =>
                {
                    MigrateImpl(connection);
                    DatabaseVersionStore.Write(connection, Version);
                });
            }
        }

        /// <summary>
        /// The changes of this step. A step that changes no table (it only marks the version)
        /// has nothing to override.
        /// </summary>
        protected virtual void MigrateImpl(SQLiteConnection database)
        {
        }
    }
}
