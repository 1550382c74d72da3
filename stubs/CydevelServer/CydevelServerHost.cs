// Stand-in for the shop's cloud server: builds and starts the web app (also used by tests in-process).
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace CydevelServer
{
    /// <summary>
    /// Starts the server on a loopback URL. Tests pass "http://127.0.0.1:0" to get a free port
    /// and read it back with <see cref="BaseUrl"/>; that URL is the tenant the client signs in to.
    /// </summary>
    public static class CydevelServerHost
    {
        public const string ApiPrefix = "/api/v1";

        public static WebApplication Start(string url, string seedPath = null)
        {
            var app = Build(url, seedPath);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        public static WebApplication Build(string url, string seedPath = null)
            => Build(url, ServerStore.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json")));

        /// <summary>
        /// The server back up at <paramref name="url"/> after an outage, with what it held before.
        /// </summary>
        public static WebApplication Start(string url, ServerStore store)
        {
            var app = Build(url, store);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        private static WebApplication Build(string url, ServerStore store)
        {
            if (url == null) throw new ArgumentNullException(nameof(url));

            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
            {
                ContentRootPath = AppContext.BaseDirectory,
                ApplicationName = typeof(CydevelServerHost).Assembly.GetName().Name
            });
            builder.WebHost.UseKestrel().UseUrls(url);
            builder.Logging.ClearProviders();
            builder.Logging.AddSimpleConsole().SetMinimumLevel(LogLevel.Warning);
            builder.Services.AddSingleton(store);

            var app = builder.Build();
            app.Use((context, next) => Authorize(context, next, store));
            Routes.Map(app, store);
            return app;
        }

        /// <summary>
        /// The address the server really listens on (with the port Kestrel chose for port 0).
        /// </summary>
        public static string BaseUrl(WebApplication app)
        {
            var addresses = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>();
            return (addresses?.Addresses.FirstOrDefault() ?? app.Urls.First()).TrimEnd('/');
        }

        public static ServerStore Store(WebApplication app)
        {
            return app.Services.GetRequiredService<ServerStore>();
        }

        /// <summary>
        /// Every route but the sign-in ones needs "Bearer {access_token}" in the client's
        /// authorization header (Authorization, or Cydevel-Authorization on Evotor devices).
        /// </summary>
        private static Task Authorize(HttpContext context, RequestDelegate next, ServerStore store)
        {
            var path = context.Request.Path.Value ?? string.Empty;
            if (!path.StartsWith(ApiPrefix + "/", StringComparison.OrdinalIgnoreCase))
                return Wire.Reply(context, Wire.NotFound, null, "Not found");

            var route = path.Substring(ApiPrefix.Length + 1).TrimEnd('/').ToLowerInvariant();
            if (route == "login" || route == "resetpasswordrequests" || route == "tenants/current")
                return next(context);

            var header = (string)context.Request.Headers["Authorization"];
            if (string.IsNullOrEmpty(header))
                header = context.Request.Headers["Cydevel-Authorization"];
            const string bearer = "Bearer ";
            string clientVersion = null;
            var user = header != null && header.StartsWith(bearer, StringComparison.OrdinalIgnoreCase)
                ? store.UserByAccessToken(header.Substring(bearer.Length).Trim(), out clientVersion)
                : null;
            if (user == null)
                return Wire.Reply(context, Wire.Unauthorized, null, "Unauthorized");

            context.Items[ServerStore.UserKey] = user;
            context.Items[ServerStore.ClientVersionKey] = clientVersion;
            return next(context);
        }
    }
}
