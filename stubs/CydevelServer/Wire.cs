// Stand-in for the shop's cloud server: reading requests and writing DataPackage answers in the client's JSON shapes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CydevelServer
{
    /// <summary>
    /// The client reads every answer as a DataPackage: { "Code", "Message", "Response" }, with the
    /// code being an HTTP-like DataPackageCode (200 Ok, 201 Created, …) or a ReferralCode.
    /// </summary>
    internal static class Wire
    {
        public const int Ok = 200;
        public const int Created = 201;
        public const int BadRequest = 400;
        public const int Unauthorized = 401;
        public const int NotFound = 404;
        public const int Conflict = 409;

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.DateTime,
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind
        };

        public static Task Reply(HttpContext context, int code, object response = null, string message = null)
        {
            var package = new JObject
            {
                ["Code"] = code,
                ["Message"] = message,
                ["Response"] = response == null ? JValue.CreateNull() : response as JToken ?? JToken.FromObject(response)
            };
            return Json(context, HttpStatusFor(code), package);
        }

        public static Task Json(HttpContext context, int httpStatus, JToken body)
        {
            context.Response.StatusCode = httpStatus;
            context.Response.ContentType = "application/json; charset=utf-8";
            return context.Response.WriteAsync(body.ToString(Formatting.None), Encoding.UTF8);
        }

        /// <summary>
        /// DataPackage codes that are HTTP codes travel as the HTTP status too; the referral codes
        /// (8xxxx) travel as 404 for "not found" ones and 400 for the rest.
        /// </summary>
        private static int HttpStatusFor(int code)
        {
            if (code >= 100 && code < 600) return code;
            if (code >= 84040 && code < 84050) return NotFound;
            return BadRequest;
        }

        public static async Task<JToken> ReadBody(HttpContext context)
        {
            using (var reader = new StreamReader(context.Request.Body, Encoding.UTF8))
            {
                var text = await reader.ReadToEndAsync().ConfigureAwait(false);
                if (string.IsNullOrWhiteSpace(text)) return null;
                return Pascal(JsonConvert.DeserializeObject<JToken>(text, Settings));
            }
        }

        /// <summary>
        /// Property names are read as the client's types name them (PascalCase) whatever case the
        /// body was written in, so anonymous camelCase bodies read the same way.
        /// </summary>
        private static JToken Pascal(JToken token)
        {
            switch (token)
            {
                case JObject obj:
                    var result = new JObject();
                    foreach (var property in obj.Properties())
                    {
                        var name = property.Name.Length > 0 ? char.ToUpperInvariant(property.Name[0]) + property.Name.Substring(1) : property.Name;
                        result[name] = Pascal(property.Value);
                    }

                    return result;
                case JArray array:
                    return new JArray(array.Select(Pascal));
                default:
                    return token;
            }
        }

        public static async Task<JObject> ReadObject(HttpContext context)
        {
            return await ReadBody(context).ConfigureAwait(false) as JObject;
        }

        public static string Query(HttpContext context, string name)
        {
            var value = context.Request.Query.TryGetValue(name, out var values) ? values.FirstOrDefault() : null;
            return string.IsNullOrEmpty(value) ? null : value;
        }

        public static int QueryInt(HttpContext context, string name, int fallback)
        {
            return int.TryParse(Query(context, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : fallback;
        }

        public static bool QueryBool(HttpContext context, string name, bool fallback)
        {
            return bool.TryParse(Query(context, name), out var v) ? v : fallback;
        }

        public static decimal? QueryDecimal(HttpContext context, string name)
        {
            return decimal.TryParse(Query(context, name), NumberStyles.Number, CultureInfo.InvariantCulture, out var v) ? v : (decimal?)null;
        }

        public static long? QueryLong(HttpContext context, string name)
        {
            return long.TryParse(Query(context, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : (long?)null;
        }

        public static Guid? QueryGuid(HttpContext context, string name)
        {
            return Guid.TryParse(Query(context, name), out var v) ? v : (Guid?)null;
        }

        public static DateTime? QueryDate(HttpContext context, string name)
        {
            return ParseDate(Query(context, name));
        }

        /// <summary>
        /// Times are compared as UTC instants; a time without an offset is taken as local. A '+'
        /// of an offset that reached us unescaped (read as a space) is put back first.
        /// </summary>
        public static DateTime? ParseDate(string value)
        {
            if (string.IsNullOrEmpty(value)) return null;
            value = value.Trim().Replace(' ', '+');
            if (DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var dto))
                return dto.UtcDateTime;
            return null;
        }

        /// <summary>
        /// Values of a repeated key (ids=a&amp;ids=b), also accepting comma-separated lists;
        /// null when the key is absent, so no filter applies.
        /// </summary>
        public static string[] QueryArray(HttpContext context, params string[] names)
        {
            foreach (var name in names)
            {
                if (!context.Request.Query.TryGetValue(name, out var values) || values.Count == 0) continue;
                return values.SelectMany(v => (v ?? string.Empty).Split(','))
                    .Select(v => v.Trim())
                    .Where(v => v.Length > 0)
                    .ToArray();
            }

            return null;
        }

        public static Guid[] QueryGuids(HttpContext context, params string[] names)
        {
            return QueryArray(context, names)?.Select(v => Guid.TryParse(v, out var g) ? g : Guid.Empty).ToArray();
        }

        /// <summary>
        /// Enums may be sent as their number or their name; names are looked up in the given map.
        /// </summary>
        public static int? ParseEnum(string value, IDictionary<string, int> names)
        {
            if (string.IsNullOrEmpty(value)) return null;
            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number)) return number;
            return names != null && names.TryGetValue(value, out var named) ? named : (int?)null;
        }

        public static JArray ToArray<T>(IEnumerable<T> items) where T : JToken
        {
            return new JArray(items.Select(i => i.DeepClone()));
        }

        /// <summary>
        /// One page of a list in the client's PagedData shape; pages count from 1.
        /// </summary>
        public static JObject Page(IList<JToken> all, int page, int pageSize)
        {
            if (page < 1) page = 1;
            if (pageSize < 1) pageSize = all.Count == 0 ? 1 : all.Count;
            return new JObject
            {
                ["Data"] = new JArray(all.Skip((page - 1) * pageSize).Take(pageSize).Select(i => i.DeepClone())),
                ["Total"] = all.Count,
                ["Page"] = page,
                ["PageSize"] = pageSize
            };
        }

        public static decimal Dec(JToken token, string name)
        {
            var value = token?[name];
            if (value == null || value.Type == JTokenType.Null) return 0m;
            return value.Value<decimal>();
        }

        public static Guid Id(JToken token, string name)
        {
            var value = token?[name];
            if (value == null || value.Type == JTokenType.Null) return Guid.Empty;
            return Guid.TryParse(value.ToString(), out var g) ? g : Guid.Empty;
        }

        public static DateTime? Date(JToken token, string name)
        {
            var value = token?[name];
            if (value == null || value.Type == JTokenType.Null) return null;
            if (value.Type == JTokenType.Date)
            {
                // Times in bodies are UTC (Sale.SoldOn says so); one without an offset is taken as UTC.
                var dt = value.Value<DateTime>();
                return dt.Kind == DateTimeKind.Local ? dt.ToUniversalTime() : DateTime.SpecifyKind(dt, DateTimeKind.Utc);
            }

            return ParseDate(value.ToString());
        }
    }
}
