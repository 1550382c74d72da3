// Stand-in for the shop's cloud server: stocktakes and store documents (with versions and attachments).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace CydevelServer
{
    /// <summary>
    /// A store document: its header (StoreDocumentGet shape), its lines as sent (StoreDocumentItem
    /// shape), a snapshot of both at every save or status change, and its attachments.
    /// </summary>
    internal sealed class DocumentRecord
    {
        public JObject Header;
        public List<JObject> Items = new List<JObject>();
        public Guid CreatedBy;
        public DateTime CreatedOnUtc;
        public readonly List<(JObject Version, JObject Header, List<JObject> Items)> Snapshots = new List<(JObject, JObject, List<JObject>)>();
        public readonly List<JObject> Attachments = new List<JObject>();
    }

    internal static partial class Routes
    {
        private const int InProgress = 0, AwaitingAcceptance = 1, Canceled = 2;
        private const int Draft = 1, Applied = 2, Deleted = 3;
        private const int Movement = 1, Retrieval = 2, Placement = 3, SaleDocument = 4, ReturnDocument = 5;

        private static void MapDocuments(ServerStore store, Action<string, string, Handler> on)
        {
            on("GET", "stocktakes", (c, b, u) => GetStocktakes(store, c));
            on("POST", "stocktakes", (c, b, u) => OpenStocktake(store, b as JObject));
            on("PUT", "stocktakes/{stocktakeId}", (c, b, u) => UpdateStocktake(store, c, b as JObject));

            on("GET", "storedocuments", (c, b, u) => GetDocuments(store, c));
            on("POST", "storedocuments", (c, b, u) => SaveDocument(store, b as JObject, u));
            on("GET", "storedocuments/{documentId}", (c, b, u) => WithDocument(store, c, d => Answer.Ok(d.Header.DeepClone())));
            on("DELETE", "storedocuments/{documentId}", (c, b, u) => WithDocument(store, c, d =>
                ChangeStatus(store, d, Wire.QueryInt(c, "type", 0), Deleted, u)));
            on("GET", "storedocuments/{documentId}/items", (c, b, u) => WithDocument(store, c, d => Answer.Ok(FullItems(store, d.Items))));
            on("PUT", "storedocuments/{documentId}/status", (c, b, u) => WithDocument(store, c, d =>
                ChangeStatus(store, d, Wire.ParseEnum((string)Prop(b, "type"), DocumentTypeNames) ?? 0,
                    Wire.ParseEnum((string)Prop(b, "status"), DocumentStatusNames) ?? 0, u)));
            on("GET", "storedocuments/{documentId}/versions", (c, b, u) => WithDocument(store, c, d =>
                Answer.Ok(new JArray(d.Snapshots.Select(s => s.Version.DeepClone()).Reverse()))));
            on("GET", "storedocuments/{documentId}/snapshots/{snapshotId}", (c, b, u) => WithSnapshot(store, c, s => Answer.Ok(s.Header.DeepClone())));
            on("GET", "storedocuments/{documentId}/snapshots/{snapshotId}/items", (c, b, u) => WithSnapshot(store, c, s => Answer.Ok(FullItems(store, s.Items))));
            on("GET", "storedocuments/{documentId}/files", (c, b, u) => WithDocument(store, c, d => Answer.Ok(Wire.ToArray(d.Attachments))));
            on("POST", "storedocuments/{documentId}/files", (c, b, u) => WithDocument(store, c, d => AttachFiles(d, b as JObject, u)));
            on("DELETE", "storedocuments/{documentId}/files/{attachmentId}", (c, b, u) => WithDocument(store, c, d =>
                d.Attachments.RemoveAll(a => Wire.Id(a, "Id") == RouteGuid(c, "attachmentId")) > 0
                    ? Answer.Ok()
                    : Answer.Fail(Wire.NotFound, "Attachment not found")));
        }

        #region Stocktakes

        /// <summary>A stocktake in the StocktakeGetDto / StocktakePostDto shape.</summary>
        private static JObject StocktakeView(JObject stocktake) => new JObject
        {
            ["Id"] = stocktake["Id"],
            ["Status"] = stocktake["State"],
            ["StoreId"] = stocktake["StoreId"],
            ["InspectorId"] = stocktake["InspectorId"],
            ["IsPartial"] = stocktake["IsPartial"]
        };

        /// <summary>
        /// Filters by states and by store and inspector ids; the client types those two as numbers,
        /// which match no store or user here (ids are Guids), so only Guid values can match.
        /// </summary>
        private static Answer GetStocktakes(ServerStore store, HttpContext context)
        {
            var states = Wire.QueryArray(context, "stateIds")?.Select(s => Wire.ParseEnum(s, StocktakeStateNames)).ToArray();
            var stores = Wire.QueryArray(context, "storeIds");
            var inspectors = Wire.QueryArray(context, "inspectorIds");
            var list = store.Stocktakes.Values
                .Where(s => states == null || states.Contains((int)s["State"]))
                .Where(s => stores == null || stores.Contains((string)s["StoreId"], StringComparer.OrdinalIgnoreCase))
                .Where(s => inspectors == null || inspectors.Contains((string)s["InspectorId"], StringComparer.OrdinalIgnoreCase))
                .OrderByDescending(s => (DateTime)s["OpenedOn"])
                .Select(s => (JToken)StocktakeView(s))
                .ToList();
            return Answer.Ok(Wire.Page(list, Wire.QueryInt(context, "page", 1), Wire.QueryInt(context, "pageSize", 100)));
        }

        private static readonly Dictionary<string, int> StocktakeStateNames = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            ["None"] = -1, ["InProgress"] = 0, ["AwaitingAcceptance"] = 1, ["Canceled"] = 2, ["Accepted"] = 3, ["Refused"] = 4
        };

        /// <summary>
        /// Opens a stocktake of a known store; a store has one stocktake in progress at a time.
        /// </summary>
        private static Answer OpenStocktake(ServerStore store, JObject request)
        {
            Guid.TryParse((string)Prop(request, "storeId"), out var storeId);
            Guid.TryParse((string)Prop(request, "inspectorId"), out var inspectorId);
            if (!store.IsStore(storeId))
                return Answer.Fail(Wire.NotFound, "Store not found");
            if (!store.Users.ContainsKey(inspectorId))
                return Answer.Fail(Wire.BadRequest, "Inspector not found");
            if (store.Stocktakes.Values.Any(t => Wire.Id(t, "StoreId") == storeId && (int)t["State"] == InProgress))
                return Answer.Fail(Wire.Conflict, "The store already has a stocktake in progress");

            var stocktake = new JObject
            {
                ["Id"] = Guid.NewGuid(),
                ["State"] = InProgress,
                ["StoreId"] = storeId,
                ["InspectorId"] = inspectorId,
                ["IsPartial"] = (bool?)Prop(request, "isPartial") ?? false,
                ["OpenedOn"] = DateTime.UtcNow,
                ["Items"] = new JArray()
            };
            store.Stocktakes[(Guid)stocktake["Id"]] = stocktake;
            return Answer.Created(StocktakeView(stocktake));
        }

        /// <summary>
        /// A stocktake in progress is sent for acceptance with its counted items, or cancelled;
        /// any other change conflicts with its state.
        /// </summary>
        private static Answer UpdateStocktake(ServerStore store, HttpContext context, JObject update)
        {
            if (!store.Stocktakes.TryGetValue(RouteGuid(context, "stocktakeId"), out var stocktake))
                return Answer.Fail(Wire.NotFound, "Stocktake not found");
            var state = Wire.ParseEnum((string)update?["State"], StocktakeStateNames);
            if (state != AwaitingAcceptance && state != Canceled)
                return Answer.Fail(Wire.BadRequest, "A stocktake can be sent for acceptance or cancelled");
            if ((int)stocktake["State"] != InProgress)
                return Answer.Fail(Wire.Conflict, "The stocktake is no longer in progress");

            stocktake["State"] = state.Value;
            if (state == AwaitingAcceptance)
            {
                stocktake["Items"] = new JArray((update["Items"] as JArray ?? new JArray()).Select(t => new JObject
                {
                    ["ProductId"] = t["ProductId"],
                    ["Amount"] = t["Amount"]
                }));
            }

            return Answer.Ok();
        }

        #endregion

        #region Store documents

        private static readonly Dictionary<string, int> DocumentTypeNames = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            ["Movement"] = Movement, ["Retrieval"] = Retrieval, ["Placement"] = Placement, ["Sale"] = SaleDocument, ["Return"] = ReturnDocument
        };

        private static readonly Dictionary<string, int> DocumentStatusNames = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            ["Creating"] = -99, ["Draft"] = Draft, ["Applied"] = Applied, ["Deleted"] = Deleted
        };

        private static Answer WithDocument(ServerStore store, HttpContext context, Func<DocumentRecord, Answer> action)
        {
            return store.StoreDocuments.TryGetValue(RouteGuid(context, "documentId"), out var document)
                ? action(document)
                : Answer.Fail(Wire.NotFound, "Store document not found");
        }

        private static Answer WithSnapshot(ServerStore store, HttpContext context, Func<(JObject Version, JObject Header, List<JObject> Items), Answer> action)
        {
            return WithDocument(store, context, d =>
            {
                var snapshotId = RouteGuid(context, "snapshotId");
                var snapshot = d.Snapshots.FirstOrDefault(s => Wire.Id(s.Version, "SnapshotId") == snapshotId);
                return snapshot.Version == null ? Answer.Fail(Wire.NotFound, "Snapshot not found") : action(snapshot);
            });
        }

        /// <summary>
        /// Documents of a store (as source or destination) last edited or applied in the range,
        /// optionally of one type, status and author, newest first; TotalCostOfSales adds up the
        /// listed documents.
        /// </summary>
        private static Answer GetDocuments(ServerStore store, HttpContext context)
        {
            var from = Wire.QueryDate(context, "startDate") ?? DateTime.MinValue;
            var to = Wire.QueryDate(context, "endDate") ?? DateTime.MaxValue;
            var storeId = Wire.QueryGuid(context, "storeId");
            var type = Wire.ParseEnum(Wire.Query(context, "type"), DocumentTypeNames);
            var status = Wire.ParseEnum(Wire.Query(context, "status"), DocumentStatusNames);
            var createdBy = Wire.QueryGuid(context, "createdBy");

            var documents = store.StoreDocuments.Values
                .Where(d => (Wire.Date(d.Header, "AppliedOn") ?? Wire.Date(d.Header, "LastEditOn")) is DateTime when && when >= from && when <= to)
                .Where(d => storeId == null || Wire.Id(d.Header, "FromStoreId") == storeId || Wire.Id(d.Header, "ToStoreId") == storeId)
                .Where(d => type == null || (int)d.Header["DocumentType"] == type)
                .Where(d => status == null ? (int)d.Header["Status"] != Deleted : (int)d.Header["Status"] == status)
                .Where(d => createdBy == null || d.CreatedBy == createdBy)
                .OrderByDescending(d => Wire.Date(d.Header, "LastEditOn"))
                .ToList();
            var page = Wire.Page(documents.Select(d => (JToken)d.Header).ToList(), Wire.QueryInt(context, "page", 1), Wire.QueryInt(context, "pageSize", 100));
            page["TotalCostOfSales"] = documents.Sum(d => Wire.Dec(d.Header, "TotalCostOfSales"));
            return Answer.Ok(page);
        }

        private static string StoreTitle(ServerStore store, Guid? storeId)
        {
            if (storeId == null || storeId == Guid.Empty) return null;
            return (string)store.Outlets.FirstOrDefault(o => Wire.Id(o, "StoreId") == storeId)?["Title"]
                   ?? (string)store.Stores.FirstOrDefault(s => Wire.Id(s, "Id") == storeId)?["Title"];
        }

        /// <summary>
        /// Creates the document under the client's id, or replaces a draft's contents; Apply
        /// applies it (stock moves) and otherwise it stays a draft. Every save is a new version.
        /// </summary>
        private static Answer SaveDocument(ServerStore store, JObject posted, JObject me)
        {
            var id = Wire.Id(posted, "Id");
            if (id == Guid.Empty)
                return Answer.Fail(Wire.BadRequest, "Document id is required");
            var type = Wire.ParseEnum((string)posted["Type"], DocumentTypeNames) ?? 0;
            if (!DocumentTypeNames.ContainsValue(type))
                return Answer.Fail(Wire.BadRequest, "Unknown document type");
            var source = Wire.Id(posted, "SourceStoreId");
            var destination = Wire.Id(posted, "DestinationStoreId");
            var needsSource = type == Movement || type == Retrieval || type == SaleDocument;
            var needsDestination = type == Movement || type == Placement || type == ReturnDocument;
            if (needsSource && !store.IsStore(source) || needsDestination && !store.IsStore(destination))
                return Answer.Fail(Wire.BadRequest, "The document's stores are missing or unknown");
            if (type == Movement && source == destination)
                return Answer.Fail(Wire.BadRequest, "A movement needs two different stores");

            if (store.StoreDocuments.TryGetValue(id, out var document))
            {
                var status = (int)document.Header["Status"];
                if (status != Draft)
                    return Answer.Fail(Wire.Conflict, "Only a draft can be changed");
                if ((int)document.Header["DocumentType"] != type)
                    return Answer.Fail(Wire.Conflict, "The document's type can't change");
            }
            else
            {
                document = new DocumentRecord
                {
                    CreatedBy = Wire.Id(me, "Id"),
                    CreatedOnUtc = DateTime.UtcNow,
                    Header = new JObject
                    {
                        ["Id"] = id,
                        ["Number"] = store.NextDocumentNumber++.ToString("000000"),
                        ["DocumentType"] = type,
                        ["Status"] = Draft
                    }
                };
                store.StoreDocuments[id] = document;
            }

            document.Items = (posted["ItemsList"] as JArray ?? new JArray()).OfType<JObject>().Select(item =>
            {
                var line = (JObject)item.DeepClone();
                line["StoreDocumentId"] = id;
                if (Wire.Dec(line, "Total") == 0m)
                    line["Total"] = Wire.Dec(line, "Amount") * Wire.Dec(line, "PricePerUnit");
                return line;
            }).ToList();
            var header = document.Header;
            header["FromStoreId"] = needsSource ? (JToken)source : null;
            header["FromStoreTitle"] = needsSource ? StoreTitle(store, source) : null;
            header["ToStoreId"] = needsDestination ? (JToken)destination : null;
            header["ToStoreTitle"] = needsDestination ? StoreTitle(store, destination) : null;
            header["Comment"] = posted["Comment"];
            header["TotalCostOfSales"] = document.Items.Sum(i => Wire.Dec(i, "Total"));
            header["AppliedOn"] = null;
            header["LastEditOn"] = DateTime.UtcNow;

            if ((bool?)posted["Apply"] == true)
            {
                MoveDocumentStock(store, document, 1m);
                header["Status"] = Applied;
                header["AppliedOn"] = Wire.Date(posted, "AppliedOn") ?? DateTime.UtcNow;
            }

            Snapshot(document, me);
            return Answer.Ok(new JObject { ["Id"] = id, ["Number"] = header["Number"] });
        }

        /// <summary>
        /// Applying moves the stock, taking an applied document back to a draft or deleting it
        /// moves it back; a deleted document stays deleted. The type given must be the document's.
        /// </summary>
        private static Answer ChangeStatus(ServerStore store, DocumentRecord document, int type, int status, JObject me)
        {
            if ((int)document.Header["DocumentType"] != type)
                return Answer.Fail(Wire.BadRequest, "The type does not match the document");
            if (status != Draft && status != Applied && status != Deleted)
                return Answer.Fail(Wire.BadRequest, "Unknown status");
            var current = (int)document.Header["Status"];
            if (current == Deleted)
                return Answer.Fail(Wire.Conflict, "The document is deleted");
            if (current == status)
                return Answer.Ok();

            if (status == Applied)
            {
                MoveDocumentStock(store, document, 1m);
                document.Header["AppliedOn"] = DateTime.UtcNow;
            }
            else if (current == Applied)
            {
                MoveDocumentStock(store, document, -1m);
                document.Header["AppliedOn"] = null;
            }

            document.Header["Status"] = status;
            document.Header["LastEditOn"] = DateTime.UtcNow;
            Snapshot(document, me);
            return Answer.Ok();
        }

        /// <summary>
        /// Stock moves in base units (amount × base-to-unit ratio): out of the source store, into
        /// the destination store; direction -1 undoes it.
        /// </summary>
        private static void MoveDocumentStock(ServerStore store, DocumentRecord document, decimal direction)
        {
            var from = Wire.Id(document.Header, "FromStoreId");
            var to = Wire.Id(document.Header, "ToStoreId");
            foreach (var item in document.Items)
            {
                var amount = direction * Wire.Dec(item, "Amount") * Ratio(item);
                var productId = Wire.Id(item, "ProductId");
                if (from != Guid.Empty) MoveProductStock(store, from, productId, -amount);
                if (to != Guid.Empty) MoveProductStock(store, to, productId, amount);
            }
        }

        private static void Snapshot(DocumentRecord document, JObject me)
        {
            var version = new JObject
            {
                ["SnapshotId"] = Guid.NewGuid(),
                ["EditedBy"] = ((string)me["Surname"] + " " + (string)me["Name"]).Trim(),
                ["EditedDate"] = document.Header["LastEditOn"]
            };
            document.Snapshots.Add((version, (JObject)document.Header.DeepClone(), document.Items.Select(i => (JObject)i.DeepClone()).ToList()));
        }

        /// <summary>
        /// The lines in the StoreDocumentItemFullGet shape, completed from the catalogue
        /// (titles, article, categories, picture and the product's units).
        /// </summary>
        private static JArray FullItems(ServerStore store, List<JObject> items)
        {
            return new JArray(items.Select(item =>
            {
                var productId = Wire.Id(item, "ProductId");
                var product = store.Product(productId) ?? new JObject();
                var accountingUnitId = Wire.Id(product, "AccountingUnitId");
                var units = (product["Units"] as JArray ?? new JArray()).OfType<JObject>().ToList();
                var ratio = Ratio(item);
                var picture = (string)product["PictureURL"];
                return new JObject
                {
                    ["PicturePath"] = picture,
                    ["PictureUrl"] = picture,
                    ["Article"] = product["Article"],
                    ["Title"] = product["Title"],
                    ["Categories"] = string.Join(", ", (product["Categories"] as JArray ?? new JArray())
                        .Select(c => (string)store.Categories.FirstOrDefault(k => (string)k["Id"] == (string)c)?["Title"])
                        .Where(t => t != null)),
                    ["IsFranchisingGoods"] = false,
                    ["Id"] = item["Id"],
                    ["ProductId"] = productId,
                    ["Units"] = new JArray(units.Select(u => new JObject
                    {
                        ["ReadOnly"] = Wire.Id(u, "Id") == accountingUnitId,
                        ["IsDefault"] = Wire.Id(u, "Id") == accountingUnitId,
                        ["Measure"] = u["ProductMeasureValue"] ?? 0,
                        ["ProductId"] = productId,
                        ["Id"] = u["Id"],
                        ["Title"] = u["Title"],
                        ["BaseToUnitRatio"] = u["BaseToUnitRatio"],
                        ["BaseUnitId"] = Wire.Id(u, "Id") == accountingUnitId ? null : (JToken)accountingUnitId
                    })),
                    ["Amount"] = item["Amount"],
                    ["AmountInBaseUnit"] = Wire.Dec(item, "Amount") * ratio,
                    ["BaseToUnitRatio"] = ratio,
                    ["UnitTitle"] = item["UnitTitle"],
                    ["AccountingUnitTitle"] = units.FirstOrDefault(u => Wire.Id(u, "Id") == accountingUnitId)?["Title"],
                    ["Total"] = item["Total"],
                    ["AccountingUnitId"] = accountingUnitId,
                    ["PricePerBaseUnit"] = Wire.Dec(item, "PricePerBaseUnit") != 0m ? Wire.Dec(item, "PricePerBaseUnit") : Wire.Dec(item, "PricePerUnit") / ratio,
                    ["PricePerUnit"] = item["PricePerUnit"]
                };
            }));
        }

        /// <summary>
        /// Keeps the uploaded parts as attachments: each part's name is the attachment's title, its
        /// bytes travel back as a data: URL (there is no download route). Answers the list.
        /// </summary>
        private static Answer AttachFiles(DocumentRecord document, JObject form, JObject me)
        {
            var files = (form?["Files"] as JArray)?.OfType<JObject>().ToList();
            if (files == null || files.Count == 0)
                return Answer.Fail(Wire.BadRequest, "No files");
            foreach (var file in files)
            {
                document.Attachments.Add(new JObject
                {
                    ["Id"] = Guid.NewGuid(),
                    ["AuthorId"] = me["Id"],
                    ["AuthorName"] = ((string)me["Surname"] + " " + (string)me["Name"]).Trim(),
                    ["AuthorAvatarUrl"] = me["AvatarUrl"],
                    ["AttachedDateTime"] = DateTime.UtcNow,
                    ["Title"] = (string)file["FileName"] ?? (string)file["Name"],
                    ["DownloadUrl"] = $"data:{(string)file["ContentType"] ?? "application/octet-stream"};base64,{(string)file["Content"]}",
                    ["IsLocalFile"] = false
                });
            }

            return Answer.Ok(Wire.ToArray(document.Attachments));
        }

        #endregion
    }
}
