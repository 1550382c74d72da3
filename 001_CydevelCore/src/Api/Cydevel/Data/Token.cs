using System;
using Newtonsoft.Json;

namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// OAuth token of a signed-in user, as the server's login answer carries it; the wire names
    /// are the attribute strings.
    /// </summary>
    public class Token
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        /// <summary>
        /// Lifetime in seconds, counted from the moment the token was issued.
        /// </summary>
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty("user_id")]
        public Guid UserId { get; set; }

        public string Error { get; set; }

        [JsonProperty("error_description")]
        public AuthorizationError ErrorDescription { get; set; }

        /// <summary>
        /// Local time after which the token is to be refreshed; set by the client on receipt.
        /// </summary>
        public DateTime ExpirationDate { get; set; }

        /// <summary>
        /// The placeholder token of a user who works offline: it opens the account locally but
        /// is never accepted by the server.
        /// </summary>
        public static Token GetOfflineInvalidToken(Guid userId)
        {
            return new Token
            {
                AccessToken = "offline-invalid-" + userId.ToString("N"),
                RefreshToken = "offline-invalid-" + userId.ToString("N"),
                UserId = userId,
                ExpirationDate = DateTime.MinValue
            };
        }
    }
}
