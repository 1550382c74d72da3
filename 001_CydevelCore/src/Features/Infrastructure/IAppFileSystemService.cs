/*
 * Supplies the app's storage locations as directory objects, along with the file that holds fiscal
 * settings.
 */
using System.IO;

namespace Cydevel.Core.Features.Infrastructure
{
    public interface IAppFileSystemService
    {
        DirectoryInfo FilesFolder { get; }

        DirectoryInfo CacheFolder { get; }

        DirectoryInfo ImageCacheFolder { get; }

        DirectoryInfo DatabaseFolder { get; }

        DirectoryInfo CommonFilesFolder { get; }

        FileInfo FiscalSettingsFilePath { get; }
    }
}
