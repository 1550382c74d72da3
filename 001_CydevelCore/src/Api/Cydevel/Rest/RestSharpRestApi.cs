/*
 * Implements RestApi's JSON request hook by forwarding to RestSharpApplicationRestApi.MakeRequest.
 * It passes the instance's Url, a new HttpClient with a 100-second timeout for each call, and any
 * files for a multipart upload. The form-encoded body argument is always null here, so no
 * form-encoded body is ever sent.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Login;

namespace Cydevel.Core.Api.Cydevel.Rest
{
    public sealed class RestSharpRestApi : RestApi
    {
        public RestSharpRestApi(IApplicationRestApi applicationRestApi, AccountContext accountContext, ILogger logger) : base(
            applicationRestApi, accountContext, logger)
        {
        }
        
        protected override Task<Response<T>> MakeJsonRequest<T>(string resourceUrl, Method method,
            IDictionary<string, string> headers = null,
            IDictionary<string, string> query = null,
            object body = null,
            (string, string)[] files = null, IDictionary<string, string[]> arrayQuery = null)
        {
            return RestSharpApplicationRestApi.MakeRequest<T>(
                () => new HttpClient {Timeout = System.TimeSpan.FromSeconds(100)}, Url,
                resourceUrl, method, headers, query, body, files, null, arrayQuery);
        }
    }
}
