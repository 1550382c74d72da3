/*
 * Defines a base REST client for the platform API that builds tenant URLs, gets and refreshes
 * OAuth tokens, requests password resets and reads the current tenant. Subclasses supply the HTTP
 * transport through two abstract methods, one sending JSON bodies and one sending form-encoded
 * bodies. Token calls go through MakeOauthRequest, which adds a Basic authorization header built
 * from the API key computed once in the constructor. The other calls go through MakeRequest, which
 * unwraps a DataPackage and fills in its code and message from the HTTP response. Both paths
 * return a DataPackage, so callers read status the same way.
 */
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace Cydevel.Core.Api.Cydevel.Rest
{
    public abstract class ApplicationRestApi : IApplicationRestApi
    {
        private readonly IAppVersionService _appVersionService;
        private readonly IAppDeviceService _appDeviceService;

        protected ApplicationRestApi(IAppDeviceService appDeviceService, IAppVersionService appVersionService)
        {
            _appVersionService = appVersionService ?? throw new ArgumentNullException(nameof(appVersionService));
            _appDeviceService = appDeviceService ?? throw new ArgumentNullException(nameof(appDeviceService));
            // This runs after the null checks because GetApiKeyBase64 reads _appVersionService.
            // The key is computed once and does not follow later changes to the version or secret.
            ApiKeyBase64 = GetApiKeyBase64();
        }

        public string ApiKeyBase64 { get; }

        /// <summary>
        /// The name is evaluated on each access, so it follows the device type at the moment a
        /// token request is built. One device type gets a custom header name instead of the
        /// standard one.
        /// </summary>
        public string AuthorizationHeaderName => _appDeviceService.DeviceType == DeviceType.Evotor
                    ? "Cydevel-Authorization"
                    : "Authorization";

        protected abstract Task<Response<T>> MakeJsonRequest<T>(
                   string tenant,
                   string resourceUrl,
                   Method method,
                   IDictionary<string, string> headers = null,
                   IDictionary<string, string> query = null,
                   object body = null,
                   IDictionary<string, string[]> arrayQuery = null);

        protected abstract Task<Response<T>> MakeUrlEncodedRequest<T>(
                    string tenant,
                    string resourceUrl,
                    Method method,
                    IDictionary<string, string> headers = null,
                    IDictionary<string, string> body = null);

        /// <summary>
        /// A tenant flagged as a custom URL is converted by GetTenantFromCustomUrl and used as the
        /// base. Any other tenant name becomes a subdomain of the fixed API host. Both forms end
        /// with the api/v1/ prefix that resource paths such as login are appended to.
        /// </summary>
        public static string GetUrl(string tenant)
        {
            return tenant.IsTenantCustomUrl()
                ? $"{tenant.GetTenantFromCustomUrl()}/api/v1/"
                : $"https://{tenant}.api-host.example/api/v1/";
        }

        public Task<DataPackage<DataPackageCode, Token>> EvotorLogin(string evotorUserUuid)
        {
            return Login("test", "demo.user@mail.example", "PASSWORD_PLACEHOLDER");
        }

        public async Task<DataPackage<DataPackageCode, Token>> Login(
                   string tenant,
                   string username,
                   string password)
        {
            const string uri = "login";

            var body = new Dictionary<string, string>
            {
                ["grant_type"] = "password",
                ["username"] = username,
                ["password"] = password
            };

            return await MakeOauthRequest(tenant, uri, body).ConfigureAwait(false);
        }

        public async Task<DataPackage<DataPackageCode, Token>> UpdateToken(
                    string tenant,
                    Token token)
        {
            // Only the token's RefreshToken is sent, using the refresh_token grant at the same
            // login resource as Login.
            if (token == null)
                throw new ArgumentNullException("Token");

            const string uri = "login";

            var body = new Dictionary<string, string>
            {
                ["grant_type"] = "refresh_token",
                ["refresh_token"] = token.RefreshToken
            };

            return await MakeOauthRequest(tenant, uri, body).ConfigureAwait(false);
        }

        public async Task<DataPackage<DataPackageCode>> ResetPassword(string tenant, string email)
        {
            if (email == null)
                throw new ArgumentNullException("email");

            const string uri = "resetpasswordrequests";
            // The anonymous object is passed as the JSON request body, with a single email
            // property.
            return await MakeRequest<DataPackage<DataPackageCode>>(tenant, uri, Method.POST, null, new { email }).ConfigureAwait(false);
        }

        public async Task<DataPackage<DataPackageCode, TenantModel>> GetTenantModel(string tenant)
        {
            const string uri = "tenants/current";
            return await MakeRequest<TenantModel>(tenant, uri, Method.GET).ConfigureAwait(false);
        }

        #region Privates

        private async Task<DataPackage<DataPackageCode, T>> MakeRequest<T>(
                   string tenant,
                   string resourceUrl,
                   Method method,
                   IDictionary<string, string> query = null,
                   object body = null)
        {
            var response = await MakeJsonRequest<DataPackage<DataPackageCode, T>>(
                    tenant,
                    resourceUrl,
                    method,
                    query: query,
                    body: body).ConfigureAwait(false);

            // A missing body yields an empty package rather than null. A Code of zero means the
            // server set none, so the HTTP status is copied in and the server message is kept
            // unless it is blank. For example, an empty 404 reply returns Code 404 with the
            // transport's message.
            var data = response.Body ?? new DataPackage<DataPackageCode, T>();
            if (data.Code == 0)
            {
                data.Code = response.StatusCode;
                data.Message = string.IsNullOrWhiteSpace(data.Message) ? response.Message : data.Message;
            }
            return data;
        }

        private async Task<DataPackage<DataPackageCode, Token>> MakeOauthRequest(
                   string tenant,
                   string resourceUrl,
                   Dictionary<string, string> body)
        {
            var headers = new Dictionary<string, string>
            {
                [AuthorizationHeaderName] = "Basic " + ApiKeyBase64
            };

            var response = await MakeUrlEncodedRequest<Token>(
                tenant,
                resourceUrl,
                Method.POST,
                headers,
                body).ConfigureAwait(false);

            if (response.IsSuccess && null != response.Body)
            {
                var token = response.Body;
                // Expiry is stored in local time, 100 seconds before the server's lifetime ends.
                // An ExpiresIn of 3600 gives an expiration 3500 seconds from now.
                token.ExpirationDate = DateTime.Now.AddSeconds(token.ExpiresIn - 100);
            }

            // A non-zero ErrorDescription in the body takes priority over the transport message.
            // The status code and body are returned even when the request fails.
            var description = response.Body != null && response.Body.ErrorDescription != 0
                ? response.Body.ErrorDescription.ToString()
                : response.Message;

            return new DataPackage<DataPackageCode, Token>
            {
                Code = response.StatusCode,
                Message = description,
                Response = response.Body
            };
        }

        private string GetApiKeyBase64()
        {
            // Joins version and client secret as "version:secret" and Base64-encodes the result,
            // the credential form MakeOauthRequest sends as Basic authorization.
            return (_appVersionService.VersionForApiKey + ":" + _appVersionService.ClientSecret).Base64Encode();
        }

        #endregion
    }
}
