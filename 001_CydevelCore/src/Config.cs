using System;
using System.Collections.Generic;
using System.IO;
using Cydevel.Core.Features.Infrastructure;

namespace Cydevel.Core
{
    /// <summary>
    /// Program-wide switches and paths, read by the composition roots and view models.
    /// </summary>
    public static class Config
    {
        private const string _applicationDatabaseFileName = "applicationBase.db";

        /// <summary>
        /// Writes the log to files when on; read once when the application container is built.
        /// </summary>
        public static bool LoggingFeature { get; set; } = true;

        /// <summary>
        /// On an Evotor terminal, lets the Evotor sale screen take the payment.
        /// </summary>
        public static bool EvotorSaleActivityFeature { get; set; }

        /// <summary>
        /// How often the catalogue is synchronised with the server in the background.
        /// </summary>
        public static TimeSpan AutoSynchronizationPeriod { get; set; } = TimeSpan.FromMinutes(30);

        /// <summary>
        /// Two-digit prefixes of weight barcodes printed by scales, by tenant. A tenant with no
        /// entry has no weight barcodes, so every code it scans is read as a regular one.
        /// </summary>
        public static IDictionary<string, int[]> WeightBarcodePrefixes { get; } = new Dictionary<string, int[]>();

        public static string GetDatabasePath(string databaseFolder, string databaseFileName)
        {
            return Path.Combine(databaseFolder, databaseFileName);
        }

        public static string GetApplicationDatabasePath(IAppFileSystemService appFileSystemService)
        {
            return GetDatabasePath(appFileSystemService.DatabaseFolder.FullName, _applicationDatabaseFileName);
        }
    }
}
