/*
 * Maps each server operation of the signed-in account to one HTTP call and returns the decoded
 * answer. Every public method builds a relative route, a query dictionary and, where needed, a
 * body, then goes through Get or Send into Request. Request fetches a current token through
 * GetActualToken, adds the bearer header and calls the subclass's MakeJsonRequest. It then makes
 * sure the returned package carries a code, filling it from the HTTP status when the body has
 * none. One async lock per instance serializes token renewal, and a renewed token is written back
 * through the account context before it is used.
 */
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.StoreDocuments.Models;
using Cydevel.Core.Features.StoreDocuments.Models.Attachments;
using Cydevel.Core.Features.StoreDocuments.Models.Get;
using Cydevel.Core.Features.StoreDocuments.Models.Post;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Category = Cydevel.Core.Database.TenantDatabase.Entities.Category;

namespace Cydevel.Core.Api.Cydevel.Rest
{
    /// <summary>
    /// The signed-in account's calls to the server. Every route is relative to the tenant's
    /// ".../api/v1/" base (see ApplicationRestApi.GetUrl), carries the account's access token in
    /// the AuthorizationHeaderName header, and its answer is unwrapped into a DataPackage. The
    /// token is renewed through the application API once its ExpirationDate has passed.
    /// Subclasses supply the HTTP transport.
    /// </summary>
    public abstract class RestApi : IRestApi
    {
        /// <summary>
        /// Supplies token renewal and the name of the authorization header; Request and
        /// GetActualToken both depend on it.
        /// </summary>
        private readonly IApplicationRestApi _applicationRestApi;
        private readonly AccountContext _accountContext;
        /// <summary>
        /// Every request runs through this logger's LogMethodAsync, so a transport call is never
        /// made without it.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// One lock per instance, so concurrent requests queue in GetActualToken and never start
        /// two renewals side by side.
        /// </summary>
        private readonly AsyncLock _tokenLock = new AsyncLock();

