/*
 * Declares the server calls the app core depends on. These cover loading the user, partner and
 * catalogue, sales and statistics, stocktakes, internet franchise orders, refunds, the referral
 * program, store documents with versions and attachments, and per-platform version checks. Every
 * call is asynchronous, and the paged catalogue calls share a page, pageSize and optional lastSync
 * shape. Two events carry connection status changes and department switch requests to subscribers.
 * DemoData holds fixed values whose types match many of these results.
 */
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Features.Stocktake;
using Cydevel.Core.Features.StoreDocuments.Models;
using Cydevel.Core.Features.StoreDocuments.Models.Get;
using Cydevel.Core.Features.StoreDocuments.Models.Post;
using Cydevel.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cydevel.Core.Api
{
    /// <summary>
    /// Server contract for the app. Most calls return Result or Result&lt;T&gt;; the referral calls
    /// return DataPackage with a ReferralCode, and SendReturns and GetInternetFranchiseOrder return
    /// a CydevelStatus tuple instead.
    /// </summary>
    public interface INetworkManager
    {
        event EventHandler<NetworkConnectionStatusChangedArgs> NetworkConnectionStatusChanged;
        event EventHandler<CurrentDepartmentSwitchRequestedArgs> CurrentDepartmentSwitchRequsted;

        /// <summary>
        /// Unlike most calls here it returns a bare bool rather than a Result, so there is no error
        /// detail to inspect.
        /// </summary>
        Task<bool> IsConnected();

        /// <summary>
        /// Sends the caller's clock reading along with the user id; the returned User has a
        /// TimeDifference field, which DemoData.User.Get sets to TimeSpan.Zero.
        /// </summary>
        Task<Result<User>> GetUserData(
            Guid userId,
            DateTime clientTime);

        Task<Result<Partner>> GetPartner(
            Guid partnerId);

        /// <summary>
        /// Paged catalogue fetch where page and pageSize select the slice; both bool flags default
        /// to true, so blocked suppliers and products are included unless the caller opts out.
        /// DemoData.Products.Get has the same Product element type.
        /// </summary>
        Task<Result<SyncronizedPagedDataResponse<Product>>> GetItems(
            int page,
            int pageSize,
            bool includeBlockedSuppliers = true,
            bool includeBlockedProducts = true,
            Guid[] categories = null,
            Guid[] suppliers = null,
            DateTime? lastSync = null);

        /// <summary>
        /// Prices are fetched per price list id, such as an outlet's PriceListId, using the same
        /// paging and lastSync shape as GetItems.
        /// </summary>
        Task<Result<SyncronizedPagedDataResponse<Price>>> GetItemsPrices(
            Guid priceListId,
            int page,
            int pageSize,
            DateTime? lastSync = null);

        /// <summary>
        /// Stock amounts are fetched per store id and come back as the AccountDatabase
        /// StoreProductAmount entity, the type DemoData.StoreProductAmounts.Get returns.
        /// </summary>
        Task<Result<SyncronizedPagedDataResponse<Database.AccountDatabase.Entities.StoreProductAmount>>> GetItemsAmount(
            Guid storeId,
            int page,
            int pageSize,
            DateTime? lastSync = null);

        /// <summary>
        /// Filters by a date range plus optional partner, seller and outlet id arrays and a search
        /// string; GetSale returns the same StatisticSale type for one id.
        /// </summary>
        Task<Result<List<StatisticSale>>> GetSales(
            DateTime from,
            DateTime to,
            Guid[] partnerIds = null,
            Guid[] sellerIds = null,
            Guid[] outletIds = null,
            string search = null);

        /// <summary>
        /// Unlike GetSales, this requires a ProductRatingMode and adds a category filter but has no
        /// search string.
        /// </summary>
        Task<Result<List<StatisticProduct>>> GetProducts(
            DateTime from,
            DateTime to,
            ProductRatingMode mode,
            Guid[] partnerIds = null,
            Guid[] sellerIds = null,
            Guid[] outletIds = null,
            Guid[] categoryIds = null);


        Task<Result> SendSale(
            Core.Features.Sale.Domain.Sale sale);

        /// <summary>
        /// Returns both a CydevelStatus and a Result, so callers must check both.
        /// </summary>
        Task<Tuple<CydevelStatus, Result>> SendReturns(
            Core.Api.Cydevel.Data.Returns returns);

        /// <summary>
        /// The stocktake filters take long store and inspector ids, while SendStocktake takes Guid
        /// ids for the same roles, so the two id kinds are not interchangeable.
        /// </summary>
        Task<Result<PagedData<Api.Cydevel.Data.StocktakeGetDto>>> GetStocktakes(
            int page = 1,
            int pageSize = 100,
            StocktakingState[] stateIds = null,
            long[] storeIds = null,
            long[] inspectorIds = null);

        Task<Result<Api.Cydevel.Data.StocktakePostDto>> SendStocktake(
            Guid inspectorId,
            Guid storeId,
            bool isPartial);

        Task<Result<StocktakeStateChangeResult>> UpdateStocktake(
            Guid stocktakeId,
            Core.Api.Cydevel.Data.Stocktake stocktake);

        /// <summary>
        /// Orders are listed per department Guid and can be narrowed to one OrderStatus, while the
        /// single-order calls below address an order by its long id.
        /// </summary>
        Task<Result<InternetFranchiseOrder[]>> GetInternetFranchiseOrders(
            Guid departmentId,
            OrderStatus? status = null);

        Task<Tuple<CydevelStatus, InternetFranchiseOrder>> GetInternetFranchiseOrder(
             long orderId);

        /// <summary>
        /// Returns only a count for the department rather than the orders themselves.
        /// </summary>
        Task<Result<int>> GetInWorkIFOrdersCount(
            Guid departmentId);

        Task<Result> UpdateInternetFranchiseOrder(
            long orderId,
            Core.Api.Cydevel.Data.ChangeInternetFranchiseOrder order);

        /// <summary>
        /// Returns TenantDatabase Category entities, the same type DemoData.Categories.Get builds.
        /// </summary>
        Task<Result<IReadOnlyList<Database.TenantDatabase.Entities.Category>>> GetCatogoris();

        /// <summary>
        /// itemId and amount are optional, so the template can be requested for the sale as a whole
        /// or narrowed by item or amount.
        /// </summary>
        Task<Result<RefundTemplate>> GetRefundTemplate(
            Guid saleId,
            long? itemId = null,
            decimal? amount = null);

        Task<Result> PostRefund(
            Refund refund);

        Task<Result<StatisticSale>> GetSale(
            Guid id);

        Task<Result> HeartBeat();

        #region Referral

        /// <summary>
        /// Creating a session yields a ReferralSession, which GetReferralCard, EditReferralCard and
        /// GetReferralClient take as their first argument.
        /// </summary>
        Task<DataPackage<ReferralCode, ReferralSession>> CreateReferralSession(
            ReferralSessionPost referralSessionPost);

        Task<DataPackage<ReferralCode>> ConfirmReferralSession(
            ReferralSessionPut referralSession);

        Task<DataPackage<ReferralCode>> IssueReferralCard(
            ReferralCardPost referralCard);

        Task<DataPackage<ReferralCode, ReferralCard>> GetReferralCard(
            ReferralSession referralSession);

        Task<DataPackage<ReferralCode>> EditReferralCard(
            ReferralSession referralSession,
            ReferralCardPut referralCard);

        Task<DataPackage<ReferralCode>> CreateReferralClient(
            ReferralProfilePost referralProfile);

        Task<DataPackage<ReferralCode, ReferralClient>> GetReferralClient(
            ReferralSession referralSession);

        Task<DataPackage<ReferralCode, ReferralCardStrategy[]>> GetReferralCardStrategies();

        /// <summary>
        /// Looks up by card number and returns the existence flag as the package payload.
        /// </summary>
        Task<DataPackage<ReferralCode, bool>> IsReferralProfileExists(string cardNumber);

        #endregion

        /// <summary>
        /// The My and Outlet variants of time series and payment types take the same five
        /// parameters, with user, department and partner ids all nullable. DemoData.TimeSeries
        /// builds Series arrays of this type.
        /// </summary>
        Task<Result<Core.Api.Cydevel.Data.Series[]>> GetMyTimeSeries(
            DateTime startTime,
            DateTime endTime,
            Guid? userId,
            Guid? departmentId,
            Guid? partnerId);

        Task<Result<Core.Api.Cydevel.Data.Series[]>> GetOutletTimeSeries(
            DateTime startTime,
            DateTime endTime,
            Guid? userId,
            Guid? departmentId,
            Guid? partnerId);

        /// <summary>
        /// Returns a single PaymentType rather than an array; DemoData.PaymentTypes.Get builds a
        /// random one.
        /// </summary>
        Task<Result<Core.Api.Cydevel.Data.PaymentType>> GetMyPaymentTypes(
            DateTime startTime,
            DateTime endTime,
            Guid? userId,
            Guid? departmentId,
            Guid? partnerId);

        Task<Result<Core.Api.Cydevel.Data.PaymentType>> GetOutletPaymentTypes(
            DateTime startTime,
            DateTime endTime,
            Guid? userId,
            Guid? departmentId,
            Guid? partnerId);

        /// <summary>
        /// SendStoreDocument posts a new document. The get, delete and status calls address a
        /// document by Guid id, and delete and status changes also require its StoreDocumentType.
        /// </summary>
        Task<Result<StoreDocumentPostResponse>> SendStoreDocument(StoreDocument storeDocument);
        Task<Result<List<StoreDocumentItemFullGet>>> GetStoreDocumentItems(Guid id);
        Task<Result<StoreDocumentGet>> GetStoreDocument(Guid id);

        /// <summary>
        /// The date range and storeId are required, while type, status and createdBy narrow the
        /// list. Paging defaults to page 1 with 100 entries.
        /// </summary>
        Task<Result<StoreDocumentPagedDataResponse>> GetStoreDocuments(
            DateTime startDate,
            DateTime endDate,
            Guid storeId,
            StoreDocumentType? type,
            StoreDocumentStatus? status,
            Guid? createdBy = null,
            int page = 1,
            int pageSize = 100);

        Task<Result> DeleteStoreDocument(Guid id, StoreDocumentType type);
        Task<Result> PutDocumentStatus(Guid id, StoreDocumentType type, StoreDocumentStatus status);

        /// <summary>
        /// The snapshot variants take a snapshotId in addition to the document id, and
        /// GetStoreDocumentVersions lists a document's versions.
        /// </summary>
        Task<Result<StoreDocumentGet>> GetStoreDocumentWithSnapshot(Guid id, Guid snapshotId);
        Task<Result<List<StoreDocumentItemFullGet>>> GetStoreDocumentItemsWithSnapshot(Guid id, Guid snapshotId);

        Task<Result<List<Features.StoreDocuments.Models.Get.StoreDocumentVersion>>> GetStoreDocumentVersions(Guid id);

        Task<Result<List<Features.StoreDocuments.Models.Attachments.StoreDocumentAttachment>>> GetStoreDocumentFiles(Guid storeDocumentId);
        /// <summary>
        /// Each file is sent as its name and the path of the local file.
        /// </summary>
        Task<Result<List<Features.StoreDocuments.Models.Attachments.StoreDocumentAttachment>>> PostStoreDocumentFiles(Guid storeDocumentId, (string name, string file)[] files);
        /// <summary>
        /// Attachments are removed one at a time by document id plus attachment id.
        /// </summary>
        Task<Result> DeleteStoreDocumentFiles(Guid storeDocumentId, Guid attachmentId);

        Task<Result<VersionInfo>> GetAndroidVersionInfo();

        Task<Result<VersionInfo>> GetWindowsVersionInfo();

        Task<Result<VersionInfo>> GetIOsVersionInfo();

        /// <summary>
        /// Returns OutletPricesList entries, the type DemoData.OutletPricesLists.Get holds.
        /// </summary>
        Task<Result<IReadOnlyList<OutletPricesList>>> GetOutletsPricesLists();

        /// <summary>
        /// Takes the same date range and partner, seller and outlet filters as GetSales, without a
        /// search string.
        /// </summary>
        Task<Result<PieChart>> GetPieChart(DateTime from, DateTime to, Guid[] partnerIds = null, Guid[] sellerIds = null, Guid[] outletIds = null);
    }
}
