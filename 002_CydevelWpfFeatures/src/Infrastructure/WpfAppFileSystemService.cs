/*
 * Supplies the app's folders under the local application data and user profile folders. Each
 * folder is created on first access through Lazy and then kept for the service's lifetime. The
 * settings file path is built from the common folder.
 */
using System;
using System.IO;
using Cydevel.Core.Features.Infrastructure;

namespace Cydevel.Wpf.Features.Infrastructure
{
    internal sealed class WpfAppFileSystemService : IAppFileSystemService
    {
        private readonly Lazy<DirectoryInfo> _filesFolder;
        private readonly Lazy<DirectoryInfo> _databaseFolder;
        private readonly Lazy<DirectoryInfo> _commonFilesFolder;
        private readonly Lazy<DirectoryInfo> _cacheFolder;
        private readonly Lazy<DirectoryInfo> _imageCacheFolder;

        public WpfAppFileSystemService()
        {
            _filesFolder = new Lazy<DirectoryInfo>(() => Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"Cydevel")));
            // The database folder is the very same directory as the files folder, so reading
            // either creates it.
            _databaseFolder = new Lazy<DirectoryInfo>(() => _filesFolder.Value);
            // This folder lives under the user profile rather than application data, so it sits
            // apart from the files and caches.
            _commonFilesFolder = new Lazy<DirectoryInfo>(() => Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Cydevel")));
            _cacheFolder = new Lazy<DirectoryInfo>(() => Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Cydevel", "CydevelCache")));
            _imageCacheFolder = new Lazy<DirectoryInfo>(() => Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Cydevel", "CydevelImageCache")));
        }

        public DirectoryInfo FilesFolder => _filesFolder.Value;

        public DirectoryInfo CacheFolder => _cacheFolder.Value;

        public DirectoryInfo ImageCacheFolder => _imageCacheFolder.Value;

        public DirectoryInfo DatabaseFolder => _databaseFolder.Value;
        public DirectoryInfo CommonFilesFolder => _commonFilesFolder.Value;
        /// <summary>
        /// A new FileInfo is built on each read. Only the folder is created; the file itself is
        /// not.
        /// </summary>
        public FileInfo FiscalSettingsFilePath => new(Path.Combine(CommonFilesFolder.FullName, "FiscalSettings"));
    }
}
