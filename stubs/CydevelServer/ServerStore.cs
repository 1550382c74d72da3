// Stand-in for the shop's cloud server: everything it knows, in memory, seeded from seed.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CydevelServer
{
    /// <summary>
    /// One record with the time it last changed, so synchronising reads can answer "what changed
    /// since lastSync".
    /// </summary>
    internal sealed class Row
    {
        public Row(JObject data, DateTime modifiedUtc)
        {
            Data = data;
            ModifiedUtc = modifiedUtc;
        }

        public JObject Data { get; set; }

        public DateTime ModifiedUtc { get; set; }
    }

    /// <summary>
    /// The shop's data. Records are kept as JSON objects in the client's wire shapes (property
    /// names as the Core's data types serialise them with Newtonsoft). Every access goes through
    /// <see cref="Lock"/>.
    /// </summary>
    public sealed class ServerStore
    {
        internal const string UserKey = "cydevel.user";
        internal const string ClientVersionKey = "cydevel.clientVersion";
        public const int TokenLifetimeSeconds = 3600;

        internal readonly object Lock = new object();

        internal JObject Tenant;
        /// <summary>Sign-in accounts: { Email, Password, UserId }.</summary>
        internal List<JObject> Accounts;
        internal Dictionary<Guid, JObject> Users;
        internal Dictionary<Guid, JObject> Partners;
        internal List<JObject> PriceLists;
        /// <summary>Titles of stores that are no outlet's (the reserve stores): { Id, Title }.</summary>
        internal List<JObject> Stores;
        internal List<JObject> Categories;
        internal Dictionary<Guid, Row> Products;
        internal Dictionary<(Guid PriceListId, Guid ProductId, Guid UnitId), Row> Prices;
        internal Dictionary<(Guid StoreId, Guid ProductId), Row> Amounts;
        internal JObject Versions;

        /// <summary>Suppliers whose products count as blocked for includeBlockedSuppliers=false.</summary>
        internal HashSet<Guid> BlockedSuppliers;
        internal readonly Dictionary<Guid, DateTime> LastSeen = new Dictionary<Guid, DateTime>();

        internal readonly Dictionary<Guid, SaleRecord> Sales = new Dictionary<Guid, SaleRecord>();
        internal readonly List<RefundRecord> Refunds = new List<RefundRecord>();
        internal long NextItemId = 1;
        internal long NextSaleNumber = 1;
        internal long NextReturnId = 1;

        internal readonly Dictionary<Guid, JObject> Stocktakes = new Dictionary<Guid, JObject>();
        internal readonly Dictionary<Guid, DocumentRecord> StoreDocuments = new Dictionary<Guid, DocumentRecord>();
        internal long NextDocumentNumber = 1;

        internal List<JObject> ReferralCardStrategies;
        /// <summary>Cards by number: the card, its holder's profile, referrer and level.</summary>
        internal Dictionary<string, JObject> ReferralCards;
        internal readonly Dictionary<string, JObject> ReferralSessions = new Dictionary<string, JObject>();

        internal Dictionary<long, JObject> FranchiseOrders;
        /// <summary>How finished franchise orders were paid, by order id.</summary>
        internal readonly Dictionary<long, JObject> FranchisePayments = new Dictionary<long, JObject>();

        private readonly Dictionary<string, (Guid UserId, DateTime ExpiresUtc, string ClientVersion)> _accessTokens = new Dictionary<string, (Guid, DateTime, string)>();
        private readonly Dictionary<string, Guid> _refreshTokens = new Dictionary<string, Guid>();

        /// <summary>Passwords asked to be reset, by e-mail, in order.</summary>
        internal readonly List<string> PasswordResetRequests = new List<string>();

        public static ServerStore Load(string seedPath)
        {
            if (seedPath == null) throw new ArgumentNullException(nameof(seedPath));
            var seed = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(seedPath), new JsonSerializerSettings
            {
                DateParseHandling = DateParseHandling.DateTime,
                DateTimeZoneHandling = DateTimeZoneHandling.Utc
            });
            var now = DateTime.UtcNow;

            List<JObject> List(string name) => (seed[name] as JArray ?? new JArray()).OfType<JObject>().ToList();

            return new ServerStore
            {
                Tenant = seed["Tenant"] as JObject ?? new JObject(),
                Accounts = List("Accounts"),
                Users = List("Users").ToDictionary(u => Wire.Id(u, "Id")),
                Partners = List("Partners").ToDictionary(p => Wire.Id(p, "Id")),
                PriceLists = List("PriceLists"),
                Stores = List("Stores"),
                Categories = List("Categories"),
                Products = List("Products").ToDictionary(p => Wire.Id(p, "Id"), p => new Row(p, now)),
                Prices = List("Prices").ToDictionary(
                    p => (Wire.Id(p, "PriceListId"), Wire.Id(p, "ProductId"), Wire.Id(p, "UnitId")),
                    p => new Row(p, now)),
                Amounts = List("Amounts").ToDictionary(
                    a => (Wire.Id(a, "StoreId"), Wire.Id(a, "ProductId")),
                    a => new Row(a, now)),
                Versions = seed["Versions"] as JObject ?? new JObject(),
                BlockedSuppliers = new HashSet<Guid>((seed["BlockedSuppliers"] as JArray ?? new JArray()).Select(t => Guid.Parse((string)t))),
                ReferralCardStrategies = List("ReferralCardStrategies"),
                ReferralCards = List("ReferralCards").ToDictionary(c => (string)c["Number"]),
                FranchiseOrders = List("InternetFranchiseOrders").ToDictionary(o => (long)o["Id"])
            };
        }

        /// <summary>The seed's sign-in (first account): e-mail and password.</summary>
        public (string Email, string Password) SignIn
        {
            get
            {
                lock (Lock)
                {
                    var account = Accounts.First();
                    return ((string)account["Email"], (string)account["Password"]);
                }
            }
        }

        internal JObject FindAccount(string email)
        {
            return Accounts.FirstOrDefault(a => string.Equals((string)a["Email"], email?.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Issues a fresh access and refresh token pair for the user in the client's Token shape;
        /// the token remembers the client version its API key named.
        /// </summary>
        internal JObject IssueToken(Guid userId, string clientVersion)
        {
            var access = NewSecret();
            var refresh = NewSecret();
            _accessTokens[access] = (userId, DateTime.UtcNow.AddSeconds(TokenLifetimeSeconds), clientVersion);
            _refreshTokens[refresh] = userId;
            return new JObject
            {
                ["access_token"] = access,
                ["token_type"] = "bearer",
                ["expires_in"] = TokenLifetimeSeconds,
                ["refresh_token"] = refresh,
                ["user_id"] = userId
            };
        }

        /// <summary>
        /// A refresh token is good for one renewal: it is spent here.
        /// </summary>
        internal Guid? SpendRefreshToken(string refreshToken)
        {
            if (refreshToken == null || !_refreshTokens.TryGetValue(refreshToken, out var userId)) return null;
            _refreshTokens.Remove(refreshToken);
            return userId;
        }

        internal JObject UserByAccessToken(string accessToken, out string clientVersion)
        {
            clientVersion = null;
            lock (Lock)
            {
                if (!_accessTokens.TryGetValue(accessToken, out var entry)) return null;
                if (entry.ExpiresUtc < DateTime.UtcNow)
                {
                    _accessTokens.Remove(accessToken);
                    return null;
                }

                clientVersion = entry.ClientVersion;
                return Users.TryGetValue(entry.UserId, out var user) ? user : null;
            }
        }

        private static string NewSecret()
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>Every outlet of every partner.</summary>
        internal IEnumerable<JObject> Outlets => Partners.Values.SelectMany(p => (p["Outlets"] as JArray ?? new JArray()).OfType<JObject>());

        internal JObject Outlet(Guid outletId) => Outlets.FirstOrDefault(o => Wire.Id(o, "Id") == outletId);

        internal Guid? PartnerOfOutlet(Guid outletId) =>
            Partners.Values.FirstOrDefault(p => (p["Outlets"] as JArray ?? new JArray()).Any(o => Wire.Id(o, "Id") == outletId)) is JObject partner
                ? Wire.Id(partner, "Id")
                : (Guid?)null;

        /// <summary>
        /// Franchise orders name their department by number: the outlet's place in its partner's
        /// list of outlets, counting from 1 (0 when unknown).
        /// </summary>
        internal long DepartmentNumber(Guid outletId)
        {
            foreach (var partner in Partners.Values)
            {
                var outlets = (partner["Outlets"] as JArray ?? new JArray()).ToList();
                var index = outlets.FindIndex(o => Wire.Id(o, "Id") == outletId);
                if (index >= 0) return index + 1;
            }

            return 0;
        }

        /// <summary>The stores the shop knows: its outlets' stores and the partners' reserve stores.</summary>
        internal bool IsStore(Guid storeId) =>
            storeId != Guid.Empty && (Outlets.Any(o => Wire.Id(o, "StoreId") == storeId) || Partners.Values.Any(p => Wire.Id(p, "ReserveStoreId") == storeId));

        internal JObject Product(Guid productId) => Products.TryGetValue(productId, out var row) ? row.Data : null;

        /// <summary>
        /// Stock moves by the amount given in base units; the change is stamped for synchronising.
        /// </summary>
        internal void MoveStock(Guid storeId, Guid productId, decimal delta)
        {
            if (delta == 0m || storeId == Guid.Empty) return;
            if (!Amounts.TryGetValue((storeId, productId), out var row))
            {
                row = new Row(new JObject { ["StoreId"] = storeId, ["ProductId"] = productId, ["Amount"] = 0m }, DateTime.UtcNow);
                Amounts[(storeId, productId)] = row;
            }

            row.Data["Amount"] = Wire.Dec(row.Data, "Amount") + delta;
            row.ModifiedUtc = DateTime.UtcNow;
        }
    }
}
