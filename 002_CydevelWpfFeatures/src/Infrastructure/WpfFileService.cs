using System;
using System.Diagnostics;
using Cydevel.Core.Features.Infrastructure;

namespace Cydevel.Wpf.Features.Infrastructure
{
    /// <summary>
    /// Opens files with the program Windows has for their type.
    /// </summary>
    internal sealed class WpfFileService : IFileService
    {
        public void OpenFile(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException(nameof(path));
            }

            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
    }
}
