using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Helpers;
using Cydevel.Core.Resources.Strings;
using MimeKit;

namespace Cydevel.Core.Features.Settings
{
    /// <summary>
    /// Sends feedback through the desktop's mail program: the user's message, the contact phone
    /// and the program's log files go into an unsent e-mail message, written to the cache folder
    /// and opened with the program the platform opens such files with.
    /// </summary>
    internal sealed class FeedbackService : IFeedbackService
    {
        private readonly IAppFileSystemService _appFileSystemService;
        private readonly IAppVersionService _appVersionService;
        private readonly IFileService _fileService;

        public FeedbackService(IAppFileSystemService appFileSystemService, IAppVersionService appVersionService, IFileService fileService)
        {
            _appFileSystemService = appFileSystemService ?? throw new ArgumentNullException(nameof(appFileSystemService));
            _appVersionService = appVersionService ?? throw new ArgumentNullException(nameof(appVersionService));
            _fileService = fileService ?? throw new ArgumentNullException(nameof(fileService));
        }

        public Task<Result> Send(string userMessage, string phoneNumber) => Task.Run(() =>
        {
            try
            {
                var body = new BodyBuilder
                {
                    TextBody = userMessage + Environment.NewLine + Environment.NewLine +
                               phoneNumber + Environment.NewLine + _appVersionService.Version
                };

                // The log files (rolled ones included) are still open for writing by the logger,
                // so they are read with write sharing.
                var logName = Path.GetFileNameWithoutExtension(Logger.LogFileName);
                foreach (var log in _appFileSystemService.CommonFilesFolder.GetFiles()
                             .Where(t => t.Name.StartsWith(logName) || t.Name == Logger.ErrorsFileName))
                {
                    using (var stream = new FileStream(log.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    using (var copy = new MemoryStream())
                    {
                        stream.CopyTo(copy);
                        body.Attachments.Add(log.Name, copy.ToArray());
                    }
                }

                var message = new MimeMessage { Subject = CommonResources.message_to_support, Body = body.ToMessageBody() };
                // Mail programs open a message marked unsent as a draft, ready to be sent.
                message.Headers.Add("X-Unsent", "1");

                var path = Path.Combine(_appFileSystemService.CacheFolder.FullName, $"feedback-{DateTime.Now:yyyyMMdd-HHmmss}.eml");
                message.WriteTo(path);
                _fileService.OpenFile(path);
                return Result.Ok();
            }
            catch (Exception e)
            {
                return Result.Fail(e.Message);
            }
        });
    }
}
