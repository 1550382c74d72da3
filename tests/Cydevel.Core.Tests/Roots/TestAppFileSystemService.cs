/*
 * Lays out the program's storage under one root folder given by the caller. The constructor
 * creates the files, cache, images, databases and common subfolders. It points the fiscal settings
 * at fiscal.json in the root, a file it does not create.
 */
using System.IO;
using Cydevel.Core.Features.Infrastructure;

namespace Cydevel.Core.Tests.Roots
{
    /// <summary>Plain file system service writing under one temporary folder.</summary>
    public sealed class TestAppFileSystemService : IAppFileSystemService
    {
        public TestAppFileSystemService(string root)
        {
            // Directory.CreateDirectory also succeeds when the folder already exists, so a root
            // can be reused.
            FilesFolder = Directory.CreateDirectory(Path.Combine(root, "files"));
            CacheFolder = Directory.CreateDirectory(Path.Combine(root, "cache"));
            ImageCacheFolder = Directory.CreateDirectory(Path.Combine(root, "images"));
            DatabaseFolder = Directory.CreateDirectory(Path.Combine(root, "databases"));
            CommonFilesFolder = Directory.CreateDirectory(Path.Combine(root, "common"));
            FiscalSettingsFilePath = new FileInfo(Path.Combine(root, "fiscal.json"));
        }

        public DirectoryInfo FilesFolder { get; }

        public DirectoryInfo CacheFolder { get; }

        public DirectoryInfo ImageCacheFolder { get; }

        public DirectoryInfo DatabaseFolder { get; }

        public DirectoryInfo CommonFilesFolder { get; }

        public FileInfo FiscalSettingsFilePath { get; }
    }
}
