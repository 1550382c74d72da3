// Stand-in for the shop's cloud server: route table, sign-in, account, versions, catalogue and franchise orders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace CydevelServer
{
    /// <summary>
    /// What a handler answers: a DataPackage with this code, response and message, or (Raw) the
    /// body as it is, for the OAuth sign-in.
    /// </summary>
    internal readonly struct Answer
    {
        public Answer(int code, JToken body = null, string message = null, bool raw = false)
        {
            Code = code;
            Body = body;
            Message = message;
            Raw = raw;
        }

        public int Code { get; }
        public JToken Body { get; }
        public string Message { get; }
        public bool Raw { get; }

        public static Answer Ok(JToken body = null) => new Answer(Wire.Ok, body);
        public static Answer Created(JToken body) => new Answer(Wire.Created, body);
        public static Answer Fail(int code, string message) => new Answer(code, null, message);
    }

    /// <summary>
    /// A handler runs under the store's lock with the request's JSON body (or form fields and
    /// uploaded files) and the signed-in user (null on the sign-in routes).
    /// </summary>
    internal delegate Answer Handler(HttpContext context, JToken body, JObject user);

    internal static partial class Routes
    {
        /// <summary>
        /// Exactly the routes the client calls: ApplicationRestApi (login, resetpasswordrequests,
        /// tenants/current) and RestApi (everything else), all under /api/v1/.
        /// </summary>
        public static void Map(WebApplication app, ServerStore store)
        {
            void On(string method, string route, Handler handler) => MapRoute(app, store, method, route, handler);

            // ApplicationRestApi
            On("POST", "login", (c, b, u) => Login(store, c, b as JObject));
            On("POST", "resetpasswordrequests", (c, b, u) => ResetPassword(store, b));
            On("GET", "tenants/current", (c, b, u) => TenantCurrent(store, c));

            // Versions
            foreach (var platform in new[] { "android", "windows", "ios" })
            {
                On("GET", $"versions/{platform}/actual", (c, b, u) => Answer.Ok(store.Versions[platform]?["Latest"]?["Version"]));
                On("GET", $"versions/{platform}", (c, b, u) => VersionInfo(store, platform, c));
            }

            // Account
            On("GET", "users/{userId}", (c, b, u) => GetUser(store, c, u));
            On("GET", "partners/{partnerId}", (c, b, u) => GetPartner(store, c, u));
            On("POST", "heartbeat", (c, b, u) => Heartbeat(store, u));

            // Catalogue
            On("GET", "products", (c, b, u) => GetProducts(store, c));
            On("GET", "categories", (c, b, u) => Answer.Ok(Wire.ToArray(store.Categories)));
            On("GET", "stores/{storeId}/amounts", (c, b, u) => GetAmounts(store, c));
            On("GET", "pricelists/{priceListId}/prices", (c, b, u) => GetPrices(store, c));
            On("GET", "pricelists", (c, b, u) => Answer.Ok(Wire.ToArray(store.PriceLists)));

            // Internet franchise orders
            On("GET", "franchiseorders", (c, b, u) => GetFranchiseOrders(store, c));
            On("GET", "franchiseorders/{orderId}", (c, b, u) => GetFranchiseOrder(store, c));
            On("PUT", "franchiseorders/{orderId}", (c, b, u) => UpdateFranchiseOrder(store, c, b as JObject, u));

            MapSales(store, On);
            MapDocuments(store, On);
            MapReferral(store, On);
        }

        private static void MapRoute(WebApplication app, ServerStore store, string method, string route, Handler handler)
        {
            app.MapMethods(CydevelServerHost.ApiPrefix + "/" + route, new[] { method }, async context =>
            {
                JToken body;
                try
                {
                    body = await ReadRequest(context).ConfigureAwait(false);
                }
                catch (Exception e) when (e is Newtonsoft.Json.JsonException || e is InvalidDataException)
                {
                    await Wire.Reply(context, Wire.BadRequest, null, "Malformed request body: " + e.Message).ConfigureAwait(false);
                    return;
                }

                Answer answer;
                try
                {
                    lock (store.Lock)
                    {
                        answer = handler(context, body, context.Items[ServerStore.UserKey] as JObject);
                    }
                }
                catch (Exception e) when (e is InvalidCastException || e is FormatException || e is ArgumentException
                                          || e is InvalidOperationException || e is NullReferenceException || e is OverflowException)
                {
                    // A body of the wrong shape (a text where a number belongs, …) is the request's fault.
                    answer = Answer.Fail(Wire.BadRequest, "The request could not be processed: " + e.Message);
                }

                if (answer.Raw)
                    await Wire.Json(context, answer.Code, answer.Body).ConfigureAwait(false);
                else
                    await Wire.Reply(context, answer.Code, answer.Body, answer.Message).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// JSON bodies are parsed; form bodies become { field: value, …, "Files": [{ Name,
        /// FileName, ContentType, Content (base64) }] }.
        /// </summary>
        private static async Task<JToken> ReadRequest(HttpContext context)
        {
            if (context.Request.HasFormContentType)
            {
                var form = await context.Request.ReadFormAsync().ConfigureAwait(false);
                var result = new JObject();
                foreach (var field in form)
                    result[field.Key] = (string)field.Value;
                var files = new JArray();
                foreach (var file in form.Files)
                {
                    using (var stream = new MemoryStream())
                    {
                        await file.CopyToAsync(stream).ConfigureAwait(false);
                        files.Add(new JObject
                        {
                            ["Name"] = file.Name,
                            ["FileName"] = file.FileName,
                            ["ContentType"] = file.ContentType,
                            ["Content"] = Convert.ToBase64String(stream.ToArray())
                        });
                    }
                }

                result["Files"] = files;
                return result;
            }

            return await Wire.ReadBody(context).ConfigureAwait(false);
        }

        private static Guid RouteGuid(HttpContext context, string name)
        {
            return Guid.TryParse(context.Request.RouteValues[name]?.ToString(), out var id) ? id : Guid.Empty;
        }

        private static long? RouteLong(HttpContext context, string name)
        {
            return long.TryParse(context.Request.RouteValues[name]?.ToString(), out var id) ? id : (long?)null;
        }

        /// <summary>
        /// A JSON property read regardless of case (anonymous request bodies are camelCase).
        /// </summary>
        private static JToken Prop(JToken body, string name)
        {
            return (body as JObject)?.GetValue(name, StringComparison.OrdinalIgnoreCase);
        }

        #region Sign-in

        /// <summary>
        /// OAuth password and refresh-token grants. The client proves itself with Basic auth
        /// ("version:secret"); errors come back in the Token shape with error_description set to
        /// the client's AuthorizationError (1 user not found, 2 blocked, 4 invalid API key).
        /// </summary>
        private static Answer Login(ServerStore store, HttpContext context, JObject form)
        {
            JObject Error(string error, int description) => new JObject
            {
                ["error"] = error,
                ["error_description"] = description
            };

            var clientVersion = ClientVersion(context);
            if (clientVersion == null)
                return new Answer(Wire.Unauthorized, Error("invalid_client", 4), raw: true);

            var grant = (string)form?["grant_type"];
            Guid userId;
            if (grant == "password")
            {
                var account = store.FindAccount((string)form["username"]);
                if (account == null || (string)account["Password"] != (string)form["password"])
                    return new Answer(Wire.BadRequest, Error("invalid_grant", 1), raw: true);
                userId = Wire.Id(account, "UserId");
            }
            else if (grant == "refresh_token")
            {
                var spent = store.SpendRefreshToken((string)form["refresh_token"]);
                if (spent == null)
                    return new Answer(Wire.BadRequest, Error("invalid_grant", 1), raw: true);
                userId = spent.Value;
            }
            else
            {
                return new Answer(Wire.BadRequest, new JObject { ["error"] = "unsupported_grant_type" }, raw: true);
            }

            if (!store.Users.TryGetValue(userId, out var user))
                return new Answer(Wire.BadRequest, Error("invalid_grant", 1), raw: true);
            if ((bool?)user["IsBlocked"] == true)
                return new Answer(Wire.BadRequest, Error("invalid_grant", 2), raw: true);

            return new Answer(Wire.Ok, store.IssueToken(userId, clientVersion), raw: true);
        }

        /// <summary>
        /// The version part of the client's Basic "version:secret" credentials; null when they are
        /// missing or malformed.
        /// </summary>
        private static string ClientVersion(HttpContext context)
        {
            var header = (string)context.Request.Headers["Authorization"];
            if (string.IsNullOrEmpty(header))
                header = context.Request.Headers["Cydevel-Authorization"];
            const string basic = "Basic ";
            if (header == null || !header.StartsWith(basic, StringComparison.OrdinalIgnoreCase)) return null;
            try
            {
                var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(basic.Length).Trim()));
                var colon = pair.IndexOf(':');
                return colon > 0 && colon < pair.Length - 1 ? pair.Substring(0, colon) : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static Answer ResetPassword(ServerStore store, JToken body)
        {
            var email = (string)Prop(body, "email");
            if (string.IsNullOrWhiteSpace(email))
                return Answer.Fail(Wire.BadRequest, "email is required");
            var account = store.FindAccount(email);
            if (account == null)
                return Answer.Fail(Wire.NotFound, "User not found");
            store.PasswordResetRequests.Add((string)account["Email"]);
            return Answer.Ok();
        }

        /// <summary>
        /// The tenant's name is the address the client reached it by, so a client that stores the
        /// name keeps pointing at this server.
        /// </summary>
        private static Answer TenantCurrent(ServerStore store, HttpContext context)
        {
            var tenant = (JObject)store.Tenant.DeepClone();
            tenant["Name"] = $"{context.Request.Scheme}://{context.Request.Host}";
            return Answer.Ok(tenant);
        }

        #endregion

        #region Account and versions

        /// <summary>
        /// Latest is the platform's newest version; Current is the one the client runs, as its API
        /// key named it when it signed in. An older version is supported until the seed's
        /// OldVersionsExpire time (null: without end).
        /// </summary>
        private static Answer VersionInfo(ServerStore store, string platform, HttpContext context)
        {
            var info = store.Versions[platform] as JObject;
            if (info == null) return Answer.Fail(Wire.NotFound, "Unknown platform");
            var latest = (JObject)info["Latest"].DeepClone();
            latest["Platform"] = platform;
            var running = context.Items[ServerStore.ClientVersionKey] as string ?? (string)latest["Version"];
            var current = new JObject
            {
                ["Version"] = running,
                ["Expires"] = running == (string)latest["Version"] ? latest["Expires"] : info["OldVersionsExpire"],
                ["Platform"] = platform
            };
            return Answer.Ok(new JObject { ["Latest"] = latest, ["Current"] = current });
        }

        /// <summary>
        /// A user reads only itself, or a user of its own partner. TimeDifference is the user's
        /// offset from UTC: the client sends its wall-clock time labelled as UTC, and the
        /// difference to the server's UTC clock is rounded to a quarter of an hour.
        /// </summary>
        private static Answer GetUser(ServerStore store, HttpContext context, JObject me)
        {
            var userId = RouteGuid(context, "userId");
            if (!store.Users.TryGetValue(userId, out var user))
                return Answer.Fail(Wire.NotFound, "User not found");
            if (userId != Wire.Id(me, "Id") && Wire.Id(user, "PartnerId") != Wire.Id(me, "PartnerId"))
                return Answer.Fail(403, "Forbidden");

            var result = (JObject)user.DeepClone();
            var clientTime = Wire.QueryDate(context, "clientTime");
            if (clientTime.HasValue)
            {
                var quarters = Math.Round((clientTime.Value - DateTime.UtcNow).TotalMinutes / 15.0);
                result["TimeDifference"] = TimeSpan.FromMinutes(quarters * 15).ToString("c");
            }

            return Answer.Ok(result);
        }

        private static Answer GetPartner(ServerStore store, HttpContext context, JObject me)
        {
            var partnerId = RouteGuid(context, "partnerId");
            if (partnerId != Wire.Id(me, "PartnerId"))
                return Answer.Fail(403, "Forbidden");
            return store.Partners.TryGetValue(partnerId, out var partner)
                ? Answer.Ok(partner.DeepClone())
                : Answer.Fail(Wire.NotFound, "Partner not found");
        }

        /// <summary>
        /// Records when the user was last seen; blocked users are told so (UserBlocked).
        /// </summary>
        private static Answer Heartbeat(ServerStore store, JObject me)
        {
            if ((bool?)me["IsBlocked"] == true)
                return Answer.Fail(10002, "User blocked");
            store.LastSeen[Wire.Id(me, "Id")] = DateTime.UtcNow;
            return Answer.Ok();
        }

        #endregion

        #region Catalogue

        /// <summary>
        /// One page (from 1) of the rows changed since lastSync, with the time this answer was
        /// made, which the client sends back as its next lastSync.
        /// </summary>
        private static Answer SyncPage(HttpContext context, IEnumerable<Row> rows, Func<JObject, JObject> project = null)
        {
            var syncronizedAt = DateTime.UtcNow;
            var lastSync = Wire.QueryDate(context, "lastSync");
            var changed = rows.Where(r => lastSync == null || r.ModifiedUtc >= lastSync.Value)
                .Select(r => (JToken)(project == null ? r.Data : project(r.Data)))
                .ToList();
            var page = Wire.Page(changed, Wire.QueryInt(context, "page", 1), Wire.QueryInt(context, "pageSize", 100));
            page["SyncronizedAt"] = syncronizedAt;
            return Answer.Ok(page);
        }

        private static Answer GetProducts(ServerStore store, HttpContext context)
        {
            var categories = Wire.QueryGuids(context, "categories");
            var suppliers = Wire.QueryGuids(context, "suppliers");
            var includeBlockedSuppliers = Wire.QueryBool(context, "includeBlockedSuppliers", true);
            var includeBlockedProducts = Wire.QueryBool(context, "includeBlockedProducts", true);

            var rows = store.Products.Values
                .Where(r => categories == null || (r.Data["Categories"] as JArray ?? new JArray()).Any(c => categories.Contains(Guid.Parse((string)c))))
                .Where(r => suppliers == null || suppliers.Contains(Wire.Id(r.Data, "SupplierId")))
                .Where(r => includeBlockedSuppliers || !store.BlockedSuppliers.Contains(Wire.Id(r.Data, "SupplierId")))
                .Where(r => includeBlockedProducts || (bool?)r.Data["CanBeSold"] != false)
                .OrderBy(r => Wire.Id(r.Data, "Id"));
            return SyncPage(context, rows);
        }

        private static Answer GetAmounts(ServerStore store, HttpContext context)
        {
            var storeId = RouteGuid(context, "storeId");
            var rows = store.Amounts.Where(a => a.Key.StoreId == storeId)
                .OrderBy(a => a.Key.ProductId)
                .Select(a => a.Value);
            return SyncPage(context, rows, a => new JObject { ["ProductId"] = a["ProductId"], ["Amount"] = a["Amount"] });
        }

        private static Answer GetPrices(ServerStore store, HttpContext context)
        {
            var priceListId = RouteGuid(context, "priceListId");
            if (store.PriceLists.All(p => Wire.Id(p, "Id") != priceListId))
                return Answer.Fail(Wire.NotFound, "Price list not found");
            var rows = store.Prices.Where(p => p.Key.PriceListId == priceListId)
                .OrderBy(p => p.Key.ProductId).ThenBy(p => p.Key.UnitId)
                .Select(p => p.Value);
            return SyncPage(context, rows);
        }

        #endregion

        #region Internet franchise orders

        private static Answer GetFranchiseOrders(ServerStore store, HttpContext context)
        {
            var departmentId = Wire.QueryGuid(context, "departmentId");
            var outlet = departmentId.HasValue ? store.Outlet(departmentId.Value) : null;
            if (outlet == null)
                return Answer.Fail(10004, "Department not found");
            var status = Wire.ParseEnum(Wire.Query(context, "status"), OrderStatusNames);
            // Orders name their department by its number: the outlet's place in its partner's list, from 1.
            var number = store.DepartmentNumber(departmentId.Value);
            var orders = store.FranchiseOrders.Values
                .Where(o => (long)o["DepartmentId"] == number)
                .Where(o => status == null || (int)o["Status"] == status)
                .OrderByDescending(o => (DateTime)o["CreatedOn"]);
            return Answer.Ok(Wire.ToArray(orders));
        }

        private static Answer GetFranchiseOrder(ServerStore store, HttpContext context)
        {
            var id = RouteLong(context, "orderId");
            return id.HasValue && store.FranchiseOrders.TryGetValue(id.Value, out var order)
                ? Answer.Ok(order.DeepClone())
                : Answer.Fail(Wire.NotFound, "Order not found");
        }

        private static readonly Dictionary<string, int> OrderStatusNames = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            ["InWork"] = 2, ["CanceledByClient"] = 4, ["Ready"] = 5, ["Finished"] = 6
        };

        /// <summary>
        /// Status moves forward only (in work → ready → finished); finished or cancelled orders
        /// stay as they are. Finishing records the payment and marks the order paid; every change
        /// is written to the order's history.
        /// </summary>
        private static Answer UpdateFranchiseOrder(ServerStore store, HttpContext context, JObject change, JObject me)
        {
            var id = RouteLong(context, "orderId");
            if (!id.HasValue || !store.FranchiseOrders.TryGetValue(id.Value, out var order))
                return Answer.Fail(Wire.NotFound, "Order not found");
            var newStatus = Wire.ParseEnum((string)Prop(change, "Status"), OrderStatusNames);
            if (newStatus == null || !OrderStatusNames.ContainsValue(newStatus.Value))
                return Answer.Fail(Wire.BadRequest, "Unknown status");

            var current = (int)order["Status"];
            if (current == 4 || current == 6 || (newStatus != 4 && newStatus < current))
                return Answer.Fail(Wire.Conflict, $"Order in status {current} can't be moved to {newStatus}");

            order["Status"] = newStatus.Value;
            var payment = Prop(change, "Payment") as JObject;
            if (newStatus == 6)
            {
                order["IsPaid"] = true;
                if (payment != null) store.FranchisePayments[id.Value] = (JObject)payment.DeepClone();
            }

            var history = order["History"] as JArray ?? new JArray();
            history.Add(new JObject
            {
                ["EventTime"] = DateTime.UtcNow,
                ["Author"] = ((string)me["Surname"] + " " + (string)me["Name"]).Trim(),
                ["Description"] = OrderStatusNames.First(n => n.Value == newStatus.Value).Key
            });
            order["History"] = history;
            return Answer.Ok();
        }

        #endregion
    }
}
