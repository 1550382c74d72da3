/*
 * Sends HTTP requests through HttpClient and turns the replies and send failures into a
 * Response<T>. MakeRequest builds the URI from a base URL, a resource path and two query maps, and
 * chooses one kind of body: form-encoded, multipart with files, or JSON. It then sends the request
 * and tries to deserialize the reply text into T, whatever the status. The two overrides supply
 * the tenant URL and a new client with a 100-second timeout for each call. HandleRequestException
 * maps exceptions to status codes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Cydevel.Core.Helpers;

namespace Cydevel.Core.Api.Cydevel.Rest
{
    public sealed class RestSharpApplicationRestApi : ApplicationRestApi
    {
        public RestSharpApplicationRestApi(Features.Infrastructure.IAppDeviceService appDeviceService, Features.Infrastructure.IAppVersionService appVersionService) : base(appDeviceService, appVersionService)
        {
        }

        /// <summary>
        /// createClient is called once per request, and the client it returns is disposed
        /// afterwards. A null or empty map, array or body adds nothing to the request.
        /// </summary>
        public static async Task<Response<T>> MakeRequest<T>(Func<HttpClient> createClient, string url, string resourceUrl, Method method, IDictionary<string, string> headers = null, IDictionary<string, string> query = null, object body = null, (string, string)[] files = null, IDictionary<string, string> urlEncodedBody = null, IDictionary<string, string[]> arrayQuery = null)
        {
            var uriBuilder = new UriBuilder(url);
            if (resourceUrl.StartsWith("/"))
                resourceUrl = resourceUrl.Remove(0, 1);
            uriBuilder.Path += resourceUrl;
            var queryString = "";
            if (query != null && query.Count > 0)
            {
                var queryBuilder = new StringBuilder();
                // Keys and values are joined as given, with no encoding added here, so {a:1, b:2}
                // gives a=1&b=2.
                foreach (var q in query)
                {
                    if (queryBuilder.Length > 0)
                        queryBuilder.Append('&');
                    queryBuilder.Append(q.Key);
                    queryBuilder.Append('=');
                    queryBuilder.Append(q.Value);
                }

                queryString += queryBuilder.ToString();
            }


            if (arrayQuery != null && arrayQuery.Count > 0)
            {
                var queryBuilder = new StringBuilder();
                // A leading & joins the array part onto the plain part when both are present.
                if (query != null && query.Count > 0)
                    queryBuilder.Append('&');

                foreach (var q in arrayQuery)
                {
                    // The test is > 1 rather than > 0 so that the single leading & does not add a
                    // second separator. Tracing query {a:1} with arrayQuery {ids:[1,2], t:[x]}:
                    // the builder starts as "&", ids adds no separator, t adds one, and the result
                    // is a=1&ids=1&ids=2&t=x.
                    if (queryBuilder.Length > 1)
                        queryBuilder.Append('&');

                    var inner = new StringBuilder();

                    // Each value repeats the key, so ids [1, 2] becomes ids=1&ids=2.
                    foreach (var val in q.Value)
                    {
                        if (inner.Length > 0)
                            inner.Append('&');
                        inner.Append(q.Key);
                        inner.Append('=');
                        inner.Append(val);
                    }

                    queryBuilder.Append(inner.ToString());
                }
                queryString += queryBuilder.ToString();
            }

            // Setting Query replaces any query already present in url, including with an empty
            // string.
            uriBuilder.Query = queryString;

            var uri = uriBuilder.Uri;

            // The string form of method becomes the HTTP verb, so its values must spell valid
            // verbs such as GET or POST.
            using (var request = new HttpRequestMessage(new HttpMethod(String.Format("{0}", method)), uri))
            {
                // Every request asks for JSON. Caller headers are added afterwards and must be
                // request headers: HttpRequestHeaders.Add rejects content headers such as
                // Content-Type, and that throws before the try below.
                request.Headers.Accept.ParseAdd("application/json");
                if (headers != null)
                    foreach (var h in headers)
                        request.Headers.Add(h.Key, h.Value);

                // Only one kind of body is sent, and they are checked in this order: a
                // form-encoded body wins over files, and files win over a plain JSON body. An
                // empty form dictionary falls through to the other kinds.
                if (urlEncodedBody != null && urlEncodedBody.Count > 0)
                {
                    request.Content = new FormUrlEncodedContent(urlEncodedBody);
                }
                else if (files != null && files.Length > 0)
                {
                    var content = new MultipartFormDataContent();
                    // When there are files, the JSON body travels as one unnamed part of the
                    // multipart content.
                    if (body != null)
                    {
                        content.Add(new StringContent(body.JsonSerialize(), Encoding.UTF8, "application/json"));
                    }

                    foreach (var file in files)
                    {
                        // Item1 serves as both the form field name and the file name, and Item2 is
                        // the path on disk.
                        var name = file.Item1;
                        try
                        {
                            // A file that cannot be opened is skipped, and the request still goes
                            // out without it.
                            var filedata = new StreamContent(new FileStream(file.Item2, FileMode.Open));
                            filedata.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                            content.Add(filedata, name, name);
                        }
                        catch
                        {
                        }
                    }

                    // Reading the content buffers the whole multipart body, once every file is in
                    // it (buffered earlier, the parts added later would not be sent).
                    await content.ReadAsStringAsync();
                    request.Content = content;
                }
                else if (body != null)
                {
                    // Without files or form data, the body is serialized to JSON as UTF-8.
                    request.Content = new StringContent(body.JsonSerialize(), System.Text.Encoding.UTF8, "application/json");
                }

                try
                {
                    // The client lives only for this request, and both it and the response are
                    // disposed once the reply text has been read.
                    using (var client = createClient?.Invoke())
                    using (var response = await client.SendAsync(request).ConfigureAwait(false))
                    {
                        var responseText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        T result = default(T);
                        try
                        {
                            // Deserialization is also tried on error replies, so Body may hold a
                            // parsed error object. Text that does not fit T leaves Body as
                            // default(T).
                            result = responseText.JsonDeserialize<T>();
                        }
                        catch
                        {
                        }

                        // The HTTP status number is cast directly into DataPackageCode. On
                        // failure, Message carries the raw reply text, or the reason phrase when
                        // that text is blank. On success it carries only the reason phrase.
                        if (!response.IsSuccessStatusCode)
                        {
                            return new Response<T>
                            {
                                StatusCode = (DataPackageCode) response.StatusCode,
                                Message = String.IsNullOrWhiteSpace(responseText) ? response.ReasonPhrase : responseText,
                                Body = result
                            };
                        }

                        return new Response<T>
                        {
                            StatusCode = (DataPackageCode) response.StatusCode,
                            Message = response.ReasonPhrase,
                            Body = result
                        };
                    }
                }
                catch (Exception e)
                {
                    // Send failures and timeouts inside this try come back as a Response<T>
                    // instead of propagating.
                    return HandleRequestException<T>(e);
                }
            }
        }

        protected override Task<Response<T>> MakeJsonRequest<T>(string tenant, string resourceUrl, Method method,
            IDictionary<string, string> headers = null,
            IDictionary<string, string> query = null,
            object body = null, IDictionary<string, string[]> arrayQuery = null)
        {
            // No files and no form body are sent, and each call builds a new client with a
            // 100-second timeout.
            return MakeRequest<T>(
                () => new HttpClient {Timeout = TimeSpan.FromSeconds(100)}, GetUrl(tenant),
                resourceUrl, method, headers, query, body, null, null, arrayQuery);
        }

        protected override Task<Response<T>> MakeUrlEncodedRequest<T>(string tenant, string resourceUrl, Method method,
            IDictionary<string, string> headers = null, IDictionary<string, string> body = null)
        {
            // The dictionary body is sent form-encoded, with no query and no JSON body. If the
            // dictionary is empty, no content is sent at all.
            return MakeRequest<T>(
                () => new HttpClient {Timeout = TimeSpan.FromSeconds(100)}, GetUrl(tenant),
                resourceUrl, method, headers, null, null, null, body);
        }

        /// <summary>
        /// Maps an exception to a Response&lt;T&gt; that has no Body; a null exception throws
        /// ArgumentNullException.
        /// </summary>
        public static Response<T> HandleRequestException<T>(Exception exception)
        {
            if (exception == null)
                throw new ArgumentNullException(nameof(exception));

            switch (exception)
            {
                case WebException webException:
                {
                    // A WebException that carries an HTTP response keeps its status and
                    // description. One without a response counts as host unavailable.
                    if (webException.Response is HttpWebResponse httpResponse)
                        return new Response<T>
                        {
                            StatusCode = (DataPackageCode) httpResponse.StatusCode,
                            Message = httpResponse.StatusDescription
                        };

                    return new Response<T>
                    {
                        StatusCode = DataPackageCode.RequestedHostUnavailable,
                        Message = webException.Message
                    };
                }
                // HttpClient reports DNS and connection failures as HttpRequestException.
                case HttpRequestException _:
                    return new Response<T>
                    {
                        StatusCode = DataPackageCode.RequestedHostUnavailable,
                        Message = exception.Message
                    };
                // HttpClient reports its own timeout as TaskCanceledException, so this case
                // returns RequestTimeout.
                case TaskCanceledException _:
                    return new Response<T>
                    {
                        StatusCode = DataPackageCode.RequestTimeout,
                        Message = exception.Message
                    };
                // Any other exception is reported as NotAcceptable, with its message.
                default:
                    return new Response<T>
                    {
                        StatusCode = DataPackageCode.NotAcceptable,
                        Message = exception.Message
                    };
            }
        }
    }
}
