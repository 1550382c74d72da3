/*
 * Concrete logger that bridges Serilog into Microsoft.Extensions.Logging for the base Logger. On
 * first use it configures Serilog's debug and rolling file sinks and returns a Microsoft logger
 * named Cydevel that is backed by them.
 */
using Cydevel.Core.Features.Infrastructure;
using Serilog;
using Serilog.Extensions.Logging;
using System.IO;
using Microsoft.Extensions.Logging;

namespace Cydevel.Core.Features.Analytics
{
    internal sealed class SerilogLogger : Logger
    {
        public SerilogLogger(IAppFileSystemService appFileSystemService) : base(appFileSystemService)
        {
        }

        protected override Microsoft.Extensions.Logging.ILogger CreateLogger(string logFilePath)
        {
            // Reassigns the global Serilog.Log.Logger with the same sinks as the base constructor,
            // replacing the instance set there when the first entry is logged.
            Serilog.Log.Logger = new LoggerConfiguration().Enrich.FromLogContext().WriteTo
                                                  .Debug(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}").WriteTo
                                                  .File(path: logFilePath,
                                                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                                                        fileSizeLimitBytes: 1048576, rollOnFileSizeLimit: true, retainedFileCountLimit: 15)
                                                  .CreateLogger();

            var logerFactory = new LoggerFactory();
            // Passing true lets the factory dispose the Serilog logger when the factory itself is
            // disposed.
            logerFactory.AddSerilog(Serilog.Log.Logger, true);
            return logerFactory.CreateLogger("Cydevel");
        }
    }
}
