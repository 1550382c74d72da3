using System.IO;
using System.IO.Compression;

namespace Cydevel.Wpf.Features.Helpers
{
    /// <summary>
    /// Extension class that contains helper methods for Zip archives
    /// Due to .Net limitations we missed the Overwrite argument while calling extract methods
    /// </summary>
    public static class ZipArchiveExtensions
    {
        /// <summary>
        /// Extracts an archive to a directory, and optionally overwrite files and directories.
        /// Overwriting files and directories is not atomic; if an error occurs,
        /// the destination directory could be in a state where only some of files and directories were updated. 
        /// </summary>
        /// <param name="archive">Archive that will be extracted.</param>
        /// <param name="destinationDirectoryName">The path to the directory to place the extracted files in. You can specify either a relative or an absolute path. An absolute path is required unless you are working with the current directory.</param>
        /// <param name="overwrite">A Boolean value that determines whether to allow overwriting of files and directories.</param>
        public static void ExtractToDirectory(this ZipArchive archive, string destinationDirectoryName, bool overwrite)
        {

            // simple case, just call the existing .Net built-in version
            if (!overwrite)
            {
                // Without overwrite, the built-in method throws if a target file already exists.
                archive.ExtractToDirectory(destinationDirectoryName);
                return;
            }

            // adapted from code in System.IO.Compression.ZipFileExtensions

            // ensures base directory ends in a path separator so we can
            // reliably use it for relative path comparison later to protect
            // against relative path injection
            var baseDirPath = Path.GetFullPath(Directory.CreateDirectory(destinationDirectoryName).FullName);
            // The trailing separator stops a sibling such as "dir2" from passing the prefix check
            // for "dir".
            if (!baseDirPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDirPath += Path.DirectorySeparatorChar;
            }

            foreach (var entry in archive.Entries)
            {
                var destinationPath = Path.GetFullPath(Path.Combine(baseDirPath, entry.FullName));

                // Safe path check taken from article below,
                // https://snyk.io/research/zip-slip-vulnerability#mitre16

                if (!destinationPath.StartsWith(baseDirPath, System.StringComparison.OrdinalIgnoreCase))
                {
                    throw new IOException("Trying to extract file outside of destination directory. See this link for more info: https://snyk.io/research/zip-slip-vulnerability");
                }

                // Entries whose name is empty are directory entries, so only the folder is
                // created.
                if (entry.Name == "")
                {
                    // Assuming Empty for Directory
                    Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                }
                else
                {
                    // call our overwrite version
                    Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                    entry.ExtractToFile(destinationPath, true);
                }
            }
        }
    }
}
