// Stand-in for the shop's cloud server: command-line start (`dotnet run --project stubs/CydevelServer -- --urls http://127.0.0.1:5080`).
using System;
using System.Linq;
using Microsoft.Extensions.Hosting;

namespace CydevelServer
{
    public static class Program
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        public static void Main(string[] args)
        {
            var url = DefaultUrl;
            string seedPath = null;
            for (var i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--urls")
                    url = args[i + 1];
                else if (args[i] == "--seed")
                    seedPath = args[i + 1];
            }

            // Only loopback addresses are served, whatever --urls asks for.
            var uri = new Uri(url.Split(';').First());
            url = $"{uri.Scheme}://127.0.0.1:{uri.Port}";

            var app = CydevelServerHost.Start(url, seedPath);
            Console.WriteLine($"CydevelServer listening on {url}{CydevelServerHost.ApiPrefix}/ (tenant URL: {url})");
            app.WaitForShutdown();
        }
    }
}
