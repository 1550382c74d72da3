// Stand-in for the shop's cloud server: loyalty (referral) cards, clients and sessions.
using System;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace CydevelServer
{
    /// <summary>
    /// Answers carry ReferralCode values: 200 Ok, 80xxx/8404x errors. A card is kept as
    /// { Number, CardStrategyId, Balance, Cashflow, LatestSaleDateTime, IssueDate,
    /// ReferrerCardNumber, Level, Profile }. A session found by card number is active at once; one
    /// found by phone waits for the code sent by SMS, which this stand-in takes to be the last four
    /// digits of the phone.
    /// </summary>
    internal static partial class Routes
    {
        private const int ReferralInvalidSession = 80005;
        private const int ReferralCardNotFound = 84043;
        private const int ReferralCardTypeIsBlocked = 80001;
        private const int ReferralCardNumberAlreadyInUse = 80003;
        private const int ReferralPhoneAlreadyInUse = 80004;
        private const int ReferralInvalidPhoneNumber = 80007;
        private const int ReferralInvalidConfirmationCode = 80008;
        private const int ReferralInvalidRequest = 80400;
        private const int ReferralCardStrategyNotFound = 84041;
        private const int ReferralReferrerCardNotFound = 84044;

        private static readonly TimeSpan SessionLifetime = TimeSpan.FromHours(1);

        private static void MapReferral(ServerStore store, Action<string, string, Handler> on)
        {
            on("GET", "referral/cardstrategies", (c, b, u) => Answer.Ok(Wire.ToArray(store.ReferralCardStrategies)));
            on("POST", "referral/sessions", (c, b, u) => CreateSession(store, b as JObject));
            on("PUT", "referral/sessions/{sessionId}", (c, b, u) => ConfirmSession(store, c, b as JObject));
            on("GET", "referral/sessions/{sessionId}/card", (c, b, u) => GetCard(store, c));
            on("PUT", "referral/sessions/{sessionId}/card", (c, b, u) => EditCard(store, c, b as JObject));
            on("GET", "referral/sessions/{sessionId}/client", (c, b, u) => GetClient(store, c));
            on("POST", "referral/cards", (c, b, u) => IssueCard(store, b as JObject));
            on("POST", "referral/clients", (c, b, u) => SaveClient(store, b as JObject));
            on("GET", "referral/profiles/exists", (c, b, u) => Answer.Ok(
                store.ReferralCards.TryGetValue(Wire.Query(c, "cardNumber") ?? string.Empty, out var card) && card["Profile"] is JObject));
        }

        private static string Digits(string phone) => new string((phone ?? string.Empty).Where(char.IsDigit).ToArray());

        private static JObject CardByPhone(ServerStore store, string phone)
        {
            var digits = Digits(phone);
            return digits.Length == 0 ? null : store.ReferralCards.Values.FirstOrDefault(c => Digits((string)(c["Profile"] as JObject)?["Phone"]) == digits);
        }

        private static JObject Strategy(ServerStore store, long id) =>
            store.ReferralCardStrategies.FirstOrDefault(s => (long)s["Id"] == id);

        private static Answer CreateSession(ServerStore store, JObject post)
        {
            var key = (string)post?["Key"];
            if (string.IsNullOrWhiteSpace(key))
                return Answer.Fail(ReferralInvalidRequest, "Key is required");
            var byCard = (int?)post["Type"] == 1 || (string)post["Type"] == "CardNumber";
            var card = byCard
                ? (store.ReferralCards.TryGetValue(key.Trim(), out var c) ? c : null)
                : CardByPhone(store, key);
            if (card == null)
                return byCard ? Answer.Fail(ReferralCardNotFound, "Card not found") : Answer.Fail(ReferralInvalidPhoneNumber, "Phone not registered");

            var digits = Digits(key);
            var session = new JObject
            {
                ["Id"] = Guid.NewGuid().ToString("N"),
                ["Status"] = byCard ? 0 : 1,
                ["Code"] = byCard ? null : digits.Substring(Math.Max(0, digits.Length - 4)),
                ["Expires"] = DateTimeOffset.UtcNow + SessionLifetime,
                ["CardNumber"] = card["Number"]
            };
            store.ReferralSessions[(string)session["Id"]] = session;
            return Answer.Ok(SessionView(session));
        }

        /// <summary>The session in the client's ReferralSession shape (the code stays here).</summary>
        private static JObject SessionView(JObject session) => new JObject
        {
            ["Id"] = session["Id"],
            ["Status"] = session["Status"],
            ["ConfirmationCode"] = null,
            ["Expires"] = session["Expires"]
        };

        /// <summary>
        /// The session of the route if it exists and hasn't expired; active ones only, unless
        /// unconfirmed ones are asked for.
        /// </summary>
        private static JObject Session(ServerStore store, HttpContext context, bool mustBeActive = true)
        {
            var id = context.Request.RouteValues["sessionId"]?.ToString() ?? string.Empty;
            if (!store.ReferralSessions.TryGetValue(id, out var session)) return null;
            if (session["Expires"].ToObject<DateTimeOffset>() < DateTimeOffset.UtcNow) return null;
            return mustBeActive && (int)session["Status"] != 0 ? null : session;
        }

        private static Answer ConfirmSession(ServerStore store, HttpContext context, JObject put)
        {
            var session = Session(store, context, false);
            if (session == null)
                return Answer.Fail(ReferralInvalidSession, "Session expired");
            if ((int)session["Status"] != 0 && (string)put?["ConfirmationCode"] != (string)session["Code"])
                return Answer.Fail(ReferralInvalidConfirmationCode, "Wrong confirmation code");
            session["Status"] = 0;
            return Answer.Ok();
        }

        private static Answer GetCard(ServerStore store, HttpContext context)
        {
            var session = Session(store, context);
            if (session == null)
                return Answer.Fail(ReferralInvalidSession, "Session expired");
            if (!store.ReferralCards.TryGetValue((string)session["CardNumber"], out var card))
                return Answer.Fail(ReferralCardNotFound, "Card not found");
            return Answer.Ok(new JObject
            {
                ["Number"] = card["Number"],
                ["CardStrategyId"] = card["CardStrategyId"],
                ["SessionId"] = session["Id"],
                ["Balance"] = card["Balance"],
                ["Cashflow"] = card["Cashflow"],
                ["LatestSaleDateTime"] = card["LatestSaleDateTime"],
                ["IssueDate"] = card["IssueDate"]
            });
        }

        private static Answer GetClient(ServerStore store, HttpContext context)
        {
            var session = Session(store, context);
            if (session == null)
                return Answer.Fail(ReferralInvalidSession, "Session expired");
            if (!store.ReferralCards.TryGetValue((string)session["CardNumber"], out var card))
                return Answer.Fail(ReferralCardNotFound, "Card not found");
            return Answer.Ok(new JObject
            {
                ["Profile"] = card["Profile"]?.DeepClone(),
                ["ReferrerCardNumber"] = card["ReferrerCardNumber"],
                ["Level"] = card["Level"] ?? 0
            });
        }

        /// <summary>
        /// Changes the session's card number and type; sessions on the old number follow it.
        /// </summary>
        private static Answer EditCard(ServerStore store, HttpContext context, JObject put)
        {
            var session = Session(store, context);
            if (session == null)
                return Answer.Fail(ReferralInvalidSession, "Session expired");
            var oldNumber = (string)session["CardNumber"];
            if (!store.ReferralCards.TryGetValue(oldNumber, out var card))
                return Answer.Fail(ReferralCardNotFound, "Card not found");
            var number = ((string)put?["Number"])?.Trim();
            if (string.IsNullOrEmpty(number))
                return Answer.Fail(ReferralInvalidRequest, "Number is required");
            if (number != oldNumber && store.ReferralCards.ContainsKey(number))
                return Answer.Fail(ReferralCardNumberAlreadyInUse, "Card number already in use");
            var strategy = Strategy(store, (long?)put["CardStrategyId"] ?? 0);
            if (strategy == null)
                return Answer.Fail(ReferralCardStrategyNotFound, "Card type not found");
            if ((bool?)strategy["IsBlocked"] == true)
                return Answer.Fail(ReferralCardTypeIsBlocked, "Card type is blocked");

            card["CardStrategyId"] = strategy["Id"];
            if (number != oldNumber)
            {
                store.ReferralCards.Remove(oldNumber);
                card["Number"] = number;
                store.ReferralCards[number] = card;
                foreach (var other in store.ReferralCards.Values.Where(c => (string)c["ReferrerCardNumber"] == oldNumber))
                    other["ReferrerCardNumber"] = number;
                foreach (var s in store.ReferralSessions.Values.Where(s => (string)s["CardNumber"] == oldNumber))
                    s["CardNumber"] = number;
            }

            return Answer.Ok();
        }

        /// <summary>
        /// Issues a card with its type's welcome bonus; a referrer (by card number or phone) gets
        /// the invite bonus and the new card sits one level below it.
        /// </summary>
        private static Answer IssueCard(ServerStore store, JObject post)
        {
            var number = ((string)post?["Number"])?.Trim();
            if (string.IsNullOrEmpty(number))
                return Answer.Fail(ReferralInvalidRequest, "Number is required");
            if (store.ReferralCards.ContainsKey(number))
                return Answer.Fail(ReferralCardNumberAlreadyInUse, "Card number already in use");
            var strategy = Strategy(store, (long?)post["CardStrategyId"] ?? 0);
            if (strategy == null)
                return Answer.Fail(ReferralCardStrategyNotFound, "Card type not found");
            if ((bool?)strategy["IsBlocked"] == true)
                return Answer.Fail(ReferralCardTypeIsBlocked, "Card type is blocked");

            JObject referrer = null;
            var referrerNumber = ((string)post["ReferrerCardNumber"])?.Trim();
            var referrerPhone = (string)post["ReferrerPhoneNumber"];
            if (!string.IsNullOrEmpty(referrerNumber))
                referrer = store.ReferralCards.TryGetValue(referrerNumber, out var r) ? r : null;
            else if (!string.IsNullOrEmpty(Digits(referrerPhone)))
                referrer = CardByPhone(store, referrerPhone);
            if (referrer == null && (!string.IsNullOrEmpty(referrerNumber) || !string.IsNullOrEmpty(Digits(referrerPhone))))
                return Answer.Fail(ReferralReferrerCardNotFound, "Referrer card not found");

            store.ReferralCards[number] = new JObject
            {
                ["Number"] = number,
                ["CardStrategyId"] = strategy["Id"],
                ["Balance"] = Wire.Dec(strategy, "WelcomeBonus"),
                ["Cashflow"] = 0m,
                ["LatestSaleDateTime"] = null,
                ["IssueDate"] = DateTime.UtcNow,
                ["ReferrerCardNumber"] = referrer?["Number"],
                ["Level"] = referrer == null ? 0 : ((int?)referrer["Level"] ?? 0) + 1,
                ["DepartmentId"] = post["DepartmentId"],
                ["Profile"] = null
            };
            if (referrer != null)
                referrer["Balance"] = Wire.Dec(referrer, "Balance") + Wire.Dec(Strategy(store, (long)referrer["CardStrategyId"]), "InviteBonus");
            return Answer.Ok();
        }

        /// <summary>
        /// Fills in or changes the profile of the card's holder; a phone can belong to one client.
        /// </summary>
        private static Answer SaveClient(ServerStore store, JObject post)
        {
            var number = ((string)post?["CardNumber"])?.Trim();
            if (number == null || !store.ReferralCards.TryGetValue(number, out var card))
                return Answer.Fail(ReferralCardNotFound, "Card not found");
            var owner = CardByPhone(store, (string)post["Phone"]);
            if (owner != null && owner != card)
                return Answer.Fail(ReferralPhoneAlreadyInUse, "Phone already in use");

            var profile = new JObject();
            foreach (var name in new[] { "FirstName", "LastName", "Patronymic", "Sex", "Phone", "Email", "BirthDate", "City" })
                profile[name] = post[name]?.DeepClone();
            card["Profile"] = profile;
            return Answer.Ok();
        }

        /// <summary>
        /// Settles a card for a sale (sign 1) or a refund (sign -1): bonuses paid come off (or go
        /// back on) the balance, the money paid otherwise earns the card its level-0 cashback
        /// (percent) and each referrer above it the cashback of its level.
        /// </summary>
        private static void ApplyLoyalty(ServerStore store, JObject card, decimal money, decimal bonus, DateTime whenUtc, decimal sign)
        {
            var strategy = Strategy(store, (long?)card["CardStrategyId"] ?? 0);
            var earning = money - bonus;
            card["Balance"] = Wire.Dec(card, "Balance") - sign * bonus;
            card["Cashflow"] = Wire.Dec(card, "Cashflow") + sign * money;
            if (sign > 0) card["LatestSaleDateTime"] = whenUtc;

            var level = 0;
            for (var holder = card; holder != null && strategy != null; level++)
            {
                var policy = (strategy["ReferralCashbackPolicies"] as JArray ?? new JArray())
                    .FirstOrDefault(p => (int)p["Level"] == level);
                if (policy == null) break;
                holder["Balance"] = Wire.Dec(holder, "Balance") + sign * Math.Round(earning * Wire.Dec(policy, "Cashback") / 100m, 2);
                var referrerNumber = (string)holder["ReferrerCardNumber"];
                holder = referrerNumber != null && store.ReferralCards.TryGetValue(referrerNumber, out var next) ? next : null;
            }
        }
    }
}
