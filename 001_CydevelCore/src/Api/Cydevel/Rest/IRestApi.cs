/*
 * Declares asynchronous remote calls grouped by area: app versions and user data, catalogue sync,
 * sales and refunds, stocktakes, franchise orders, referral cards, sales analytics and store
 * documents with attachments. Each returns a DataPackage whose first type argument is the outcome
 * code, ReferralCode for referral calls and DataPackageCode for the rest, and whose second, where
 * present, is the payload. The product, stock and price calls are paged and take an optional
 * lastSync time. An enum of HTTP verbs follows.
 */
using Cydevel.Core.Database.TenantDatabase.Entities;
using Cydevel.Core.Features.StoreDocuments.Models;
using Cydevel.Core.Features.StoreDocuments.Models.Attachments;
using Cydevel.Core.Features.StoreDocuments.Models.Get;
using Cydevel.Core.Features.StoreDocuments.Models.Post;
using Cydevel.Core.Api.Cydevel.Data;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cydevel.Core.Api.Cydevel.Rest
{
    public interface IRestApi
    {
        /// <summary>
        /// The three ActualVersion calls return a bare version string, whereas
        /// GetAndroidVersionInfo and its siblings near the end return a VersionInfo.
        /// </summary>
        Task<DataPackage<DataPackageCode, string>> GetAndroidActualVersion();
        Task<DataPackage<DataPackageCode, string>> GetWindowsActualVersion();
        Task<DataPackage<DataPackageCode, string>> GetIosActualVersion();
        /// <summary>
        /// получить параметры авторизации (используется для определения версии программы, проверки сетевого соединения)
        /// </summary>
        Task<DataPackage<DataPackageCode, User>> GetUserData(Guid userId, DateTime clienTime);
        Task<DataPackage<DataPackageCode, Partner>> GetPartner(Guid partnerId);
        /// <summary>
        /// Both include flags default to true, so a call giving only page and pageSize passes true
        /// for blocked suppliers and blocked products; the category and supplier arrays and
        /// lastSync default to null.
        /// </summary>
        Task<DataPackage<DataPackageCode, SyncronizedPagedDataResponse<Product>>> GetItems(int page, int pageSize, bool includeBlockedSuppliers = true, bool includeBlockedProducts = true,
            Guid[] categories = null, Guid[] suppliers = null, DateTime? lastSync = null);
        Task<DataPackage<DataPackageCode, Category[]>> GetCategories();
        /// <summary>
        /// Stock amounts for one store, and prices for one price list below, come in the same
        /// SyncronizedPagedDataResponse shape as GetItems.
        /// </summary>
        Task<DataPackage<DataPackageCode, SyncronizedPagedDataResponse<AmountByGoodId>>> GetItemsAmount(Guid storeId, int page, int pageSize, DateTime? lastSync = null);
        Task<DataPackage<DataPackageCode, SyncronizedPagedDataResponse<Price>>> GetItemsPrices(Guid priceListId, int page, int pageSize, DateTime? lastSync = null);
        /// <summary>
        /// Sales between from and to come back as PagedData; the partner, seller and outlet arrays
        /// and the search text default to null.
        /// </summary>
        Task<DataPackage<DataPackageCode, PagedData<StatisticSale>>> GetSales(int page, int pageSize, DateTime from, DateTime to, 
            Guid[] partnerIds = null, Guid[] sellerIds = null, Guid[] outletIds = null, string search = null);
        /// <summary>
        /// A sent sale yields a Guid, while SendReturns yields a long.
        /// </summary>
        Task<DataPackage<DataPackageCode, Guid>> SendSale(Sale sale);
        Task<DataPackage<DataPackageCode, long>> SendReturns(Returns returns);
        /// <summary>
        /// page and pageSize default to 1 and 100, as in GetStoreDocuments; store and inspector
        /// filters are long ids, unlike the Guids SendStocktake takes.
        /// </summary>
        Task<DataPackage<DataPackageCode, PagedData<StocktakeGetDto>>> GetStocktakes(int page = 1, int pageSize = 100, StocktakingState[] stateIds = null, long[] storeIds = null, long[] inspectorIds = null);
        Task<DataPackage<DataPackageCode>> UpdateStocktake(Guid stocktakeId, Stocktake stocktake);
        Task<DataPackage<DataPackageCode, InternetFranchiseOrder[]>> GetInternetFranchiseOrders(Guid departmentId, OrderStatus? status = null);
        /// <summary>
        /// Orders are addressed by a long id here and in UpdateInternetFranchiseOrder, which sends
        /// a ChangeInternetFranchiseOrder and returns only a code.
        /// </summary>
        Task<DataPackage<DataPackageCode, InternetFranchiseOrder>> GetInternetFranchiseOrder(long orderId);
        Task<DataPackage<DataPackageCode>> UpdateInternetFranchiseOrder(long orderId, ChangeInternetFranchiseOrder order);
        Task<DataPackage<DataPackageCode, StatisticSale>> GetSale(Guid id);
        Task<DataPackage<DataPackageCode>> PostRefund(Refund refund);
        /// <summary>
        /// itemId and amount are nullable but have no defaults, so callers must pass them, even as
        /// null.
        /// </summary>
        Task<DataPackage<DataPackageCode, RefundTemplate>> GetRefundTemplate(Guid saleId, long? itemId, decimal? amount);
        /// <summary>
        /// Calls from here to IsReferralProfileExists report outcomes as ReferralCode; three of
        /// them take a ReferralSession, the type CreateReferralSession returns.
        /// </summary>
        Task<DataPackage<ReferralCode, ReferralCardStrategy[]>> GetReferralCardStrategies();
        Task<DataPackage<ReferralCode, ReferralClient>> GetReferralClient(ReferralSession referralSession);
        Task<DataPackage<ReferralCode>> CreateReferralClient(ReferralProfilePost referralProfile);
        Task<DataPackage<ReferralCode>> EditReferralCard(ReferralSession referralSession, ReferralCardPut referralCard);
        Task<DataPackage<ReferralCode, ReferralCard>> GetReferralCard(ReferralSession referralSession);
        Task<DataPackage<ReferralCode>> IssueReferralCard(ReferralCardPost referralCard);
        Task<DataPackage<ReferralCode>> ConfirmReferralSession(ReferralSessionPut referralSession);
        Task<DataPackage<ReferralCode, ReferralSession>> CreateReferralSession(ReferralSessionPost referralSessionPost);
        Task<DataPackage<ReferralCode, bool>> IsReferralProfileExists(string cardNumber);
        /// <summary>
        /// The My and Outlet forms of time series and payment types share one parameter list, and
        /// all three ids are nullable with no default.
        /// </summary>
        Task<DataPackage<DataPackageCode, Series[]>> GetMyTimeSeries(DateTime startTime, DateTime endTime, Guid? userId, Guid? departmentId, Guid? partnerId);
        Task<DataPackage<DataPackageCode, Series[]>> GetOutletTimeSeries(DateTime startTime, DateTime endTime, Guid? userId, Guid? departmentId, Guid? partnerId);
        /// <summary>
        /// mode picks a ProductRatingMode, and the four id filter arrays default to null.
        /// </summary>
        Task<DataPackage<DataPackageCode, List<StatisticProduct>>> GetProducts(
            DateTime from, DateTime to, ProductRatingMode mode, Guid[] partnerIds = null, Guid[] sellerIds = null, Guid[] outletIds = null, Guid[] categoryIds = null);
        Task<DataPackage<DataPackageCode, PaymentType>> GetMyPaymentTypes(DateTime startTime, DateTime endTime, Guid? userId, Guid? departmentId, Guid? partnerId);
        Task<DataPackage<DataPackageCode, PaymentType>> GetOutletPaymentTypes(DateTime startTime, DateTime endTime, Guid? userId, Guid? departmentId, Guid? partnerId);

        // Stocktaking
        Task<DataPackage<DataPackageCode, StocktakePostDto>> SendStocktake(Guid inspectorId, Guid storeId, bool isPartial);

        // Store documents
        Task<DataPackage<DataPackageCode, StoreDocumentPagedDataResponse>> GetStoreDocuments(DateTime startDate, DateTime endDate, Guid storeId, StoreDocumentType? type, StoreDocumentStatus? status, Guid? createdBy = null, int page = 1, int pageSize = 100);
        Task<DataPackage<DataPackageCode, StoreDocumentGet>> GetStoreDocument(Guid id);
        Task<DataPackage<DataPackageCode, List<StoreDocumentItemFullGet>>> GetStoreDocumentItems(Guid id);
        Task<DataPackage<DataPackageCode, StoreDocumentPostResponse>> SendStoreDocument(StoreDocument storeDocument);
        /// <summary>
        /// Deleting a document or setting its status needs its StoreDocumentType besides the Guid,
        /// and both return only a code.
        /// </summary>
        Task<DataPackage<DataPackageCode>> DeleteStoreDocument(Guid id, StoreDocumentType type);
        Task<DataPackage<DataPackageCode>> PutDocumentStatus(Guid id, StoreDocumentType type, StoreDocumentStatus status);

        /// <summary>
        /// These mirror GetStoreDocument and GetStoreDocumentItems with an extra snapshotId;
        /// GetStoreDocumentVersions returns a document's StoreDocumentVersion list.
        /// </summary>
        Task<DataPackage<DataPackageCode, StoreDocumentGet>> GetStoreDocumentWithSnapshot(Guid id, Guid snapshotId);
        Task<DataPackage<DataPackageCode, List<StoreDocumentItemFullGet>>> GetStoreDocumentItemsWithSnapshot(Guid id, Guid snapshotId);
        Task<DataPackage<DataPackageCode, List<StoreDocumentVersion>>> GetStoreDocumentVersions(Guid id);
        Task<DataPackage<DataPackageCode, List<StoreDocumentAttachment>>> GetStoreDocumentFiles(Guid storeDocumentId);
        /// <summary>
        /// Each attachment is its name and the path of the local file to upload, and the call
        /// returns the attachment list.
        /// </summary>
        Task<DataPackage<DataPackageCode, List<StoreDocumentAttachment>>> PostStoreDocumentFiles(
            Guid storeDocumentId,
            (string fileName, string filePath)[] files);
        /// <summary>
        /// Removes a single attachment, identified by both the document Guid and the attachment
        /// Guid.
        /// </summary>
        Task<DataPackage<DataPackageCode>> DeleteStoreDocumentFiles(Guid storeDocumentId, Guid attachmentId);

        // Прочее
        Task<DataPackage<DataPackageCode>> HeartBeat();
        Task<DataPackage<DataPackageCode, VersionInfo>> GetAndroidVersionInfo();
        Task<DataPackage<DataPackageCode, VersionInfo>> GetWindowsVersionInfo();
        Task<DataPackage<DataPackageCode, VersionInfo>> GetIosVersionInfo();
        Task<DataPackage<DataPackageCode, OutletPricesList[]>> GetOutletsPricesLists();
        /// <summary>
        /// Unlike GetProducts, the pie chart takes no category filter and no rating mode; its id
        /// arrays default to null.
        /// </summary>
        Task<DataPackage<DataPackageCode, PieChart>> GetPieChart(
            DateTime from, DateTime to, Guid[] partnerIds = null, Guid[] sellerIds = null, Guid[] outletIds = null);
    }

    /// <summary>
    /// HTTP-методы
    /// </summary>
    public enum Method
    {
        /// <summary>
        /// Members are implicitly numbered from GET as 0 to MERGE as 7, so GET is the default
        /// value.
        /// </summary>
        GET,
        POST,
        PUT,
        DELETE,
        HEAD,
        OPTIONS,
        PATCH,
        MERGE
    }
}
