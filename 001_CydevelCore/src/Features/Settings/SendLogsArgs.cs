using System;
using System.IO;

namespace Cydevel.Core.Features.Settings
{
    /// <summary>
    /// Request to send feedback together with the application's logs.
    /// </summary>
    public sealed class SendLogsArgs : EventArgs
    {
        public SendLogsArgs(DirectoryInfo logsFolder)
        {
            LogsFolder = logsFolder ?? throw new ArgumentNullException(nameof(logsFolder));
        }

        /// <summary>
        /// The folder whose files go with the feedback.
        /// </summary>
        public DirectoryInfo LogsFolder { get; }
    }
}
