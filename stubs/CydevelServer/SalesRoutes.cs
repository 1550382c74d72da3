// Stand-in for the shop's cloud server: sales, returns, refunds and the statistics computed from them.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace CydevelServer
{
    /// <summary>
    /// A stored sale: the receipt in the client's StatisticSale shape, the money each line earned
    /// (the lines' net prices scaled so they add up to what was paid) and who it belongs to.
    /// </summary>
    internal sealed class SaleRecord
    {
        public JObject Receipt;
        public Guid PartnerId;
        public Guid StoreId;
        public DateTime SoldOnUtc;
        public readonly Dictionary<long, decimal> LineMoney = new Dictionary<long, decimal>();
        /// <summary>What has been paid back so far, by channel (Cash, Cashless, Bonus, Other).</summary>
        public readonly Dictionary<string, decimal> Refunded = new Dictionary<string, decimal>();
        public string ReferralCardNumber;
    }

    /// <summary>
    /// Money and goods paid back: by a refund or a return.
    /// </summary>
    internal sealed class RefundRecord
    {
        public Guid SaleId;
        public Guid OutletId;
        public Guid PartnerId;
        public Guid SellerId;
        public DateTime RefundedOnUtc;
        public JObject Payment;
        /// <summary>Refunded lines (StatisticItem shape) with the money each gave back.</summary>
        public List<(JObject Item, decimal Money)> Lines = new List<(JObject, decimal)>();
    }

    internal static partial class Routes
    {
        private static readonly string[] Channels = { "Cash", "Cashless", "Bonus", "Other" };

        private static void MapSales(ServerStore store, Action<string, string, Handler> on)
        {
            on("GET", "sales", (c, b, u) => GetSales(store, c));
            on("GET", "sales/{saleId}", (c, b, u) => GetSale(store, c));
            on("POST", "sales", (c, b, u) => PostSale(store, b as JObject, u));
            on("POST", "returns", (c, b, u) => PostReturns(store, b as JObject, u));
            on("GET", "sales/{saleId}/refundtemplate", (c, b, u) => GetRefundTemplate(store, c));
            on("POST", "refunds", (c, b, u) => PostRefund(store, b as JObject, u));

            on("GET", "statistics/timeseries/my", (c, b, u) => TimeSeries(store, c));
            on("GET", "statistics/timeseries/outlet", (c, b, u) => TimeSeries(store, c));
            on("GET", "statistics/paymenttypes/my", (c, b, u) => PaymentTypes(store, c));
            on("GET", "statistics/paymenttypes/outlet", (c, b, u) => PaymentTypes(store, c));
            on("GET", "statistics/products", (c, b, u) => ProductRating(store, c));
            on("GET", "statistics/piechart", (c, b, u) => PieChart(store, c));
        }

        #region Sales

        /// <summary>
        /// Stores a sale (idempotent: a sale sent again is answered the same way) and answers 201
        /// with its id, which is what the client takes as "sent". Stock of the outlet's store goes
        /// down (composite items by their components, services not at all) and a loyalty card in
        /// the sale pays its bonuses and earns its cashback.
        /// </summary>
        private static Answer PostSale(ServerStore store, JObject sale, JObject me)
        {
            var id = Wire.Id(sale, "Id");
            if (sale == null || id == Guid.Empty)
                return Answer.Fail(Wire.BadRequest, "Sale id is required");
            if (store.Sales.ContainsKey(id))
                return Answer.Created(id.ToString());

            var items = (sale["Items"] as JArray)?.OfType<JObject>().ToList();
            if (items == null || items.Count == 0)
                return Answer.Fail(Wire.BadRequest, "A sale needs items");
            var outletId = Wire.Id(sale, "OutletId");
            var outlet = store.Outlet(outletId);
            if (outlet == null || !(me["Outlets"] as JArray ?? new JArray()).Any(o => Guid.Parse((string)o) == outletId))
                return Answer.Fail(10004, "The outlet is not linked to the user");
            var soldOn = Wire.Date(sale, "SoldOn") ?? DateTime.UtcNow;
            var payment = sale["Payment"] as JObject ?? new JObject();
            var paid = Channels.Sum(ch => Wire.Dec(payment, ch));

            JObject card = null;
            var sessionId = (string)sale["ReferralSessionId"];
            if (sessionId != null)
            {
                if (!store.ReferralSessions.TryGetValue(sessionId, out var session) || (int)session["Status"] != 0)
                    return Answer.Fail(Wire.BadRequest, "The loyalty session is not valid");
                card = store.ReferralCards.TryGetValue((string)session["CardNumber"], out var c) ? c : null;
                if (card != null && Wire.Dec(card, "Balance") < Wire.Dec(payment, "Bonus"))
                    return Answer.Fail(422, "Not enough bonuses on the card");
            }

            var record = new SaleRecord
            {
                PartnerId = store.PartnerOfOutlet(outletId) ?? Guid.Empty,
                StoreId = Wire.Id(outlet, "StoreId"),
                SoldOnUtc = soldOn,
                ReferralCardNumber = (string)card?["Number"]
            };
            var lines = new JArray();
            var nets = new List<(long Id, decimal Net)>();
            foreach (var item in items)
            {
                var line = StatisticItem(store, item, store.NextItemId++);
                lines.Add(line);
                var net = Wire.Dec(item, "NetPrice");
                if (net == 0m && Wire.Dec(item, "GrossPrice") == 0m)
                    net = Wire.Dec(item, "Price") * Wire.Dec(item, "Amount") - Wire.Dec(item, "Discount");
                nets.Add(((long)line["Id"], net));
                MoveLineStock(store, record.StoreId, line, -1m);
            }

            // The money of each line is its net price, scaled so the lines add up to what was
            // paid (a receipt discount is in the payment but not in the lines).
            var netSum = nets.Sum(n => n.Net);
            foreach (var (lineId, net) in nets)
                record.LineMoney[lineId] = netSum == 0m ? paid / nets.Count : Math.Round(net * paid / netSum, 2);
            var roundingGap = paid - record.LineMoney.Values.Sum();
            if (roundingGap != 0m) record.LineMoney[nets.Last().Id] += roundingGap;

            record.Receipt = new JObject
            {
                ["Id"] = id,
                ["Number"] = store.NextSaleNumber++,
                ["OutletId"] = outletId,
                ["OutletTitle"] = outlet["Title"],
                ["SellerId"] = Wire.Id(sale, "SellerId") == Guid.Empty ? Wire.Id(me, "Id") : Wire.Id(sale, "SellerId"),
                ["SoldOn"] = soldOn,
                ["PaymentCash"] = Wire.Dec(payment, "Cash"),
                ["PaymentCashless"] = Wire.Dec(payment, "Cashless"),
                ["PaymentBonus"] = Wire.Dec(payment, "Bonus"),
                ["PaymentOther"] = Wire.Dec(payment, "Other"),
                ["PaymentOtherPaymentType"] = payment["OtherPaymentType"] ?? 0,
                ["PaymentTransactionNumber"] = payment["TransactionNumber"],
                ["RefundCash"] = 0m,
                ["RefundCashless"] = 0m,
                ["RefundOther"] = 0m,
                ["RefundBonus"] = 0m,
                ["RefundOtherPaymentType"] = payment["OtherPaymentType"] ?? 0,
                ["CustomerEmailOrPhone"] = (string)(card?["Profile"] as JObject)?["Phone"] ?? (string)(card?["Profile"] as JObject)?["Email"],
                ["Items"] = lines
            };
            store.Sales[id] = record;

            if (card != null)
                ApplyLoyalty(store, card, paid, Wire.Dec(payment, "Bonus"), soldOn, 1m);
            return Answer.Created(id.ToString());
        }

        /// <summary>
        /// The receipt line in the StatisticItem shape, with the product's title, article,
        /// barcodes and picture, and component titles.
        /// </summary>
        private static JObject StatisticItem(ServerStore store, JObject item, long id)
        {
            var product = store.Product(Wire.Id(item, "ProductId"));
            var components = new JArray((item["Components"] as JArray ?? new JArray()).OfType<JObject>().Select(c =>
            {
                var component = (JObject)c.DeepClone();
                component["Title"] = store.Product(Wire.Id(c, "ProductId"))?["Title"];
                return component;
            }));
            return new JObject
            {
                ["Id"] = id,
                ["ProductId"] = item["ProductId"],
                ["Title"] = product?["Title"],
                ["Article"] = product?["Article"],
                ["Barcodes"] = new JArray((product?["Barcodes"] as JArray ?? new JArray()).Select(b => b["Value"])),
                ["UnitTitle"] = item["UnitTitle"],
                ["BaseToUnitRatio"] = item["BaseToUnitRatio"],
                ["PricePerUnit"] = item["Price"],
                ["Amount"] = item["Amount"],
                ["Discount"] = item["Discount"],
                ["IsRefunded"] = false,
                ["IsPriceSetManually"] = item["IsPriceSetManually"] ?? false,
                ["Components"] = components,
                ["IsMarked"] = item["IsMarked"] ?? false,
                ["IsExcisable"] = item["IsExcisable"] ?? false,
                ["MarkingCode"] = item["MarkingCode"],
                ["IsComposite"] = components.Count > 0 || (bool?)product?["IsComposite"] == true,
                ["PictureUrl"] = product?["PictureURL"]
            };
        }

        /// <summary>
        /// Moves stock for a line, in base units (amount × base-to-unit ratio): a composite line
        /// by its components, a service not at all. Direction -1 sells, +1 gives back.
        /// </summary>
        private static void MoveLineStock(ServerStore store, Guid storeId, JObject line, decimal direction)
        {
            var amount = Wire.Dec(line, "Amount");
            var components = (line["Components"] as JArray ?? new JArray()).OfType<JObject>().ToList();
            if (components.Count > 0)
            {
                foreach (var component in components)
                    MoveProductStock(store, storeId, Wire.Id(component, "ProductId"),
                        direction * amount * Wire.Dec(component, "Amount") * Ratio(component));
                return;
            }

            MoveProductStock(store, storeId, Wire.Id(line, "ProductId"), direction * amount * Ratio(line));
        }

        private static void MoveProductStock(ServerStore store, Guid storeId, Guid productId, decimal delta)
        {
            var product = store.Product(productId);
            if (product != null && (int?)product["ProductType"] == 3) return;
            store.MoveStock(storeId, productId, delta);
        }

        private static decimal Ratio(JToken line)
        {
            var ratio = Wire.Dec(line, "BaseToUnitRatio");
            return ratio == 0m ? 1m : ratio;
        }

        private static Answer GetSale(ServerStore store, HttpContext context)
        {
            return store.Sales.TryGetValue(RouteGuid(context, "saleId"), out var record)
                ? Answer.Ok(record.Receipt.DeepClone())
                : Answer.Fail(Wire.NotFound, "Sale not found");
        }

        /// <summary>
        /// Receipts sold between from and to, newest first, filtered by partners, sellers,
        /// outlets and a search over the id, transaction number, titles, articles and barcodes.
        /// </summary>
        private static Answer GetSales(ServerStore store, HttpContext context)
        {
            var filter = Filter.FromQuery(context, "from", "to");
            var search = Wire.Query(context, "search")?.Trim();
            var receipts = store.Sales.Values
                .Where(s => filter.Matches(s.SoldOnUtc, s.PartnerId, Wire.Id(s.Receipt, "SellerId"), Wire.Id(s.Receipt, "OutletId")))
                .Where(s => string.IsNullOrEmpty(search) || Matches(s.Receipt, search))
                .OrderByDescending(s => s.SoldOnUtc)
                .Select(s => (JToken)s.Receipt)
                .ToList();
            return Answer.Ok(Wire.Page(receipts, Wire.QueryInt(context, "page", 1), Wire.QueryInt(context, "pageSize", 100)));
        }

        private static bool Matches(JObject receipt, string search)
        {
            bool Has(JToken value) => value != null && value.Type != JTokenType.Null
                && value.ToString().IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0;

            return Has(receipt["Id"]) || Has(receipt["PaymentTransactionNumber"]) || Has(receipt["CustomerEmailOrPhone"])
                || receipt["Items"].Any(i => Has(i["Title"]) || Has(i["Article"]) || i["Barcodes"].Any(Has));
        }

        #endregion

        #region Refunds and returns

        /// <summary>
        /// The lines a refund covers: one line (all of it or the amount given) or, without an
        /// item, every line not yet refunded. Null with a message when the request can't be met.
        /// </summary>
        private static List<(JObject Line, decimal Amount)> RefundLines(SaleRecord sale, long? itemId, decimal? amount, out string error)
        {
            error = null;
            var lines = sale.Receipt["Items"].OfType<JObject>().Where(l => (bool?)l["IsRefunded"] != true).ToList();
            if (!itemId.HasValue)
            {
                if (lines.Count == 0) error = "The sale is already refunded";
                return error == null ? lines.Select(l => (l, Wire.Dec(l, "Amount"))).ToList() : null;
            }

            var line = lines.FirstOrDefault(l => (long)l["Id"] == itemId.Value);
            if (line == null)
            {
                error = "The item is not in the sale or is already refunded";
                return null;
            }

            var lineAmount = Wire.Dec(line, "Amount");
            var refunded = amount ?? lineAmount;
            if (refunded < 0m || refunded > lineAmount)
            {
                error = $"The amount must be from 0 to {lineAmount}";
                return null;
            }

            return new List<(JObject, decimal)> { (line, refunded) };
        }

        private static decimal RefundMoney(SaleRecord sale, List<(JObject Line, decimal Amount)> lines)
        {
            return lines.Sum(l => Math.Round(sale.LineMoney[(long)l.Line["Id"]] * l.Amount / Wire.Dec(l.Line, "Amount"), 2));
        }

        /// <summary>
        /// Splits the money back over the channels the sale was paid by, in proportion to what
        /// each channel still holds (bonuses go back to the card, card payments to the card).
        /// </summary>
        private static JObject ProposePayment(SaleRecord sale, decimal money)
        {
            var left = Channels.ToDictionary(ch => ch, ch =>
                Wire.Dec(sale.Receipt, "Payment" + ch) - (sale.Refunded.TryGetValue(ch, out var r) ? r : 0m));
            var total = left.Values.Sum();
            var payment = new JObject();
            foreach (var ch in Channels)
                payment[ch] = total <= 0m ? 0m : Math.Round(money * left[ch] / total, 2);
            var gap = money - Channels.Sum(ch => (decimal)payment[ch]);
            if (gap != 0m)
            {
                var largest = total <= 0m ? "Cash" : Channels.OrderByDescending(ch => left[ch]).First();
                payment[largest] = (decimal)payment[largest] + gap;
            }

            payment["OtherPaymentType"] = sale.Receipt["PaymentOtherPaymentType"];
            return payment;
        }

        private static Answer GetRefundTemplate(ServerStore store, HttpContext context)
        {
            if (!store.Sales.TryGetValue(RouteGuid(context, "saleId"), out var sale))
                return Answer.Fail(Wire.NotFound, "Sale not found");
            var itemId = Wire.QueryLong(context, "itemId");
            var lines = RefundLines(sale, itemId, Wire.QueryDecimal(context, "amount"), out var error);
            if (lines == null)
                return Answer.Fail(Wire.BadRequest, error);
            var payment = ProposePayment(sale, RefundMoney(sale, lines));
            return Answer.Ok(new JObject
            {
                ["SaleId"] = sale.Receipt["Id"],
                ["ItemId"] = itemId,
                ["RefundSum"] = Wire.Dec(payment, "Cash") + Wire.Dec(payment, "Cashless") + Wire.Dec(payment, "Other"),
                ["RefundBonus"] = Wire.Dec(payment, "Bonus")
            });
        }

        /// <summary>
        /// A refund pays back what the lines earned, split over the channels as the client chose
        /// (the split must add up to that money).
        /// </summary>
        private static Answer PostRefund(ServerStore store, JObject refund, JObject me)
        {
            if (!store.Sales.TryGetValue(Wire.Id(refund, "SaleId"), out var sale))
                return Answer.Fail(Wire.NotFound, "Sale not found");
            var lines = RefundLines(sale, (long?)refund["ItemId"], (decimal?)refund["Amount"], out var error);
            if (lines == null)
                return Answer.Fail(Wire.BadRequest, error);

            return SettleRefund(store, sale, lines, refund["Payment"] as JObject, me, () => Answer.Ok());
        }

        /// <summary>
        /// Pays back what the lines earned, split over the channels as the client chose (the split
        /// must add up to that money; without one the sale's own split is used).
        /// </summary>
        private static Answer SettleRefund(ServerStore store, SaleRecord sale, List<(JObject Line, decimal Amount)> lines, JObject payment, JObject me, Func<Answer> done)
        {
            if (lines.All(l => l.Amount == 0m))
                return Answer.Fail(Wire.BadRequest, "Nothing to refund");
            var money = RefundMoney(sale, lines);
            payment = payment ?? ProposePayment(sale, money);
            var paidBack = Channels.Sum(ch => Wire.Dec(payment, ch));
            if (Math.Abs(paidBack - money) > 0.01m)
                return Answer.Fail(Wire.BadRequest, $"The refund pays back {paidBack}, but the items are worth {money}");

            RecordRefund(store, sale, lines, payment, me);
            return done();
        }

        /// <summary>
        /// A return gives back an amount of one product of the sale (from its first line not yet
        /// refunded that holds enough) with the money in Refund; answers the return's number.
        /// </summary>
        private static Answer PostReturns(ServerStore store, JObject returns, JObject me)
        {
            if (!store.Sales.TryGetValue(Wire.Id(returns, "SaleId"), out var sale))
                return Answer.Fail(Wire.NotFound, "Sale not found");
            var productId = Wire.Id(returns, "ProductId");
            var amount = Wire.Dec(returns, "Amount");
            var candidates = sale.Receipt["Items"].Where(l => (bool?)l["IsRefunded"] != true && Wire.Id(l, "ProductId") == productId).ToList();
            var line = candidates.FirstOrDefault(l => Wire.Dec(l, "Amount") >= amount) ?? candidates.FirstOrDefault();
            if (line == null)
                return Answer.Fail(Wire.BadRequest, "The product is not in the sale or is already refunded");
            var lines = RefundLines(sale, (long)line["Id"], amount, out var error);
            if (lines == null)
                return Answer.Fail(Wire.BadRequest, error);
            return SettleRefund(store, sale, lines, returns["Refund"] as JObject, me, () => Answer.Created(store.NextReturnId++));
        }

        /// <summary>
        /// Marks the lines refunded (a part of a line is split off as its own refunded line),
        /// puts the goods back into the store, records the money for the statistics and settles
        /// the loyalty card.
        /// </summary>
        private static void RecordRefund(ServerStore store, SaleRecord sale, List<(JObject Line, decimal Amount)> lines, JObject payment, JObject me)
        {
            var record = new RefundRecord
            {
                SaleId = Wire.Id(sale.Receipt, "Id"),
                OutletId = Wire.Id(sale.Receipt, "OutletId"),
                PartnerId = sale.PartnerId,
                SellerId = Wire.Id(me, "Id"),
                RefundedOnUtc = DateTime.UtcNow,
                Payment = (JObject)payment.DeepClone()
            };
            var items = (JArray)sale.Receipt["Items"];
            foreach (var (line, amount) in lines)
            {
                var lineId = (long)line["Id"];
                var lineAmount = Wire.Dec(line, "Amount");
                var refundedLine = line;
                var money = Math.Round(sale.LineMoney[lineId] * amount / lineAmount, 2);
                if (amount < lineAmount)
                {
                    refundedLine = (JObject)line.DeepClone();
                    refundedLine["Id"] = store.NextItemId++;
                    refundedLine["Amount"] = amount;
                    refundedLine["Discount"] = Math.Round(Wire.Dec(line, "Discount") * amount / lineAmount, 2);
                    line["Amount"] = lineAmount - amount;
                    line["Discount"] = Wire.Dec(line, "Discount") - Wire.Dec(refundedLine, "Discount");
                    sale.LineMoney[lineId] -= money;
                    sale.LineMoney[(long)refundedLine["Id"]] = money;
                    items.Insert(items.IndexOf(line) + 1, refundedLine);
                }

                refundedLine["IsRefunded"] = true;
                record.Lines.Add((refundedLine, money));
                MoveLineStock(store, sale.StoreId, refundedLine, 1m);
            }

            foreach (var ch in Channels)
            {
                sale.Refunded[ch] = (sale.Refunded.TryGetValue(ch, out var r) ? r : 0m) + Wire.Dec(payment, ch);
                sale.Receipt["Refund" + ch] = sale.Refunded[ch];
            }

            if (Wire.Dec(payment, "Other") != 0m)
                sale.Receipt["RefundOtherPaymentType"] = payment["OtherPaymentType"] ?? sale.Receipt["PaymentOtherPaymentType"];
            store.Refunds.Add(record);

            if (sale.ReferralCardNumber != null && store.ReferralCards.TryGetValue(sale.ReferralCardNumber, out var card))
                ApplyLoyalty(store, card, record.Lines.Sum(l => l.Money), Wire.Dec(payment, "Bonus"), record.RefundedOnUtc, -1m);
        }

        #endregion

        #region Statistics

        /// <summary>
        /// The filters of the statistics reads: a time range and optional partners, sellers and
        /// outlets (arrays, or the single userId / departmentId / partnerId of the "my" and
        /// "outlet" reads).
        /// </summary>
        private sealed class Filter
        {
            public DateTime From;
            public DateTime To;
            public Guid[] Partners;
            public Guid[] Sellers;
            public Guid[] Outlets;

            public static Filter FromQuery(HttpContext context, string fromName, string toName)
            {
                Guid[] One(string name) => Wire.QueryGuid(context, name) is Guid id ? new[] { id } : null;

                return new Filter
                {
                    From = Wire.QueryDate(context, fromName) ?? DateTime.MinValue,
                    To = Wire.QueryDate(context, toName) ?? DateTime.MaxValue,
                    Partners = Wire.QueryGuids(context, "partnerIds") ?? One("partnerId"),
                    Sellers = Wire.QueryGuids(context, "sellerIds") ?? One("userId"),
                    Outlets = Wire.QueryGuids(context, "outletIds") ?? One("departmentId")
                };
            }

            public bool Matches(DateTime whenUtc, Guid partnerId, Guid sellerId, Guid outletId)
            {
                return whenUtc >= From && whenUtc <= To
                    && (Partners == null || Partners.Contains(partnerId))
                    && (Sellers == null || Sellers.Contains(sellerId))
                    && (Outlets == null || Outlets.Contains(outletId));
            }
        }

        private static List<SaleRecord> SalesIn(ServerStore store, Filter f) =>
            store.Sales.Values.Where(s => f.Matches(s.SoldOnUtc, s.PartnerId, Wire.Id(s.Receipt, "SellerId"), Wire.Id(s.Receipt, "OutletId"))).ToList();

        private static List<RefundRecord> RefundsIn(ServerStore store, Filter f) =>
            store.Refunds.Where(r => f.Matches(r.RefundedOnUtc, r.PartnerId, r.SellerId, r.OutletId)).ToList();

        private static decimal Paid(SaleRecord sale) => Channels.Sum(ch => Wire.Dec(sale.Receipt, "Payment" + ch));

        /// <summary>
        /// Sales and refunds per hour (a range of up to a day) or per day, from the range's start:
        /// Price is money, Count receipts, Amount goods, Average money per receipt; Total is sales
        /// less refunds over the sales' receipts.
        /// </summary>
        private static Answer TimeSeries(ServerStore store, HttpContext context)
        {
            var filter = Filter.FromQuery(context, "startTime", "endTime");
            if (filter.From == DateTime.MinValue || filter.To == DateTime.MaxValue || filter.To < filter.From)
                return Answer.Fail(Wire.BadRequest, "startTime and endTime are required");
            var step = filter.To - filter.From <= TimeSpan.FromDays(1) ? TimeSpan.FromHours(1) : TimeSpan.FromDays(1);
            var sales = SalesIn(store, filter);
            var refunds = RefundsIn(store, filter);

            JObject Block(decimal price, decimal count, decimal amount) => new JObject
            {
                ["Amount"] = amount,
                ["Average"] = count == 0m ? 0m : Math.Round(price / count, 2),
                ["Count"] = count,
                ["Price"] = price
            };

            var series = new JArray();
            for (var start = filter.From; start < filter.To; start += step)
            {
                var end = start + step;
                var s = sales.Where(x => x.SoldOnUtc >= start && x.SoldOnUtc < end).ToList();
                var r = refunds.Where(x => x.RefundedOnUtc >= start && x.RefundedOnUtc < end).ToList();
                var salesPrice = s.Sum(Paid);
                var salesAmount = s.Sum(x => x.Receipt["Items"].Sum(i => Wire.Dec(i, "Amount")));
                var refundsPrice = r.Sum(x => x.Lines.Sum(l => l.Money));
                var refundsAmount = r.Sum(x => x.Lines.Sum(l => Wire.Dec(l.Item, "Amount")));
                series.Add(new JObject
                {
                    ["Time"] = DateTime.SpecifyKind(start, DateTimeKind.Utc),
                    ["Sales"] = Block(salesPrice, s.Count, salesAmount),
                    ["Refunds"] = Block(refundsPrice, r.Count, refundsAmount),
                    ["Total"] = Block(salesPrice - refundsPrice, s.Count, salesAmount - refundsAmount)
                });
            }

            return Answer.Ok(series);
        }

        /// <summary>
        /// Money taken and paid back by channel (PaymentData shape); Total is the difference.
        /// </summary>
        private static Answer PaymentTypes(ServerStore store, HttpContext context)
        {
            var filter = Filter.FromQuery(context, "startTime", "endTime");
            var sales = SalesIn(store, filter);
            var refunds = RefundsIn(store, filter);

            JObject Data(Func<string, decimal> sum, JToken otherType) => new JObject
            {
                ["Cash"] = sum("Cash"),
                ["Cashless"] = sum("Cashless"),
                ["Bonus"] = sum("Bonus"),
                ["Other"] = sum("Other"),
                ["OtherPaymentType"] = otherType ?? 0,
                ["TransactionType"] = null,
                ["TransactionNumber"] = null,
                ["TransactionRef"] = null
            };

            var otherPaymentType = sales.Where(s => Wire.Dec(s.Receipt, "PaymentOther") > 0m)
                .Select(s => s.Receipt["PaymentOtherPaymentType"]).LastOrDefault();
            Func<string, decimal> sold = ch => sales.Sum(s => Wire.Dec(s.Receipt, "Payment" + ch));
            Func<string, decimal> paidBack = ch => refunds.Sum(r => Wire.Dec(r.Payment, ch));
            return Answer.Ok(new JObject
            {
                ["Sales"] = Data(sold, otherPaymentType),
                ["Refunds"] = Data(paidBack, otherPaymentType),
                ["Total"] = Data(ch => sold(ch) - paidBack(ch), otherPaymentType)
            });
        }

        /// <summary>
        /// Money by payment type (1 cash, 2 cashless, 3 bonus, 4 other, per other-payment type)
        /// for sales, refunds and their difference.
        /// </summary>
        private static Answer PieChart(ServerStore store, HttpContext context)
        {
            var filter = Filter.FromQuery(context, "from", "to");
            var sales = SalesIn(store, filter)
                .SelectMany(s => Channels.Select(ch => (ch, Other: (int?)s.Receipt["PaymentOtherPaymentType"] ?? 0, Money: Wire.Dec(s.Receipt, "Payment" + ch))))
                .ToList();
            var refunds = RefundsIn(store, filter)
                .SelectMany(r => Channels.Select(ch => (ch, Other: (int?)r.Payment["OtherPaymentType"] ?? 0, Money: Wire.Dec(r.Payment, ch))))
                .ToList();

            var keys = sales.Concat(refunds).Where(x => x.Money != 0m)
                .Select(x => (x.ch, Other: x.ch == "Other" ? x.Other : 0)).Distinct().ToList();

            JObject Values(Func<string, int, decimal> money) => new JObject
            {
                ["Values"] = new JArray(keys.Select(k => new JObject
                {
                    ["Amount"] = money(k.ch, k.Other),
                    ["PaymentType"] = Array.IndexOf(Channels, k.ch) + 1,
                    ["OtherPaymentType"] = k.Other
                }))
            };

            decimal Sum(List<(string ch, int Other, decimal Money)> list, string ch, int other) =>
                list.Where(x => x.ch == ch && (ch != "Other" || x.Other == other)).Sum(x => x.Money);

            return Answer.Ok(new JObject
            {
                ["Sales"] = Values((ch, o) => Sum(sales, ch, o)),
                ["Refunds"] = Values((ch, o) => Sum(refunds, ch, o)),
                ["Total"] = Values((ch, o) => Sum(sales, ch, o) - Sum(refunds, ch, o))
            });
        }

        /// <summary>
        /// Goods and money per product, sold, refunded and net. Mode 0 counts lines as sold
        /// (composites as themselves), mode 1 counts composites by their components, mode 2 only
        /// the components of composites; a component's money is its share of the line by amount.
        /// Optional category filter on the product's categories.
        /// </summary>
        private static Answer ProductRating(ServerStore store, HttpContext context)
        {
            var filter = Filter.FromQuery(context, "from", "to");
            var mode = Wire.QueryInt(context, "mode", 0);
            var categories = Wire.QueryGuids(context, "categoryIds");
            var rows = new Dictionary<Guid, (decimal SoldAmount, decimal SoldMoney, decimal BackAmount, decimal BackMoney, string Unit)>();

            void Add(JObject line, decimal money, bool refund)
            {
                var lineAmount = Wire.Dec(line, "Amount");
                var components = (line["Components"] as JArray ?? new JArray()).OfType<JObject>().ToList();
                var parts = new List<(Guid Product, decimal Amount, decimal Money, string Unit)>();
                if (components.Count == 0 || mode == 0)
                {
                    if (mode != 2 || components.Count > 0)
                        parts.Add((Wire.Id(line, "ProductId"), lineAmount, money, (string)line["UnitTitle"]));
                }
                else
                {
                    var total = components.Sum(c => Wire.Dec(c, "Amount"));
                    parts.AddRange(components.Select(c => (Wire.Id(c, "ProductId"), lineAmount * Wire.Dec(c, "Amount"),
                        total == 0m ? 0m : Math.Round(money * Wire.Dec(c, "Amount") / total, 2), (string)c["UnitTitle"])));
                }

                foreach (var part in parts)
                {
                    var product = store.Product(part.Product);
                    if (categories != null && !(product?["Categories"] as JArray ?? new JArray()).Any(c => categories.Contains(Guid.Parse((string)c))))
                        continue;
                    rows.TryGetValue(part.Product, out var row);
                    row.Unit = row.Unit ?? part.Unit;
                    if (refund) { row.BackAmount += part.Amount; row.BackMoney += part.Money; }
                    else { row.SoldAmount += part.Amount; row.SoldMoney += part.Money; }
                    rows[part.Product] = row;
                }
            }

            foreach (var sale in SalesIn(store, filter))
            foreach (var line in sale.Receipt["Items"].OfType<JObject>())
                Add(line, sale.LineMoney[(long)line["Id"]], false);
            foreach (var refund in RefundsIn(store, filter))
            foreach (var (line, money) in refund.Lines)
                Add(line, money, true);

            var result = rows.OrderByDescending(r => r.Value.SoldMoney - r.Value.BackMoney).Select(r =>
            {
                var product = store.Product(r.Key);
                return new JObject
                {
                    ["Data"] = new JObject { ["Id"] = r.Key, ["Title"] = product?["Title"], ["Article"] = product?["Article"] },
                    ["Amount"] = new JObject
                    {
                        ["Sales"] = r.Value.SoldAmount, ["Refunds"] = r.Value.BackAmount,
                        ["Total"] = r.Value.SoldAmount - r.Value.BackAmount, ["UnitTitle"] = r.Value.Unit
                    },
                    ["Money"] = new JObject
                    {
                        ["Sales"] = r.Value.SoldMoney, ["Refunds"] = r.Value.BackMoney,
                        ["Total"] = r.Value.SoldMoney - r.Value.BackMoney, ["UnitTitle"] = null
                    }
                };
            });
            return Answer.Ok(new JArray(result));
        }

        #endregion
    }
}
