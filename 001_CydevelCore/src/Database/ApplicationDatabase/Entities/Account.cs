using System;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Login;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace Cydevel.Core.Database.ApplicationDatabase.Entities
{
    /// <summary>
    /// A signed-in (or signed-out) account on this device, in the layout of
    /// ApplicationDatabaseMigrationBase.V66Entities.Account: the key is the JSON of AccountId, and
    /// the user, the partner and the token are stored as JSON text.
    /// </summary>
    public sealed class Account
    {
        public DateTime LastUpdate { get; set; }

        [Ignore]
        [JsonIgnore]
        public AccountId AccountId { get; set; }

        /// <summary>
        /// AccountId must be set before the row is written.
        /// </summary>
        [PrimaryKey]
        public string AccountIdJson
        {
            get { return AccountId.Serialize(); }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                AccountId = AccountId.Deserialize(value);
            }
        }

        /// <summary>
        /// A null user is stored as NULL; blank text reads back as null.
        /// </summary>
        public string UserJson
        {
            get { return User == null ? null : JsonConvert.SerializeObject(User); }
            set { User = string.IsNullOrWhiteSpace(value) ? null : JsonConvert.DeserializeObject<User>(value); }
        }

        [Ignore]
        [JsonIgnore]
        public User User { get; set; }

        public string PartnerJson
        {
            get { return Partner == null ? null : JsonConvert.SerializeObject(Partner); }
            set { Partner = string.IsNullOrWhiteSpace(value) ? null : JsonConvert.DeserializeObject<Partner>(value); }
        }

        [Ignore]
        [JsonIgnore]
        public Partner Partner { get; set; }

        /// <summary>
        /// The stored form of DeserializedToken; setting it to null signs the account out.
        /// </summary>
        public string Token
        {
            get { return DeserializedToken == null ? null : JsonConvert.SerializeObject(DeserializedToken); }
            set { DeserializedToken = string.IsNullOrWhiteSpace(value) ? null : JsonConvert.DeserializeObject<Token>(value); }
        }

        [Ignore]
        [JsonIgnore]
        public Token DeserializedToken { get; set; }

        /// <summary>
        /// An account is signed in while it holds a token.
        /// </summary>
        public bool IsLoggedIn()
        {
            return DeserializedToken != null;
        }
    }
}
