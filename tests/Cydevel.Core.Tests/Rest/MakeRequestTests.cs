/*
 * Runs RestSharpApplicationRestApi.MakeRequest against an HttpListener on a loopback port, so the
 * tests see the raw request sent and the Response built from the reply. Exchange begins waiting
 * for a connection and then sends the request. It reads the body, writes the status and answer,
 * closes the response, and only then awaits the request task. One test also aims at a port taken
 * from FreePort that nothing listens on, to observe a failed connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Cydevel.Core.Api;
using Cydevel.Core.Api.Cydevel.Rest;
using Xunit;

namespace Cydevel.Core.Tests.Rest
{
    /// <summary>
    /// What the client's request pipeline puts on the wire, seen by a loopback listener, and how
    /// it answers a failed request.
    /// </summary>
    public class MakeRequestTests
    {
        /// <summary>
        /// Binding to port 0 lets the OS pick an unused port. The listener is stopped before
        /// returning, so the caller can bind that number itself or, by leaving it unbound, get a
        /// refused connection.
        /// </summary>
        private static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        /// <summary>
        /// Sends one request to a listener that answers with the status and JSON given, and returns
        /// the response with what the listener received (method, path and query, content type,
        /// body).
        /// </summary>
        private static async Task<(Response<Dictionary<string, int>> Response, string Method, string Url, string ContentType, string Body)> Exchange(
            int status, string answer, Method method, IDictionary<string, string> query = null, object body = null,
            (string, string)[] files = null, IDictionary<string, string> urlEncodedBody = null, IDictionary<string, string[]> arrayQuery = null)
        {
            var port = FreePort();
            using (var listener = new HttpListener())
            {
                // HttpListener prefixes must end with a slash. The request's base URL uses the
                // same host and port.
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                // Waiting for the context starts before MakeRequest is called.
                var received = listener.GetContextAsync();
                // The client factory, base URL, "/goods" path, method and one X-Test header are
                // fixed here. The other arguments pass through, so each test picks the query,
                // body, files, form or array query.
                var sent = RestSharpApplicationRestApi.MakeRequest<Dictionary<string, int>>(() => new HttpClient(),
                    $"http://127.0.0.1:{port}/api/v1/", "/goods", method, new Dictionary<string, string> { ["X-Test"] = "1" },
                    query, body, files, urlEncodedBody, arrayQuery);
                // The 30-second bound makes a request that never arrives fail the test instead of
                // hanging it.
                var context = await received.WaitAsync(TimeSpan.FromSeconds(30));
                string text;
                // The whole request body is read before any answer is written.
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    text = await reader.ReadToEndAsync();
                var request = (context.Request.HttpMethod, context.Request.RawUrl, context.Request.ContentType, text);
                context.Response.StatusCode = status;
                var bytes = Encoding.UTF8.GetBytes(answer);
                await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                context.Response.Close();
                // The request task is awaited only after the response is closed, because
                // MakeRequest cannot finish before the listener answers.
                return (await sent, request.HttpMethod, request.RawUrl, request.ContentType, request.text);
            }
        }

        [Fact]
        public async Task QueryAndArrayQueryGoIntoTheUrlAndTheAnswerIsRead()
        {
            var (response, method, url, _, _) = await Exchange(200, "{\"count\":3}", Method.GET,
                new Dictionary<string, string> { ["page"] = "2", ["lastSync"] = Uri.EscapeDataString("2026-01-02T03:04:05.0000000+03:00") },
                arrayQuery: new Dictionary<string, string[]> { ["ids"] = new[] { "a", "b" }, ["stores"] = new[] { "s" } });

            Assert.Equal("GET", method);
            // Query values go out as given (lastSync was escaped by the caller, hence %3A and
            // %2B). Array entries follow, each value repeated under its key: ids=a&ids=b.
            Assert.Equal("/api/v1/goods?page=2&lastSync=2026-01-02T03%3A04%3A05.0000000%2B03%3A00&ids=a&ids=b&stores=s", url);
            Assert.Equal((DataPackageCode.Ok, 3), (response.StatusCode, response.Body["count"]));

            var (_, _, arrayOnly, _, _) = await Exchange(200, "{}", Method.GET,
                arrayQuery: new Dictionary<string, string[]> { ["ids"] = new[] { "a" }, ["stores"] = new[] { "s", "t" } });
            // With no plain query, the URL starts directly with the array entries.
            Assert.Equal("/api/v1/goods?ids=a&stores=s&stores=t", arrayOnly);
        }

        [Fact]
        public async Task FilesGoAsMultipartPartsWithTheJsonBody()
        {
            using (var folder = new TempFolder())
            {
                var first = Path.Combine(folder.Path, "invoice.txt");
                var second = Path.Combine(folder.Path, "photo.txt");
                File.WriteAllText(first, "first file");
                File.WriteAllText(second, "second file");

                // The third path does not exist. The check on missing.txt shows that such an entry
                // is left out of the multipart body.
                var (response, method, _, contentType, body) = await Exchange(201, "{}", Method.POST, body: new { Comment = "two files" },
                    files: new[] { ("invoice.txt", first), ("photo.txt", second), ("missing.txt", Path.Combine(folder.Path, "missing.txt")) });

                Assert.Equal((DataPackageCode.Created, "POST"), (response.StatusCode, method));
                Assert.StartsWith("multipart/form-data", contentType);
                Assert.Contains("\"Comment\":\"two files\"", body);
                // Each part's name and filename both come from the first element of its file
                // tuple.
                Assert.Contains("name=invoice.txt; filename=invoice.txt", body);
                Assert.Contains("first file", body);
                Assert.Contains("name=photo.txt; filename=photo.txt", body);
                Assert.Contains("second file", body);
                Assert.DoesNotContain("missing.txt", body);
            }
        }

        [Fact]
        public async Task UrlEncodedBodyIsSentAsAForm()
        {
            // Ignored = true never reaches the listener, since the body must equal the form
            // exactly: the form takes the place of the JSON body.
            var (_, method, _, contentType, body) = await Exchange(200, "{}", Method.POST, body: new { Ignored = true },
                urlEncodedBody: new Dictionary<string, string> { ["grant_type"] = "password", ["username"] = "anna@shop.example", ["password"] = "a b&c" });

            Assert.Equal(("POST", "application/x-www-form-urlencoded"), (method, contentType));
            // Form encoding turns @ into %40, the space into + and & into %26.
            Assert.Equal("grant_type=password&username=anna%40shop.example&password=a+b%26c", body);
        }

        [Fact]
        public async Task FailedRequestsComeBackAsResponsesWithAStatus()
        {
            var (notFound, _, _, _, _) = await Exchange(404, "{\"count\":0}", Method.DELETE);
            // A 404 comes back as a Response, not an exception: IsSuccess is false, Message holds
            // the raw answer text, and the body is still parsed (count 0).
            Assert.Equal((DataPackageCode.NotFound, false, "{\"count\":0}", 0), (notFound.StatusCode, notFound.IsSuccess, notFound.Message, notFound.Body["count"]));

            // Nothing listens on the port FreePort returns, so the connection fails. The result is
            // mapped to RequestedHostUnavailable with a non-empty message.
            var refused = await RestSharpApplicationRestApi.MakeRequest<Dictionary<string, int>>(() => new HttpClient(),
                $"http://127.0.0.1:{FreePort()}/api/v1/", "goods", Method.GET);
            Assert.False(refused.IsSuccess);
            Assert.Equal(DataPackageCode.RequestedHostUnavailable, refused.StatusCode);
            Assert.False(string.IsNullOrWhiteSpace(refused.Message));
        }
    }
}
