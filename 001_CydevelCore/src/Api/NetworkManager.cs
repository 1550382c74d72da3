/*
 * Wraps the REST client for user data, app version checks, referral cards, the catalog, prices,
 * sales statistics, sale upload, refunds, stocktakes, store documents and internet franchise
 * orders. Each method awaits one REST call and turns the DataPackage it gets back into a Result, a
 * status or a processed DataPackage, using the static helpers on ApplicationNetworkManager. The
 * conversions pass HandleGlobalErrors as a callback. That callback answers authorization and block
 * codes by forcing a logout through the login helper, or by raising
 * CurrentDepartmentSwitchRequsted. Some methods do local work before converting: stamping price
 * list ids, reshaping stock amounts, fetching every page of sales, or rewriting the codes returned
 * when a sale is sent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Api.Cydevel.Rest;
using Cydevel.Core.Database.AccountDatabase.Entities;
using Cydevel.Core.Database.TenantDatabase.Entities;
using Cydevel.Core.Features.Login;
using static Cydevel.Core.Features.Login.LoginMode.Logout;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Features.StoreDocuments.Models;
using Cydevel.Core.Features.StoreDocuments.Models.Attachments;
using Cydevel.Core.Features.StoreDocuments.Models.Get;
using Cydevel.Core.Features.Stocktake;
using Cydevel.Core.Helpers;
using System;
using Cydevel.Core.Features.StoreDocuments.Models.Post;

namespace Cydevel.Core.Api
{
    internal sealed class NetworkManager : INetworkManager
    {
        /// <summary>
        /// Holds the signed-in account. HandleGlobalErrors uses it to build the forced-logout
        /// request and passes it to Logout.
        /// </summary>
        private readonly AccountContext _accountContext;
        private readonly IApplicationNetworkManager _applicationNetworkManager;
        /// <summary>
        /// Used only by HandleGlobalErrors, to force a logout when the server rejects the user or
        /// the app version.
        /// </summary>
        private readonly ILoginHelper _loginHelper;
        /// <summary>
        /// Every data method goes through this client; this class adds error routing and light
        /// reshaping on top.
        /// </summary>
        private readonly IRestApi _restApi;

        /// <summary>
        /// The accessors forward each subscribe and unsubscribe to the application network manager.
        /// Handlers are therefore stored and raised there, not in this class.
        /// </summary>
        public event EventHandler<NetworkConnectionStatusChangedArgs> NetworkConnectionStatusChanged
        {
            add => _applicationNetworkManager.NetworkConnectionStatusChanged += value;
            remove => _applicationNetworkManager.NetworkConnectionStatusChanged -= value;
        }

        /// <summary>
        /// Raised only through OnCurrentDepartmentSwitchRequsted, when a response reports that the
        /// current department is blocked or not linked to the user.
        /// </summary>
        public event EventHandler<CurrentDepartmentSwitchRequestedArgs> CurrentDepartmentSwitchRequsted;

        /// <summary>
        /// Connection state comes from the application network manager; this class keeps no state
        /// of its own about it.
        /// </summary>
        public Task<bool> IsConnected()
        {
            return _applicationNetworkManager.IsConnected();
        }

        /// <summary>
        /// All four dependencies are required, and a null one throws ArgumentNullException at once,
        /// so the error handling below can use them without null checks.
        /// </summary>
        public NetworkManager(ILoginHelper loginHelper, IRestApi restApi, IApplicationNetworkManager applicationNetworkManager, AccountContext accountContext)
        {
            _accountContext = accountContext ?? throw new ArgumentNullException(nameof(accountContext));
            _applicationNetworkManager = applicationNetworkManager ?? throw new ArgumentNullException(nameof(applicationNetworkManager));
            _loginHelper = loginHelper ?? throw new ArgumentNullException(nameof(loginHelper));
            _restApi = restApi ?? throw new ArgumentNullException(nameof(restApi));
        }

        #region GlobalData
        /// <summary>
        /// The identity mapper t =&gt; t keeps the server's User as the Result value. clientTime is
        /// passed to the REST call unchanged.
        /// </summary>
        public async Task<Result<User>> GetUserData(Guid userId, DateTime clientTime)
        {
            var dataPackage = await _restApi.GetUserData(userId, clientTime).ConfigureAwait(false);
            return ApplicationNetworkManager.DataPackageToResult(dataPackage, t => t, HandleGlobalErrors);
        }

        public async Task<Result<Partner>> GetPartner(Guid partnerId)
        {
            var dataPackage = await _restApi.GetPartner(partnerId).ConfigureAwait(false);
            return ApplicationNetworkManager.DataPackageToResult(dataPackage, t => t, HandleGlobalErrors);
        }
        
        /// <summary>
        /// The three version methods differ only in which platform endpoint they call; each returns
        /// the VersionInfo unchanged.
        /// </summary>
        public async Task<Result<VersionInfo>> GetAndroidVersionInfo()
        {
            var dataPackage = await _restApi.GetAndroidVersionInfo().ConfigureAwait(false);
            return ApplicationNetworkManager.DataPackageToResult(dataPackage, t => t, HandleGlobalErrors);
        }

        public async Task<Result<VersionInfo>> GetWindowsVersionInfo()
        {
            var dataPackage = await _restApi.GetWindowsVersionInfo().ConfigureAwait(false);
            return ApplicationNetworkManager.DataPackageToResult(dataPackage, t => t, HandleGlobalErrors);
        }

        public async Task<Result<VersionInfo>> GetIOsVersionInfo()
        {
            var dataPackage = await _restApi.GetIosVersionInfo().ConfigureAwait(false);
            return ApplicationNetworkManager.DataPackageToResult(dataPackage, t => t, HandleGlobalErrors);
        }

        #endregion

        #region Referral

        /// <summary>
        /// The outcome of the REST call is not inspected. Ok is returned whenever the call
        /// completes without throwing.
        /// </summary>
        public async Task<Result> HeartBeat()
        {
            await _restApi.HeartBeat().ConfigureAwait(false);
            return Result.Ok();
        }

        /// <summary>
        /// The referral methods return the processed DataPackage, typed by ReferralCode, rather
        /// than a Result. Callers therefore branch on the referral-specific code themselves;
        /// HandleGlobalErrors is still passed in for the shared error codes.
        /// </summary>
        public async Task<DataPackage<ReferralCode, ReferralSession>> CreateReferralSession(ReferralSessionPost referralSessionPost)
        {
            return ApplicationNetworkManager.ProcessDataPackageToResult<ReferralCode, ReferralSession>(
                    await _restApi.CreateReferralSession(referralSessionPost).ConfigureAwait(false),
                    HandleGlobalErrors);
        }

        public async Task<DataPackage<ReferralCode>> ConfirmReferralSession(ReferralSessionPut referralSession)
        {
            return ApplicationNetworkManager.ProcessDataPackageToResult<ReferralCode>(
                await _restApi.ConfirmReferralSession(referralSession).ConfigureAwait(false),
                HandleGlobalErrors);
        }

        public async Task<DataPackage<ReferralCode>> IssueReferralCard(ReferralCardPost referralCard)
        {
            return ApplicationNetworkManager.ProcessDataPackageToResult<ReferralCode>(
                await _restApi.IssueReferralCard(referralCard).ConfigureAwait(false),
                HandleGlobalErrors);
        }

        public async Task<DataPackage<ReferralCode, ReferralCard>> GetReferralCard(ReferralSession referralSession)
        {
            return ApplicationNetworkManager.ProcessDataPackageToResult<ReferralCode, ReferralCard>(
                await _restApi.GetReferralCard(referralSession).ConfigureAwait(false), 
                HandleGlobalErrors);
        }

        public async Task<DataPackage<ReferralCode>> EditReferralCard(ReferralSession referralSession, ReferralCardPut referralCard)
        {
            return ApplicationNetworkManager.ProcessDataPackageToResult<ReferralCode>(
                await _restApi.EditReferralCard(referralSession, referralCard).ConfigureAwait(false), 
                HandleGlobalErrors);
        }

        public async Task<DataPackage<ReferralCode>> CreateReferralClient(ReferralProfilePost referralProfile)
        {
            return ApplicationNetworkManager.ProcessDataPackageToResult<ReferralCode>(
                await _restApi.CreateReferralClient(referralProfile).ConfigureAwait(false), 
                HandleGlobalErrors);
        }

        public async Task<DataPackage<ReferralCode, ReferralClient>> GetReferralClient(ReferralSession referralSession)
        {
            return ApplicationNetworkManager.ProcessDataPackageToResult<ReferralCode, ReferralClient>(
                await _restApi.GetReferralClient(referralSession).ConfigureAwait(false), 
                HandleGlobalErrors);
        }

        public async Task<DataPackage<ReferralCode, ReferralCardStrategy[]>> GetReferralCardStrategies()
        {
            return ApplicationNetworkManager.ProcessDataPackageToResult<ReferralCode, ReferralCardStrategy[]>(
                await _restApi.GetReferralCardStrategies().ConfigureAwait(false), 
                HandleGlobalErrors);
        }

        /// <summary>
        /// The bool in the package says whether a profile exists for the card number. It is
        /// meaningful only when the code reports success.
        /// </summary>
        public async Task<DataPackage<ReferralCode, bool>> IsReferralProfileExists(string cardNumber)
        {
            return ApplicationNetworkManager.ProcessDataPackageToResult<ReferralCode, bool>(
                await _restApi.IsReferralProfileExists(cardNumber).ConfigureAwait(false), 
                HandleGlobalErrors);
        }
        #endregion

        #region Items

        /// <summary>
        /// Both include flags default to true and the filters to null, so a call with only page and
        /// pageSize asks for everything. lastSync is passed through for incremental sync.
        /// </summary>
        public async Task<Result<SyncronizedPagedDataResponse<Product>>> GetItems(int page, int pageSize, bool includeBlockedSuppliers = true, bool includeBlockedProducts = true, Guid[] categories = null, Guid[] suppliers = null, DateTime? lastSync = null)
        {
            var dataPackage = await _restApi.GetItems(page, pageSize, includeBlockedSuppliers, includeBlockedProducts, categories, suppliers, lastSync).ConfigureAwait(false);
            return ApplicationNetworkManager.DataPackageToResult(dataPackage, r => r, HandleGlobalErrors);
        }

        /// <summary>
        /// The explicit type arguments let the identity lambda return the Category array as
        /// IReadOnlyList, which an array already implements; no copy is made.
        /// </summary>
        public async Task<Result<IReadOnlyList<Category>>> GetCatogoris()
        {
            var dataPackage = await _restApi.GetCategories().ConfigureAwait(false);
            return ApplicationNetworkManager.DataPackageToResult<Category[], IReadOnlyList<Category>>(dataPackage, list => list, HandleGlobalErrors);
        }

        #endregion

        #region Payment

        public async Task<Result<SyncronizedPagedDataResponse<Price>>> GetItemsPrices(Guid priceListId, int page, int pageSize, DateTime? lastSync = null)
        {
            var dataPackage = await _restApi.GetItemsPrices(priceListId, page, pageSize, lastSync).ConfigureAwait(false);

            // The price list id is stamped onto each price only for 2xx codes, and before
            // conversion, so the values in the returned Result carry the list they were fetched
            // for.
            if ((int)dataPackage.Code >= 200 && (int)dataPackage.Code < 300)
            {
                foreach (var data in dataPackage.Response.Data)
                {
                    data.PriceListId = priceListId;
                }
            }

            return ApplicationNetworkManager.DataPackageToResult(dataPackage, t => t, HandleGlobalErrors);
        }

        public async Task<Result<IReadOnlyList<OutletPricesList>>> GetOutletsPricesLists()
        {
            var dataPackage = await _restApi.GetOutletsPricesLists().ConfigureAwait(false);
            return ApplicationNetworkManager.DataPackageToResult<OutletPricesList[], IReadOnlyList<OutletPricesList>>(dataPackage, list => list, HandleGlobalErrors);
        }

        #endregion

        #region Sales

        /// <summary>
        /// Returns stock for one store, reshaped into StoreProductAmount rows that record the store
        /// id locally.
        /// </summary>
        public async Task<Result<SyncronizedPagedDataResponse<StoreProductAmount>>> GetItemsAmount(Guid storeId, int page, int pageSize, DateTime? lastSync = null)
        {
            var result = await _restApi.GetItemsAmount(storeId, page, pageSize, lastSync).ConfigureAwait(false);
            // The mapper reads result.Response through the closure rather than its own parameter.
            // Each row pairs the server's product id with the requested storeId. When Response is
            // null, Data and SyncronizedAt are null and the paging numbers fall back to 0.
            return ApplicationNetworkManager.DataPackageToResult(result, t => new SyncronizedPagedDataResponse<StoreProductAmount>
            {
                Data = result.Response?.Data.Select(tt => new StoreProductAmount
                {
                    Amount = tt.Amount,
                    ProductServerId = tt.ProductId,
                    StoreServerId = storeId
                }).ToList(),
                SyncronizedAt = result.Response?.SyncronizedAt,
                Page = result.Response?.Page ?? 0,
                PageSize = result.Response?.PageSize ?? 0,
                Total = result.Response?.Total ?? 0
            }, HandleGlobalErrors);
        }

        /// <summary>
        /// Unlike the other list calls, this one fetches every page before returning, so the caller
        /// gets the full sales list for the range and filters.
        /// </summary>
        public async Task<Result<List<StatisticSale>>> GetSales(DateTime from, DateTime to, Guid[] partnerIds = null, Guid[] sellerIds = null, Guid[] outletIds = null, string search = null)
        {
            // The lambda captures the filters, so GetAllPages only supplies the page number and
            // size; 999 rows are requested per page.
            var dataPackage = await GetAllPages((int page, int pageSize) => _restApi.GetSales(page, pageSize, from, to, partnerIds, sellerIds, outletIds, search), 999).ConfigureAwait(false);

            // Sorting runs only on Ok, because a failed GetAllPages call returns an empty list in
            // Response. The newest sale by SoldOn comes first.
            if (dataPackage.Code == DataPackageCode.Ok)
            {
                dataPackage.Response = dataPackage.Response.OrderByDescending(i => i.SoldOn).ToList();   
            }

            return ApplicationNetworkManager.DataPackageToResult(dataPackage, t => t, HandleGlobalErrors);
        }

        public async Task<Result<List<StatisticProduct>>> GetProducts(DateTime from, DateTime to, ProductRatingMode mode, Guid[] partnerIds = null, Guid[] sellerIds = null, Guid[] outletIds = null, Guid[] categoryIds = null)
        {
            // The category filter is passed through to the server.
            var dataPackage = await _restApi.GetProducts(from, to, mode, partnerIds, sellerIds, outletIds, categoryIds).ConfigureAwait(false);
            return ApplicationNetworkManager.DataPackageToResult(dataPackage, t => t, HandleGlobalErrors);
        }

        public async Task<Result<PieChart>> GetPieChart(DateTime from, DateTime to, Guid[] partnerIds = null, Guid[] sellerIds = null, Guid[] outletIds = null)
        {
            var dataPackage = await _restApi.GetPieChart(from, to, partnerIds, sellerIds, outletIds).ConfigureAwait(false);
            return ApplicationNetworkManager.DataPackageToResult(dataPackage, t => t, HandleGlobalErrors);
        }

        /// <summary>
        /// Conversion runs without a mapper to get the success or failure part. ChangeValue then
        /// attaches the raw Response as the value.
        /// </summary>
        public async Task<Result<StatisticSale>> GetSale(Guid id)
        {
            var result = await _restApi.GetSale(id).ConfigureAwait(false);
            return ApplicationNetworkManager.DataPackageToResult(result, HandleGlobalErrors).ChangeValue(result.Response);
        }
        #endregion


        #region SalesSend
        /// <summary>
        /// The domain sale is converted to the API shape before sending. The original sale id is
        /// kept so the server's reply can be checked against it.
        /// </summary>
        public async Task<Result> SendSale(Features.Sale.Domain.Sale sale)
        {
            var dataPackage = await _restApi.SendSale(EntityConverter.ToApiData(sale)).ConfigureAwait(false);
            return SaleDataPackageToResult(sale.Id, dataPackage, HandleGlobalErrors);
        }
        /// <summary>
        /// Turns the sale-send reply into a plain Result. Only the Ok code that
        /// ProcessSaleDataPackageToResult sets counts as success.
        /// </summary>
        private Result SaleDataPackageToResult(Guid saleId, DataPackage<DataPackageCode, Guid> dataPackage,
     Func<DataPackage<DataPackageCode>, bool> handleGlobalErrors)
        {
            if (dataPackage == null) throw new ArgumentNullException(nameof(dataPackage));

            dataPackage = ProcessSaleDataPackageToResult(saleId, dataPackage, handleGlobalErrors);
            if (dataPackage.Code == DataPackageCode.Ok) return Result.Ok();
            else
            {
                // When HandleGlobalErrors has already acted (logout or department switch), the
                // failure carries no message.
                return Result.Fail(
                    dataPackage.ErrorHandled ? null : ApplicationNetworkManager.GetErrorMessage(dataPackage));
            }
        }
        /// <summary>
        /// Rewrites the reply code of a sale upload. A Created reply succeeds only if the server
        /// echoes back the same sale id. The cast through object converts between the generic TCode
        /// and DataPackageCode; it holds here because the only caller passes DataPackageCode.
        /// </summary>
        private DataPackage<TCode, Guid> ProcessSaleDataPackageToResult<TCode>(Guid saleId, DataPackage<TCode, Guid> dataPackage,
    Func<DataPackage<DataPackageCode>, bool> handleGlobalErrors)
        {
            if (dataPackage == null) throw new ArgumentNullException(nameof(dataPackage));

            // The untyped copy is taken before the switch, so the global error handling and the
            // message below see the code the server sent, not the rewritten one.
            DataPackage<DataPackageCode> dataPackageResult = dataPackage.Convert(c => (DataPackageCode)(object)c);

            switch (dataPackageResult.Code)
            {
                // The server must return the sale's own id. For example, Created with Response
                // equal to saleId becomes Ok.
                case DataPackageCode.Created
                    when dataPackage.Response == saleId:
                    dataPackage.Code = (TCode)(object)DataPackageCode.Ok;
                    break;
                // Any other code whose numeric value is 0 or falls in 200–299 becomes
                // UnSyncronized. This includes a Created reply whose id does not match, if Created
                // lies in that range. Codes outside both cases pass through unchanged.
                case 0:
                case var _ when (int)dataPackageResult.Code >= 200 && (int)dataPackageResult.Code < 300:
                    dataPackage.Code = (TCode)(object)DataPackageCode.UnSyncronized;
                    break;
            }

            // ErrorHandled records whether a global handler acted. SaleDataPackageToResult relies
            // on it to drop the message.
            dataPackage.ErrorHandled = handleGlobalErrors(dataPackageResult);
            // The message is set from the original code on every path, including success.
            dataPackage.Message = ApplicationNetworkManager.GetErrorMessage(dataPackageResult);

            return dataPackage;
        }


        #endregion

        #region Refund

        /// <summary>
        /// No mapper is passed, so the Result says only whether the refund was accepted.
        /// </summary>
        public async Task<Result> PostRefund(Refund refund)
        {
            return ApplicationNetworkManager.DataPackageToResult(
                await _restApi.PostRefund(refund), HandleGlobalErrors);
        }

        /// <summary>
        /// itemId and amount are nullable and passed through as they are. The server builds the
        /// template for the sale from whichever of them are given.
        /// </summary>
        public async Task<Result<RefundTemplate>> GetRefundTemplate(Guid saleId, long? itemId, decimal? amount)
        {
            var dataPackage = await _restApi.GetRefundTemplate(saleId, itemId, amount).ConfigureAwait(false);
            return ApplicationNetworkManager.DataPackageToResult(dataPackage, t => t, HandleGlobalErrors);
        }

        public async Task<Tuple<CydevelStatus, Result>> SendReturns(Returns returns)
        {
            var dataPackage = await _restApi.SendReturns(returns).ConfigureAwait(false);
            // Both the status and the Result come from the same package, and HandleGlobalErrors is
            // passed to each conversion.
            return Tuple.Create(ApplicationNetworkManager.DataPackageToCydevelStatus(dataPackage, HandleGlobalErrors), ApplicationNetworkManager.DataPackageToResult(dataPackage, HandleGlobalErrors));
        }


        #endregion
        
        #region Stocktake
        /// <summary>
        /// By default this asks for the first 100 stocktakes. Null filter arrays are passed on
        /// unchanged for the REST layer to handle.
        /// </summary>
        public async Task<Result<PagedData<StocktakeGetDto>>> GetStocktakes(int page = 1,
            int pageSize = 100,
            StocktakingState[] stateIds = null,
            long[] storeIds = null,
            long[] inspectorIds = null)
        {
            DataPackage<DataPackageCode, PagedData<StocktakeGetDto>> dataPackage =
                await _restApi.GetStocktakes(page, pageSize, stateIds, storeIds, inspectorIds).ConfigureAwait(false);
            return ApplicationNetworkManager.DataPackageToResult(dataPackage, t => t, HandleGlobalErrors);
        }


        public async Task<Result<StocktakePostDto>> SendStocktake(Guid inspectorId, Guid storeId, bool isPartial)
        {
            return ApplicationNetworkManager.DataPackageToResult(
                await _restApi.SendStocktake(inspectorId, storeId, isPartial).ConfigureAwait(false), t => t,
                HandleGlobalErrors);
        }

        public async Task<Result<StocktakeStateChangeResult>> UpdateStocktake(Guid stocktakeId, Stocktake stocktake)
        {
            var dataPackage = await _restApi.UpdateStocktake(stocktakeId, stocktake).ConfigureAwait(false);
            // BadRequest and Conflict are returned as a successful Result holding Conflict, so
            // callers can react to a state clash without treating it as an error. These two codes
            // skip HandleGlobalErrors.
            if (dataPackage.Code == DataPackageCode.BadRequest || dataPackage.Code == DataPackageCode.Conflict)
            {
                return Result.Ok(StocktakeStateChangeResult.Conflict);
            }

            // Every other code goes through normal conversion; on success the value is replaced
            // with Success.
            return ApplicationNetworkManager.DataPackageToResult(dataPackage, HandleGlobalErrors)
                .ChangeValue(StocktakeStateChangeResult.Success);
        }

        #endregion

        #region StoreDocuments

        /// <summary>
        /// type and status are nullable filters, and page and pageSize default to 1 and 100.
        /// Everything is passed to the REST call unchanged.
        /// </summary>
        public async Task<Result<StoreDocumentPagedDataResponse>> GetStoreDocuments(DateTime startDate,
            DateTime endDate,
            Guid storeId,
            Features.StoreDocuments.Models.StoreDocumentType? type,
            Features.StoreDocuments.Models.StoreDocumentStatus? status,
            Guid? createdBy = null,
            int page = 1,
            int pageSize = 100)
        {
            var dataPackage = await _restApi.GetStoreDocuments(startDate,
                endDate,
                storeId,
                type,
                status,
                createdBy,
                page,
                pageSize).ConfigureAwait(false);
            return ApplicationNetworkManager.DataPackageToResult(dataPackage, t => t, HandleGlobalErrors);
        }

        public async Task<Result<StoreDocumentGet>> GetStoreDocument(Guid id)
        {
            var dataPackage = await _restApi.GetStoreDocument(id).ConfigureAwait(false);
            return ApplicationNetworkManager.DataPackageToResult(dataPackage, t => t, HandleGlobalErrors);
        }

        public async Task<Result<List<StoreDocumentItemFullGet>>> GetStoreDocumentItems(Guid id)
        {
            var dataPackage = await _restApi.GetStoreDocumentItems(id).ConfigureAwait(false);
            return ApplicationNetworkManager.DataPackageToResult(dataPackage, t => t, HandleGlobalErrors);
        }

        public async Task<Result<List<StoreDocumentVersion>>> GetStoreDocumentVersions(Guid id)
        {
            var dataPackage = await _restApi.GetStoreDocumentVersions(id).ConfigureAwait(false);
            return ApplicationNetworkManager.DataPackageToResult(dataPackage, t => t, HandleGlobalErrors);
        }

        /// <summary>
        /// The snapshot variants fetch the document, or its items, as they were at snapshotId
        /// rather than their current state.
        /// </summary>
        public async Task<Result<StoreDocumentGet>> GetStoreDocumentWithSnapshot(Guid id, Guid snapshotId)
        {
            var dataPackage = await _restApi.GetStoreDocumentWithSnapshot(id, snapshotId).ConfigureAwait(false);
            return ApplicationNetworkManager.DataPackageToResult(dataPackage, t => t, HandleGlobalErrors);
        }

        public async Task<Result<List<StoreDocumentItemFullGet>>> GetStoreDocumentItemsWithSnapshot(Guid id,
            Guid snapshotId)
        {
            var dataPackage = await _restApi.GetStoreDocumentItemsWithSnapshot(id, snapshotId).ConfigureAwait(false);
            return ApplicationNetworkManager.DataPackageToResult(dataPackage, t => t, HandleGlobalErrors);
        }

        public async Task<Result<StoreDocumentPostResponse>> SendStoreDocument(StoreDocument storeDocument)
        {
            var dataPackage = await _restApi.SendStoreDocument(storeDocument).ConfigureAwait(false);
            return ApplicationNetworkManager.DataPackageToResult(dataPackage, t => t, HandleGlobalErrors);
        }

        /// <summary>
        /// The document type goes with the id to the server. The Result carries no value, only
        /// success or failure.
        /// </summary>
        public async Task<Result> DeleteStoreDocument(Guid id, Features.StoreDocuments.Models.StoreDocumentType type)
        {
            var dataPackage = await _restApi.DeleteStoreDocument(id, type).ConfigureAwait(false);

            return ApplicationNetworkManager.DataPackageToResult(dataPackage, HandleGlobalErrors);
        }

        public async Task<Result> PutDocumentStatus(Guid id, Features.StoreDocuments.Models.StoreDocumentType type, Features.StoreDocuments.Models.StoreDocumentStatus status)
        {
            var dataPackage = await _restApi.PutDocumentStatus(id, type, status).ConfigureAwait(false);

            return ApplicationNetworkManager.DataPackageToResult(dataPackage, HandleGlobalErrors);
        }

        public async Task<Result<List<StoreDocumentAttachment>>> GetStoreDocumentFiles(Guid storeDocumentId)
        {
            var dataPackage = await _restApi.GetStoreDocumentFiles(storeDocumentId).ConfigureAwait(false);
            return ApplicationNetworkManager.DataPackageToResult(dataPackage, t => t, HandleGlobalErrors);
        }

        /// <summary>
        /// Each tuple is a file name and its content string, passed to the REST call unchanged. The
        /// attachments the server returns become the value.
        /// </summary>
        public async Task<Result<List<StoreDocumentAttachment>>> PostStoreDocumentFiles(Guid storeDocumentId,
            (string name, string file)[] files)
        {
            var dataPackage = await _restApi.PostStoreDocumentFiles(storeDocumentId, files).ConfigureAwait(false);
            return ApplicationNetworkManager.DataPackageToResult(dataPackage, t => t, HandleGlobalErrors);
        }

        public async Task<Result> DeleteStoreDocumentFiles(Guid storeDocumentId, Guid attachmentId)
        {
            var dataPackage = await _restApi.DeleteStoreDocumentFiles(storeDocumentId, attachmentId).ConfigureAwait(false);
            return ApplicationNetworkManager.DataPackageToResult(dataPackage, HandleGlobalErrors);
        }

        #endregion

        #region InternetFranchise

        public async Task<Result<InternetFranchiseOrder[]>> GetInternetFranchiseOrders(Guid departmentId,
            OrderStatus? status = null)
        {
            var dataPackage = await _restApi.GetInternetFranchiseOrders(departmentId, status).ConfigureAwait(false);

            return ApplicationNetworkManager.DataPackageToResult(dataPackage, t => t, HandleGlobalErrors);
        }

        /// <summary>
        /// Returns a status and the raw order. The order is whatever the package holds, so callers
        /// should read it only when the status reports success.
        /// </summary>
        public async Task<Tuple<CydevelStatus,InternetFranchiseOrder>> GetInternetFranchiseOrder(long orderId)
        {
            var dataPackage = await _restApi.GetInternetFranchiseOrder(orderId).ConfigureAwait(false);

            return Tuple.Create(ApplicationNetworkManager.DataPackageToCydevelStatus(dataPackage, HandleGlobalErrors), dataPackage.Response);
        }

        public async Task<Result<Series[]>> GetMyTimeSeries(DateTime startTime, DateTime endTime, Guid? userId,
            Guid? departmentId, Guid? partnerId)
        {
            var dataPackage = await _restApi
                .GetMyTimeSeries(startTime, endTime, userId, departmentId, partnerId)
                .ConfigureAwait(false);

            return ApplicationNetworkManager.DataPackageToResult(dataPackage, t => t, HandleGlobalErrors);
        }

        public async Task<Result<Series[]>> GetOutletTimeSeries(DateTime startTime, DateTime endTime, Guid? userId,
            Guid? departmentId, Guid? partnerId)
        {
            var dataPackage = await _restApi
                .GetOutletTimeSeries(startTime, endTime, userId, departmentId, partnerId)
                .ConfigureAwait(false);

            return ApplicationNetworkManager.DataPackageToResult(dataPackage, t => t, HandleGlobalErrors);
        }

        /// <summary>
        /// The payment type endpoints take the same time range and optional user, department and
        /// partner filters as the time series endpoints.
        /// </summary>
        public async Task<Result<PaymentType>> GetMyPaymentTypes(DateTime startTime, DateTime endTime,
            Guid? userId,
            Guid? departmentId,
            Guid? partnerId)
        {
            var dataPackage = await _restApi.GetMyPaymentTypes(startTime, endTime, userId, departmentId, partnerId);

            return ApplicationNetworkManager.DataPackageToResult(dataPackage, t => t, HandleGlobalErrors);
        }

        public async Task<Result<PaymentType>> GetOutletPaymentTypes(DateTime startTime, DateTime endTime,
            Guid? userId,
            Guid? departmentId,
            Guid? partnerId)
        {
            var dataPackage = await _restApi
                .GetOutletPaymentTypes(startTime, endTime, userId, departmentId, partnerId)
                .ConfigureAwait(false);

            return ApplicationNetworkManager.DataPackageToResult(dataPackage, t => t, HandleGlobalErrors);
        }

        /// <summary>
        /// Counts orders that are in work for one department, reusing the list call so its error
        /// handling applies.
        /// </summary>
        public async Task<Result<int>> GetInWorkIFOrdersCount(Guid departmentId)
        {
            // The server is already asked for InWork orders only.
            var result = await GetInternetFranchiseOrders(departmentId, OrderStatus.InWork).ConfigureAwait(false);

            if (result.Failure)
            {
                // The failure is carried over as a Result<int> with the same error text.
                return Result.Fail<int>(result.Error);
            }

            // The status is checked again on the client, so an order returned with another status
            // is not counted.
            return Result.Ok(result.Value.Count(o => o.Status == OrderStatus.InWork));
        }

        public async Task<Result> UpdateInternetFranchiseOrder(long orderId, ChangeInternetFranchiseOrder order)
        {
            var dataPackage = await _restApi.UpdateInternetFranchiseOrder(orderId, order).ConfigureAwait(false);

            return ApplicationNetworkManager.DataPackageToResult(dataPackage, HandleGlobalErrors);
        }

        #endregion
        /// <summary>
        /// Loads every page of a paged endpoint and joins them into one list, keeping the code of
        /// the first failure. If any page fails, the rows collected so far are dropped and an empty
        /// list is returned with that page's code.
        /// </summary>
        private static async Task<DataPackage<DataPackageCode, List<TData>>> GetAllPages<TData>(
            GetPagedDataFunc<DataPackageCode, TData> getPagedDataFunc, int pageSize)
        {
            // The first page supplies Total, which fixes how many more pages are requested.
            var firstResult = await getPagedDataFunc(1, pageSize).ConfigureAwait(false);
            if (firstResult.Code != DataPackageCode.Ok)
            {
                return firstResult.Convert(c => c, new List<TData>());
            }

            // For example, Total 2500 with pageSize 999 gives ceil(2.5) = 3 pages, so pages 2 and
            // 3 follow. Total 0 gives 0 pages and the loop never runs.
            var pageCount = Math.Ceiling(Convert.ToDouble(firstResult.Response.Total) / pageSize);

            // Pages are requested one after another, so rows arrive in page order.
            for (var page = 2; page <= pageCount; page++)
            {
                var pageResult = await getPagedDataFunc(page, pageSize).ConfigureAwait(false);
                if (pageResult.Code != DataPackageCode.Ok)
                {
                    return pageResult.Convert(c => c, new List<TData>());
                }

                // Rows are appended to the first page's Data list, and that list becomes the final
                // response.
                firstResult.Response.Data.AddRange(pageResult.Response.Data);
            }

            // Keeps the first page's code and returns only the joined list, without the paging
            // metadata.
            return firstResult.Convert(c => c, r => r.Data);
        }

        /// <summary>
        /// Shared callback for the response conversions. It returns true when it has dealt with the
        /// code, false when the caller should treat the error itself.
        /// </summary>
        private bool HandleGlobalErrors(DataPackage<DataPackageCode> dataPackage)
        {
            if (dataPackage == null)
            {
                throw new ArgumentNullException(nameof(dataPackage));
            }

            // Codes not listed here fall through and are left to the caller.
            switch (dataPackage.Code)
            {
                case DataPackageCode.Unauthorized:
                case DataPackageCode.UpgradeRequired:
                case DataPackageCode.UserBlocked:
                    // Rejected credentials, a required upgrade or a blocked user all force a
                    // logout for the current account, carrying the server's message.
                    _loginHelper.Logout(new Force(false, _accountContext.Account, ApplicationNetworkManager.GetErrorMessage(dataPackage)), _accountContext);
                    return true;
                case DataPackageCode.DepartmentBlocked:
                case DataPackageCode.DepartmentNotLinkedToUser:
                    // Department problems do not log out. They raise an event so a subscriber can
                    // move the user to another department.
                    OnCurrentDepartmentSwitchRequsted(ApplicationNetworkManager.GetErrorMessage(dataPackage));
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Copies the event to the handler before invoking it, so a handler removed at that moment
        /// does not cause a null call. With no subscribers nothing happens, though
        /// HandleGlobalErrors still reports the code as handled.
        /// </summary>
        private void OnCurrentDepartmentSwitchRequsted(string message)
        {
            CurrentDepartmentSwitchRequsted?.Invoke(this, new CurrentDepartmentSwitchRequestedArgs(message));
        }

        /// <summary>
        /// Shape of a single-page fetch used by GetAllPages: given a 1-based page and a page size,
        /// it returns one page wrapped in a DataPackage.
        /// </summary>
        private delegate Task<DataPackage<TDataPackageCode, PagedData<TData>>> GetPagedDataFunc<TDataPackageCode, TData>(int page, int pageSize);
    }

}