        /// <summary>
        /// All three dependencies are required; a null one throws ArgumentNullException here rather
        /// than at the first request.
        /// </summary>
        protected RestApi(IApplicationRestApi applicationRestApi, AccountContext accountContext, ILogger logger)
        {
            _applicationRestApi = applicationRestApi ?? throw new ArgumentNullException(nameof(applicationRestApi));
            _accountContext = accountContext ?? throw new ArgumentNullException(nameof(accountContext));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// The base address of the account's tenant.
        /// </summary>
        protected string Url => ApplicationRestApi.GetUrl(Tenant);

        /// <summary>
        /// Read on each use, so routes and token renewals follow whatever account the context holds
        /// at that moment.
        /// </summary>
        private string Tenant => _accountContext.Account.AccountId.Tenant;

        /// <summary>
        /// Transport contract: resourceUrl is relative to Url, headers already hold the bearer
        /// token when there is one, query values arrive already escaped by Format, files are (part
        /// name, local path) pairs, and arrayQuery holds keys with several values each. Request
        /// reads the result's Body, StatusCode and Message.
        /// </summary>
        protected abstract Task<Response<T>> MakeJsonRequest<T>(
            string resourceUrl,
            Method method,
            IDictionary<string, string> headers = null,
            IDictionary<string, string> query = null,
            object body = null,
            (string, string)[] files = null,
            IDictionary<string, string[]> arrayQuery = null);

        #region Versions

        /// <summary>
        /// The actual-version routes return the answer as a plain string; the version-info routes
        /// below return a VersionInfo. Only the platform segment differs between them.
        /// </summary>
        public Task<DataPackage<DataPackageCode, string>> GetAndroidActualVersion()
        {
            return Get<string>("versions/android/actual");
        }

        public Task<DataPackage<DataPackageCode, string>> GetWindowsActualVersion()
        {
            return Get<string>("versions/windows/actual");
        }

        public Task<DataPackage<DataPackageCode, string>> GetIosActualVersion()
        {
            return Get<string>("versions/ios/actual");
        }

        public Task<DataPackage<DataPackageCode, VersionInfo>> GetAndroidVersionInfo()
        {
            return Get<VersionInfo>("versions/android");
        }

        public Task<DataPackage<DataPackageCode, VersionInfo>> GetWindowsVersionInfo()
        {
            return Get<VersionInfo>("versions/windows");
        }

        public Task<DataPackage<DataPackageCode, VersionInfo>> GetIosVersionInfo()
        {
            return Get<VersionInfo>("versions/ios");
        }

        #endregion

        #region Account

        public Task<DataPackage<DataPackageCode, User>> GetUserData(Guid userId, DateTime clienTime)
        {
            // The local time goes along as clientTime in the round-trip format written by
            // Format(DateTime); the Guid in the route needs no escaping.
            return Get<User>($"users/{userId}", new Dictionary<string, string>
            {
                ["clientTime"] = Format(clienTime)
            });
        }

        public Task<DataPackage<DataPackageCode, Partner>> GetPartner(Guid partnerId)
        {
            return Get<Partner>($"partners/{partnerId}");
        }

        public Task<DataPackage<DataPackageCode>> HeartBeat()
        {
            // No body and no typed payload: the caller gets only the code and message.
            return Send(Method.POST, "heartbeat");
        }

        #endregion

        #region Catalogue

        public Task<DataPackage<DataPackageCode, SyncronizedPagedDataResponse<Product>>> GetItems(int page, int pageSize,
            bool includeBlockedSuppliers = true, bool includeBlockedProducts = true, Guid[] categories = null,
            Guid[] suppliers = null, DateTime? lastSync = null)
        {
            // Worked example: page 2, pageSize 50, no lastSync and the default flags give page=2,
            // pageSize=50, includeBlockedSuppliers=true and includeBlockedProducts=true. Category
            // and supplier filters are added only when those arrays are non-empty.
            var query = Paging(page, pageSize, lastSync);
            query["includeBlockedSuppliers"] = Format(includeBlockedSuppliers);
            query["includeBlockedProducts"] = Format(includeBlockedProducts);
            return Get<SyncronizedPagedDataResponse<Product>>("products", query, ArrayQuery(
                ("categories", Format(categories)),
                ("suppliers", Format(suppliers))));
        }

        public Task<DataPackage<DataPackageCode, Category[]>> GetCategories()
        {
            return Get<Category[]>("categories");
        }

        public Task<DataPackage<DataPackageCode, SyncronizedPagedDataResponse<AmountByGoodId>>> GetItemsAmount(Guid storeId,
            int page, int pageSize, DateTime? lastSync = null)
        {
            // Same paging query as GetItems, without extra filters; the store id travels in the
            // route.
            return Get<SyncronizedPagedDataResponse<AmountByGoodId>>($"stores/{storeId}/amounts", Paging(page, pageSize, lastSync));
        }

        public Task<DataPackage<DataPackageCode, SyncronizedPagedDataResponse<Price>>> GetItemsPrices(Guid priceListId,
            int page, int pageSize, DateTime? lastSync = null)
        {
            // The price list id is in the route; the query carries only paging and the optional
            // lastSync.
            return Get<SyncronizedPagedDataResponse<Price>>($"pricelists/{priceListId}/prices", Paging(page, pageSize, lastSync));
        }

        public Task<DataPackage<DataPackageCode, OutletPricesList[]>> GetOutletsPricesLists()
        {
            return Get<OutletPricesList[]>("pricelists");
        }

        #endregion

        #region Sales and refunds

        public Task<DataPackage<DataPackageCode, PagedData<StatisticSale>>> GetSales(int page, int pageSize, DateTime from,
            DateTime to, Guid[] partnerIds = null, Guid[] sellerIds = null, Guid[] outletIds = null, string search = null)
        {
            // Page, size and the date range are always sent; the three id filters follow
            // ArrayQuery, so an empty array is treated like null and adds no filter.
            var query = new Dictionary<string, string>
            {
                ["page"] = Format(page),
                ["pageSize"] = Format(pageSize),
                ["from"] = Format(from),
                ["to"] = Format(to)
            };
            // Added only when given; an empty string still goes as a search key with an empty
            // value.
            if (search != null)
                query["search"] = Uri.EscapeDataString(search);
            return Get<PagedData<StatisticSale>>("sales", query, ArrayQuery(
                ("partnerIds", Format(partnerIds)),
                ("sellerIds", Format(sellerIds)),
                ("outletIds", Format(outletIds))));
        }

        public Task<DataPackage<DataPackageCode, StatisticSale>> GetSale(Guid id)
        {
            return Get<StatisticSale>($"sales/{id}");
        }

        public Task<DataPackage<DataPackageCode, Guid>> SendSale(Sale sale)
        {
            // This method is not async, so the null check throws at the call itself, not inside
            // the returned task; the same holds for the other argument checks in this class.
            if (sale == null)
                throw new ArgumentNullException(nameof(sale));

            // Send<T> posts the sale as the body and reads the answer's payload as a Guid.
            return Send<Guid>(Method.POST, "sales", sale);
        }

        public Task<DataPackage<DataPackageCode, long>> SendReturns(Returns returns)
        {
            if (returns == null)
                throw new ArgumentNullException(nameof(returns));

            // The returns are posted as the body and the answer's payload is read as a long.
            return Send<long>(Method.POST, "returns", returns);
        }

        public Task<DataPackage<DataPackageCode, RefundTemplate>> GetRefundTemplate(Guid saleId, long? itemId, decimal? amount)
        {
            // Both parts are optional; with neither the query stays empty. Worked example: itemId
            // 7 and amount 1.5 give itemId=7 and amount=1.5, with a dot whatever the device's
            // culture.
            var query = new Dictionary<string, string>();
            if (itemId.HasValue)
                query["itemId"] = Format(itemId.Value);
            if (amount.HasValue)
                query["amount"] = Format(amount.Value);
            return Get<RefundTemplate>($"sales/{saleId}/refundtemplate", query);
        }

        public Task<DataPackage<DataPackageCode>> PostRefund(Refund refund)
        {
            if (refund == null)
                throw new ArgumentNullException(nameof(refund));

            // Only the code and message come back; no payload is read.
            return Send(Method.POST, "refunds", refund);
        }

        #endregion

        #region Stocktakes

        public Task<DataPackage<DataPackageCode, PagedData<StocktakeGetDto>>> GetStocktakes(int page = 1, int pageSize = 100,
            StocktakingState[] stateIds = null, long[] storeIds = null, long[] inspectorIds = null)
        {
            // Paging without lastSync; states go as their numeric values and store and inspector
            // ids as invariant numbers. Null or empty filter arrays are left out.
            return Get<PagedData<StocktakeGetDto>>("stocktakes", Paging(page, pageSize, null), ArrayQuery(
                ("stateIds", stateIds?.Select(t => Format((int)t)).ToArray()),
                ("storeIds", storeIds?.Select(Format).ToArray()),
                ("inspectorIds", inspectorIds?.Select(Format).ToArray())));
        }

        public Task<DataPackage<DataPackageCode, StocktakePostDto>> SendStocktake(Guid inspectorId, Guid storeId, bool isPartial)
        {
            // The body is an anonymous object with the three values; the answer's payload is read
            // as a StocktakePostDto.
            return Send<StocktakePostDto>(Method.POST, "stocktakes", new { inspectorId, storeId, isPartial });
        }

        public Task<DataPackage<DataPackageCode>> UpdateStocktake(Guid stocktakeId, Stocktake stocktake)
        {
            if (stocktake == null)
                throw new ArgumentNullException(nameof(stocktake));

            // The id travels in the route and the whole Stocktake as the body. Items is marked
            // only for the SQLite mapping, so it stays part of the object handed to the transport.
            return Send(Method.PUT, $"stocktakes/{stocktakeId}", stocktake);
        }

        #endregion

        #region Internet franchise

        public Task<DataPackage<DataPackageCode, InternetFranchiseOrder[]>> GetInternetFranchiseOrders(Guid departmentId,
            OrderStatus? status = null)
        {
            // departmentId is always sent; status goes as its numeric value only when given.
            var query = new Dictionary<string, string>
            {
                ["departmentId"] = Format(departmentId)
            };
            if (status.HasValue)
                query["status"] = Format((int)status.Value);
            return Get<InternetFranchiseOrder[]>("franchiseorders", query);
        }

        public Task<DataPackage<DataPackageCode, InternetFranchiseOrder>> GetInternetFranchiseOrder(long orderId)
        {
            return Get<InternetFranchiseOrder>($"franchiseorders/{orderId}");
        }

        public Task<DataPackage<DataPackageCode>> UpdateInternetFranchiseOrder(long orderId, ChangeInternetFranchiseOrder order)
        {
            if (order == null)
                throw new ArgumentNullException(nameof(order));

            // The order id is in the route and the change object is the PUT body.
            return Send(Method.PUT, $"franchiseorders/{orderId}", order);
        }

        #endregion

        #region Referral

        public Task<DataPackage<ReferralCode, ReferralCardStrategy[]>> GetReferralCardStrategies()
        {
            // Referral calls use ReferralCode as the code type, so Request's fallback maps the
            // HTTP status into ReferralCode rather than DataPackageCode.
            return Request<ReferralCode, ReferralCardStrategy[]>(Method.GET, "referral/cardstrategies");
        }

        public Task<DataPackage<ReferralCode, ReferralClient>> GetReferralClient(ReferralSession referralSession)
        {
            // SessionId escapes the session's id so that it fills exactly one path segment.
            return Request<ReferralCode, ReferralClient>(Method.GET, $"referral/sessions/{SessionId(referralSession)}/client");
        }

        public Task<DataPackage<ReferralCode>> CreateReferralClient(ReferralProfilePost referralProfile)
        {
            if (referralProfile == null)
                throw new ArgumentNullException(nameof(referralProfile));

            // No payload is needed, so the answer is read as object and Upcast keeps only the code
            // and message.
            return Upcast(Request<ReferralCode, object>(Method.POST, "referral/clients", body: referralProfile));
        }

        public Task<DataPackage<ReferralCode>> EditReferralCard(ReferralSession referralSession, ReferralCardPut referralCard)
        {
            if (referralCard == null)
                throw new ArgumentNullException(nameof(referralCard));

            // The route's id comes from the session and the body is the card change.
            return Upcast(Request<ReferralCode, object>(Method.PUT, $"referral/sessions/{SessionId(referralSession)}/card", body: referralCard));
        }

        public Task<DataPackage<ReferralCode, ReferralCard>> GetReferralCard(ReferralSession referralSession)
        {
            return Request<ReferralCode, ReferralCard>(Method.GET, $"referral/sessions/{SessionId(referralSession)}/card");
        }

        public Task<DataPackage<ReferralCode>> IssueReferralCard(ReferralCardPost referralCard)
        {
            if (referralCard == null)
                throw new ArgumentNullException(nameof(referralCard));

            // Same pattern as CreateReferralClient: POST the card, keep only the code and message.
            return Upcast(Request<ReferralCode, object>(Method.POST, "referral/cards", body: referralCard));
        }

        public Task<DataPackage<ReferralCode>> ConfirmReferralSession(ReferralSessionPut referralSession)
        {
            if (referralSession == null)
                throw new ArgumentNullException(nameof(referralSession));

            // The same object supplies both the route id, through SessionId, and the PUT body.
            return Upcast(Request<ReferralCode, object>(Method.PUT, $"referral/sessions/{SessionId(referralSession)}", body: referralSession));
        }

        public Task<DataPackage<ReferralCode, ReferralSession>> CreateReferralSession(ReferralSessionPost referralSessionPost)
        {
            if (referralSessionPost == null)
                throw new ArgumentNullException(nameof(referralSessionPost));

            // Unlike the other posts in this region, this one keeps a typed payload: the session
            // the server created.
            return Request<ReferralCode, ReferralSession>(Method.POST, "referral/sessions", body: referralSessionPost);
        }

        public Task<DataPackage<ReferralCode, bool>> IsReferralProfileExists(string cardNumber)
        {
            if (cardNumber == null)
                throw new ArgumentNullException(nameof(cardNumber));

            // The card number is escaped because the transport appends query values as they are.
            return Request<ReferralCode, bool>(Method.GET, "referral/profiles/exists", new Dictionary<string, string>
            {
                ["cardNumber"] = Uri.EscapeDataString(cardNumber)
            });
        }

        #endregion

        #region Statistics

        public Task<DataPackage<DataPackageCode, Series[]>> GetMyTimeSeries(DateTime startTime, DateTime endTime, Guid? userId,
            Guid? departmentId, Guid? partnerId)
        {
            // The my and outlet variants of each statistic share StatisticsQuery and differ only
            // in the route.
            return Get<Series[]>("statistics/timeseries/my", StatisticsQuery(startTime, endTime, userId, departmentId, partnerId));
        }

        public Task<DataPackage<DataPackageCode, Series[]>> GetOutletTimeSeries(DateTime startTime, DateTime endTime,
            Guid? userId, Guid? departmentId, Guid? partnerId)
        {
            return Get<Series[]>("statistics/timeseries/outlet", StatisticsQuery(startTime, endTime, userId, departmentId, partnerId));
        }

        public Task<DataPackage<DataPackageCode, PaymentType>> GetMyPaymentTypes(DateTime startTime, DateTime endTime,
            Guid? userId, Guid? departmentId, Guid? partnerId)
        {
            return Get<PaymentType>("statistics/paymenttypes/my", StatisticsQuery(startTime, endTime, userId, departmentId, partnerId));
        }

        public Task<DataPackage<DataPackageCode, PaymentType>> GetOutletPaymentTypes(DateTime startTime, DateTime endTime,
            Guid? userId, Guid? departmentId, Guid? partnerId)
        {
            return Get<PaymentType>("statistics/paymenttypes/outlet", StatisticsQuery(startTime, endTime, userId, departmentId, partnerId));
        }

        public Task<DataPackage<DataPackageCode, List<StatisticProduct>>> GetProducts(DateTime from, DateTime to,
            ProductRatingMode mode, Guid[] partnerIds = null, Guid[] sellerIds = null, Guid[] outletIds = null,
            Guid[] categoryIds = null)
        {
            // The mode goes as its numeric value; the four id filters are added only when
            // non-empty.
            var query = new Dictionary<string, string>
            {
                ["from"] = Format(from),
                ["to"] = Format(to),
                ["mode"] = Format((int)mode)
            };
            return Get<List<StatisticProduct>>("statistics/products", query, ArrayQuery(
                ("partnerIds", Format(partnerIds)),
                ("sellerIds", Format(sellerIds)),
                ("outletIds", Format(outletIds)),
                ("categoryIds", Format(categoryIds))));
        }

        public Task<DataPackage<DataPackageCode, PieChart>> GetPieChart(DateTime from, DateTime to, Guid[] partnerIds = null,
            Guid[] sellerIds = null, Guid[] outletIds = null)
        {
            // Same date range and filters as GetSales, without paging or search.
            var query = new Dictionary<string, string>
            {
                ["from"] = Format(from),
                ["to"] = Format(to)
            };
            return Get<PieChart>("statistics/piechart", query, ArrayQuery(
                ("partnerIds", Format(partnerIds)),
                ("sellerIds", Format(sellerIds)),
                ("outletIds", Format(outletIds))));
        }

        #endregion

        #region Store documents

        public Task<DataPackage<DataPackageCode, StoreDocumentPagedDataResponse>> GetStoreDocuments(DateTime startDate,
            DateTime endDate, Guid storeId, StoreDocumentType? type, StoreDocumentStatus? status, Guid? createdBy = null,
            int page = 1, int pageSize = 100)
        {
            // These five keys are always present; type, status and createdBy are added only when
            // they have a value.
            var query = new Dictionary<string, string>
            {
                ["startDate"] = Format(startDate),
                ["endDate"] = Format(endDate),
                ["storeId"] = Format(storeId),
                ["page"] = Format(page),
                ["pageSize"] = Format(pageSize)
            };
            if (type.HasValue)
                query["type"] = Format((int)type.Value);
            if (status.HasValue)
                query["status"] = Format((int)status.Value);
            if (createdBy.HasValue)
                query["createdBy"] = Format(createdBy.Value);
            return Get<StoreDocumentPagedDataResponse>("storedocuments", query);
        }

        public Task<DataPackage<DataPackageCode, StoreDocumentGet>> GetStoreDocument(Guid id)
        {
            return Get<StoreDocumentGet>($"storedocuments/{id}");
        }

        public Task<DataPackage<DataPackageCode, List<StoreDocumentItemFullGet>>> GetStoreDocumentItems(Guid id)
        {
            return Get<List<StoreDocumentItemFullGet>>($"storedocuments/{id}/items");
        }

        public Task<DataPackage<DataPackageCode, StoreDocumentPostResponse>> SendStoreDocument(StoreDocument storeDocument)
        {
            if (storeDocument == null)
                throw new ArgumentNullException(nameof(storeDocument));

            // The answer's payload is read as a StoreDocumentPostResponse.
            return Send<StoreDocumentPostResponse>(Method.POST, "storedocuments", storeDocument);
        }

        public Task<DataPackage<DataPackageCode>> DeleteStoreDocument(Guid id, StoreDocumentType type)
        {
            // A DELETE here carries the document type in the query rather than in a body.
            return Send(Method.DELETE, $"storedocuments/{id}", query: new Dictionary<string, string>
            {
                ["type"] = Format((int)type)
            });
        }

        public Task<DataPackage<DataPackageCode>> PutDocumentStatus(Guid id, StoreDocumentType type, StoreDocumentStatus status)
        {
            // The body is an anonymous object holding the type and the new status; only the code
            // and message come back.
            return Send(Method.PUT, $"storedocuments/{id}/status", new { type, status });
        }

        public Task<DataPackage<DataPackageCode, StoreDocumentGet>> GetStoreDocumentWithSnapshot(Guid id, Guid snapshotId)
        {
            // The snapshot id is part of the route; the answer has the same type as
            // GetStoreDocument.
            return Get<StoreDocumentGet>($"storedocuments/{id}/snapshots/{snapshotId}");
        }

        public Task<DataPackage<DataPackageCode, List<StoreDocumentItemFullGet>>> GetStoreDocumentItemsWithSnapshot(Guid id,
            Guid snapshotId)
        {
            return Get<List<StoreDocumentItemFullGet>>($"storedocuments/{id}/snapshots/{snapshotId}/items");
        }

        public Task<DataPackage<DataPackageCode, List<StoreDocumentVersion>>> GetStoreDocumentVersions(Guid id)
        {
            return Get<List<StoreDocumentVersion>>($"storedocuments/{id}/versions");
        }

        public Task<DataPackage<DataPackageCode, List<StoreDocumentAttachment>>> GetStoreDocumentFiles(Guid storeDocumentId)
        {
            return Get<List<StoreDocumentAttachment>>($"storedocuments/{storeDocumentId}/files");
        }

        /// <summary>
        /// Each pair is the attachment's name and the path of the local file to upload; each file
        /// goes as one part of a multipart body, named after the attachment.
        /// </summary>
        public Task<DataPackage<DataPackageCode, List<StoreDocumentAttachment>>> PostStoreDocumentFiles(Guid storeDocumentId,
            (string fileName, string filePath)[] files)
        {
            if (files == null)
                throw new ArgumentNullException(nameof(files));

            // Get and Send have no files parameter, so this calls Request directly; no query or
            // body goes with the files.
            return Request<DataPackageCode, List<StoreDocumentAttachment>>(Method.POST,
                $"storedocuments/{storeDocumentId}/files",
                files: files);
        }

        public Task<DataPackage<DataPackageCode>> DeleteStoreDocumentFiles(Guid storeDocumentId, Guid attachmentId)
        {
            // Both ids are in the route; nothing but the code and message comes back.
            return Send(Method.DELETE, $"storedocuments/{storeDocumentId}/files/{attachmentId}");
        }

        #endregion

        #region Privates

        private Task<DataPackage<DataPackageCode, T>> Get<T>(
            string resourceUrl,
            IDictionary<string, string> query = null,
            IDictionary<string, string[]> arrayQuery = null)
        {
            // A GET never carries a body or files.
            return Request<DataPackageCode, T>(Method.GET, resourceUrl, query, arrayQuery: arrayQuery);
        }

        private Task<DataPackage<DataPackageCode, T>> Send<T>(Method method, string resourceUrl, object body)
        {
            // For calls that post or put a body and read a typed payload; no query is sent.
            return Request<DataPackageCode, T>(method, resourceUrl, body: body);
        }

        private Task<DataPackage<DataPackageCode>> Send(
            Method method,
            string resourceUrl,
            object body = null,
            IDictionary<string, string> query = null)
        {
            // The payload is read as object, and Upcast then returns only the code and message
            // part.
            return Upcast(Request<DataPackageCode, object>(method, resourceUrl, query, body));
        }

        private static async Task<DataPackage<TCode>> Upcast<TCode>(Task<DataPackage<TCode, object>> request)
        {
            // Task<T> is not covariant, so a task of DataPackage<TCode, object> cannot be returned
            // as a task of DataPackage<TCode>; awaiting it and returning the value works because
            // DataPackage<TCode, object> converts implicitly to DataPackage<TCode>.
            return await request.ConfigureAwait(false);
        }

        /// <summary>
        /// Sends one request with the account's token and unwraps the answer. A body without a
        /// code of its own takes the HTTP status and message, so the caller always gets a code.
        /// </summary>
        private async Task<DataPackage<TCode, T>> Request<TCode, T>(
            Method method,
            string resourceUrl,
            IDictionary<string, string> query = null,
            object body = null,
            (string, string)[] files = null,
            IDictionary<string, string[]> arrayQuery = null)
            where TCode : struct, Enum
        {
            // Runs before every request, so an expired token is renewed before it is sent rather
            // than after the server refuses it.
            var token = await GetActualToken().ConfigureAwait(false);
            var headers = new Dictionary<string, string>();
            // With no token or no access token the request goes without an authorization header.
            if (token?.AccessToken != null)
                headers[_applicationRestApi.AuthorizationHeaderName] = "Bearer " + token.AccessToken;

            // The transport call is wrapped in the logger under a name such as "GET products", and
            // the selector hands the logger the response's StatusCode.
            var response = await _logger.LogMethodAsync(
                    $"{method} {resourceUrl}",
                    null,
                    null,
                    r => new Dictionary<string, object> { ["StatusCode"] = r.StatusCode },
                    () => MakeJsonRequest<DataPackage<TCode, T>>(resourceUrl, method, headers, query, body, files, arrayQuery))
                .ConfigureAwait(false);

            // A missing body becomes an empty package, so the code fallback below still applies to
            // it.
            var data = response.Body ?? new DataPackage<TCode, T>();
            // A code equal to the enum's zero value means the body set none. Worked example: a 404
            // answer with no body gives a package whose Code is the TCode value 404, whether or
            // not the enum names it, and whose Message is the response's message. A message from
            // the body is kept.
            if (Convert.ToInt32(data.Code) == 0)
            {
                data.Code = (TCode)Enum.ToObject(typeof(TCode), (int)response.StatusCode);
                data.Message = string.IsNullOrWhiteSpace(data.Message) ? response.Message : data.Message;
            }
            return data;
        }

        /// <summary>
        /// The account's token, renewed first when its ExpirationDate has passed. A failed renewal
        /// leaves the old token in place, so the server's answer decides what happens next.
        /// </summary>
        private async Task<Token> GetActualToken()
        {
            // The lock is held across the whole check and renewal, so a caller that waited starts
            // only after any earlier renewal has finished.
            using (await _tokenLock.LockAsync().ConfigureAwait(false))
            {
                var token = _accountContext.Account.DeserializedToken;
                // No token, no refresh token, or an ExpirationDate still in the future: the token
                // is used as it is. A token whose ExpirationDate is DateTime.MinValue, like the
                // offline placeholder from Token.GetOfflineInvalidToken, always counts as expired
                // and has a refresh token, so each request tries a renewal first.
                if (token == null || token.RefreshToken == null || token.ExpirationDate > DateTime.Now)
                    return token;

                var updated = await _applicationRestApi.UpdateToken(Tenant, token).ConfigureAwait(false);
                // A failed call or an answer without an access token keeps the old token; nothing
                // is thrown here.
                if (updated.Code != DataPackageCode.Ok || updated.Response?.AccessToken == null)
                    return token;

                // Stored through the account context before it is returned, so the new token is
                // saved for later calls.
                await _accountContext.UpdateToken(updated.Response).ConfigureAwait(false);
                return updated.Response;
            }
        }

        private static Dictionary<string, string> Paging(int page, int pageSize, DateTime? lastSync)
        {
            // page and pageSize are always sent; lastSync only when it has a value.
            var query = new Dictionary<string, string>
            {
                ["page"] = Format(page),
                ["pageSize"] = Format(pageSize)
            };
            if (lastSync.HasValue)
                query["lastSync"] = Format(lastSync.Value);
            return query;
        }

        private static Dictionary<string, string> StatisticsQuery(DateTime startTime, DateTime endTime, Guid? userId,
            Guid? departmentId, Guid? partnerId)
        {
            // The time range is always sent; each id goes only when it has a value.
            var query = new Dictionary<string, string>
            {
                ["startTime"] = Format(startTime),
                ["endTime"] = Format(endTime)
            };
            if (userId.HasValue)
                query["userId"] = Format(userId.Value);
            if (departmentId.HasValue)
                query["departmentId"] = Format(departmentId.Value);
            if (partnerId.HasValue)
                query["partnerId"] = Format(partnerId.Value);
            return query;
        }

        /// <summary>
        /// Only the arrays given (null means no filter) go into the query.
        /// </summary>
        private static Dictionary<string, string[]> ArrayQuery(params (string key, string[] values)[] arrays)
        {
            var result = new Dictionary<string, string[]>();
            foreach (var (key, values) in arrays)
            {
                // Empty arrays are skipped too. Worked example: ("categories", null) and
                // ("suppliers", an empty array) leave the result empty, so the transport gets no
                // array keys.
                if (values != null && values.Length > 0)
                    result[key] = values;
            }
            return result;
        }

        private static string SessionId(ReferralSessionPut session)
        {
            if (session == null)
                throw new ArgumentNullException(nameof(session));

            // Escaped so that an id with reserved characters stays one path segment; a null Id is
            // written as an empty string.
            return Uri.EscapeDataString(session.Id ?? string.Empty);
        }

        // Query values are written invariantly and escaped, because the transport appends them
        // as they are.
        private static string Format(DateTime value) => Uri.EscapeDataString(value.ToString("o", CultureInfo.InvariantCulture));

        /// <summary>
        /// Guid text holds only hex digits and dashes, so it needs no escaping.
        /// </summary>
        private static string Format(Guid value) => value.ToString();

        /// <summary>
        /// Null stays null, which ArrayQuery then treats as no filter.
        /// </summary>
        private static string[] Format(Guid[] values) => values?.Select(Format).ToArray();

        /// <summary>
        /// Invariant culture keeps the text the same on every device; a long has no fraction or
        /// group separator to vary anyway.
        /// </summary>
        private static string Format(long value) => value.ToString(CultureInfo.InvariantCulture);

        private static string Format(int value) => value.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Invariant culture writes a dot as the decimal separator, e.g. 1.5 and never 1,5.
        /// </summary>
        private static string Format(decimal value) => value.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Lowercase, unlike bool.ToString(), which gives True and False.
        /// </summary>
        private static string Format(bool value) => value ? "true" : "false";

        #endregion
    }
}
