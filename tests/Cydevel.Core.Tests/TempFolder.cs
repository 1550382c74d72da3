/*
 * Creates a uniquely named folder in the temp path for a test to use, and deletes it with
 * everything inside on dispose.
 */
using System;
using System.IO;

namespace Cydevel.Core.Tests
{
    /// <summary>A fresh folder under the system's temporary folder, removed on dispose.</summary>
    public sealed class TempFolder : IDisposable
    {
        public TempFolder()
        {
            // The "N" format gives the GUID as 32 digits without hyphens, so each instance gets
            // its own folder.
            Path = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cydevel-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        public string Path { get; }

        public void Dispose()
        {
            try
            {
                // An IOException, such as one from a file still held open, is swallowed and the
                // folder is left behind; other exceptions still propagate.
                Directory.Delete(Path, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
