using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.DemoMode;
using Cydevel.Core.Features.Stocktake;
using Cydevel.Core.Features.StoreDocuments.Models;
using Cydevel.Core.Features.StoreDocuments.Models.Attachments;
using Cydevel.Core.Features.StoreDocuments.Models.Get;
using Cydevel.Core.Features.StoreDocuments.Models.Post;
using Cydevel.Core.Helpers;
using Cydevel.Core.Resources.Strings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using StoreProductAmount = Cydevel.Core.Database.AccountDatabase.Entities.StoreProductAmount;

namespace Cydevel.Core.Api
{
    /// <summary>
    /// The server of the demo account, played locally: the catalogue, statistics and outlets come
    /// from DemoData, and what the demo user sends (sales, refunds, stocktakes, store documents)
    /// is kept in memory for as long as the account is open, so it can be read back.
    /// </summary>
    internal sealed class DemoNetworkManager : INetworkManager
    {
        private readonly object _lock = new object();
        private readonly Random _random = new Random();
        private readonly List<StatisticSale> _sentSales = new List<StatisticSale>();
        private readonly List<StocktakeGetDto> _stocktakes = new List<StocktakeGetDto>();
        private readonly Dictionary<Guid, DemoStoreDocument> _storeDocuments = new Dictionary<Guid, DemoStoreDocument>();
        private long _lastSaleNumber;
        private long _lastStoreDocumentNumber;

        /// <summary>
        /// The demo has no server whose connection could change, and never asks to switch the
        /// department.
        /// </summary>
        public event EventHandler<NetworkConnectionStatusChangedArgs> NetworkConnectionStatusChanged
        {
            add { }
            remove { }
        }

        public event EventHandler<CurrentDepartmentSwitchRequestedArgs> CurrentDepartmentSwitchRequsted
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Every answer is local, so the demo is always connected.
        /// </summary>
        public Task<bool> IsConnected()
        {
            return Task.FromResult(true);
        }

        public Task<Result<User>> GetUserData(Guid userId, DateTime clientTime)
        {
            return Task.FromResult(userId == DemoData.User.Id
                ? Result.Ok(DemoData.User.Get)
                : Result.Fail<User>(ApiResponseResources.user_does_not_exists));
        }

        public Task<Result<Partner>> GetPartner(Guid partnerId)
        {
            return Task.FromResult(partnerId == DemoData.Partner.Id
                ? Result.Ok(DemoData.Partner.Get)
                : Result.Fail<Partner>(CommonResources.common_error_getting_data));
        }

        public Task<Result> HeartBeat()
        {
            return Task.FromResult(Result.Ok());
        }

        #region Versions

        public Task<Result<VersionInfo>> GetAndroidVersionInfo()
        {
            return Task.FromResult(Result.Ok(GetVersionInfo("android")));
        }

        public Task<Result<VersionInfo>> GetWindowsVersionInfo()
        {
            return Task.FromResult(Result.Ok(GetVersionInfo("windows")));
        }

        public Task<Result<VersionInfo>> GetIOsVersionInfo()
        {
            return Task.FromResult(Result.Ok(GetVersionInfo("ios")));
        }

        /// <summary>
        /// The demo knows of no newer version and lets the running one live forever.
        /// </summary>
        private static VersionInfo GetVersionInfo(string platform)
        {
            return new VersionInfo
            {
                Current = new VersionData { Platform = platform }
            };
        }

        #endregion

        #region Catalogue

        /// <summary>
        /// The demo catalogue never changes, so every synchronisation gets all of it, filtered
        /// by the categories and suppliers asked for.
        /// </summary>
        public Task<Result<SyncronizedPagedDataResponse<Product>>> GetItems(int page, int pageSize,
            bool includeBlockedSuppliers = true, bool includeBlockedProducts = true, Guid[] categories = null,
            Guid[] suppliers = null, DateTime? lastSync = null)
        {
            var products = DemoData.Products.Get
                .Where(t => categories == null || (t.Categories ?? new Guid[0]).Any(categories.Contains))
                .Where(t => suppliers == null || suppliers.Contains(t.SupplierId));
            return Task.FromResult(Result.Ok(ToPage(products, page, pageSize)));
        }

        public Task<Result<IReadOnlyList<Database.TenantDatabase.Entities.Category>>> GetCatogoris()
        {
            return Task.FromResult(Result.Ok<IReadOnlyList<Database.TenantDatabase.Entities.Category>>(DemoData.Categories.Get));
        }

        public Task<Result<SyncronizedPagedDataResponse<Price>>> GetItemsPrices(Guid priceListId, int page, int pageSize,
            DateTime? lastSync = null)
        {
            var prices = DemoData.Prices.Get.Where(t => t.PriceListId == priceListId);
            return Task.FromResult(Result.Ok(ToPage(prices, page, pageSize)));
        }

        public Task<Result<SyncronizedPagedDataResponse<StoreProductAmount>>> GetItemsAmount(Guid storeId, int page,
            int pageSize, DateTime? lastSync = null)
        {
            var amounts = DemoData.StoreProductAmounts.Get.Where(t => t.StoreServerId == storeId);
            return Task.FromResult(Result.Ok(ToPage(amounts, page, pageSize)));
        }

        public Task<Result<IReadOnlyList<OutletPricesList>>> GetOutletsPricesLists()
        {
            return Task.FromResult(Result.Ok<IReadOnlyList<OutletPricesList>>(DemoData.OutletPricesLists.Get));
        }

        #endregion

        #region Sales and refunds

        public Task<Result> SendSale(Features.Sale.Domain.Sale sale)
        {
            if (sale == null)
                throw new ArgumentNullException(nameof(sale));

            lock (_lock)
            {
                if (_sentSales.All(t => t.Id != sale.Id))
                    _sentSales.Add(ToStatisticSale(sale, ++_lastSaleNumber));
            }

            return Task.FromResult(Result.Ok());
        }

        public Task<Result<List<StatisticSale>>> GetSales(DateTime from, DateTime to, Guid[] partnerIds = null,
            Guid[] sellerIds = null, Guid[] outletIds = null, string search = null)
        {
            var sales = GetAllSales()
                .Where(t => t.SoldOn >= from && t.SoldOn <= to)
                .Where(t => sellerIds == null || sellerIds.Contains(t.SellerId))
                .Where(t => outletIds == null || outletIds.Contains(t.OutletId))
                .Where(t => string.IsNullOrWhiteSpace(search)
                            || t.Number.ToString().Contains(search)
                            || (t.Items ?? new StatisticItem[0]).Any(i => i.Title != null
                                && i.Title.IndexOf(search, StringComparison.CurrentCultureIgnoreCase) >= 0))
                .OrderByDescending(t => t.SoldOn)
                .ToList();
            return Task.FromResult(Result.Ok(sales));
        }

        public Task<Result<StatisticSale>> GetSale(Guid id)
        {
            var sale = GetAllSales().FirstOrDefault(t => t.Id == id);
            return Task.FromResult(sale != null
                ? Result.Ok(sale)
                : Result.Fail<StatisticSale>(CommonResources.common_error_getting_data));
        }

        public Task<Result<List<StatisticProduct>>> GetProducts(DateTime from, DateTime to, ProductRatingMode mode,
            Guid[] partnerIds = null, Guid[] sellerIds = null, Guid[] outletIds = null, Guid[] categoryIds = null)
        {
            return Task.FromResult(Result.Ok(DemoData.StatisticsProducts.Get.ToList()));
        }

        /// <summary>
        /// Proposes to pay back the money and bonuses of the part refunded: the whole rest of the
        /// sale, or the item's share of the sale's payment for the quantity asked.
        /// </summary>
        public Task<Result<RefundTemplate>> GetRefundTemplate(Guid saleId, long? itemId = null, decimal? amount = null)
        {
            lock (_lock)
            {
                var sale = GetAllSales().FirstOrDefault(t => t.Id == saleId);
                if (sale == null)
                    return Task.FromResult(Result.Fail<RefundTemplate>(CommonResources.common_error_getting_data));

                var money = sale.PaymentCash + sale.PaymentCashless + sale.PaymentOther;
                if (!itemId.HasValue)
                {
                    return Task.FromResult(Result.Ok(new RefundTemplate
                    {
                        SaleId = saleId,
                        RefundSum = money - sale.GetRefundsPrice(),
                        RefundBonus = sale.PaymentBonus - sale.RefundBonus
                    }));
                }

                var item = sale.Items?.FirstOrDefault(t => t.Id == itemId.Value);
                if (item == null || item.Amount == decimal.Zero)
                    return Task.FromResult(Result.Fail<RefundTemplate>(CommonResources.common_error_getting_data));

                var itemsTotal = sale.GetItemsTotalPrice();
                var itemTotal = (item.PricePerUnit * item.Amount - item.Discount) * (amount ?? item.Amount) / item.Amount;
                var share = itemsTotal == decimal.Zero ? decimal.Zero : itemTotal / itemsTotal;
                return Task.FromResult(Result.Ok(new RefundTemplate
                {
                    SaleId = saleId,
                    ItemId = itemId,
                    RefundSum = Math.Round(money * share, 2),
                    RefundBonus = Math.Round(sale.PaymentBonus * share, 2)
                }));
            }
        }

        /// <summary>
        /// Books the refund on the sale: its sums and the refunded items (all of them when no item
        /// is named).
        /// </summary>
        public Task<Result> PostRefund(Refund refund)
        {
            if (refund == null)
                throw new ArgumentNullException(nameof(refund));

            lock (_lock)
            {
                var sale = GetAllSales().FirstOrDefault(t => t.Id == refund.SaleId);
                if (sale == null)
                    return Task.FromResult(Result.Fail(CommonResources.common_error_getting_data));

                var payment = refund.Payment ?? new RefundPayment();
                sale.RefundCash += payment.Cash;
                sale.RefundCashless += payment.Cashless;
                sale.RefundOther += payment.Other;
                sale.RefundBonus += payment.Bonus;
                if (payment.Other != decimal.Zero)
                    sale.RefundOtherPaymentType = payment.OtherPaymentType;
                foreach (var item in sale.Items ?? new StatisticItem[0])
                {
                    if (!refund.ItemId.HasValue || item.Id == refund.ItemId.Value)
                        item.IsRefunded = true;
                }
            }

            return Task.FromResult(Result.Ok());
        }

        public Task<Tuple<CydevelStatus, Result>> SendReturns(Returns returns)
        {
            if (returns == null)
                throw new ArgumentNullException(nameof(returns));

            return Task.FromResult(Tuple.Create(CydevelStatus.Ok, Result.Ok()));
        }

        /// <summary>
        /// The demo sales from DemoData followed by those sent in this session; the demo ones are
        /// read once, so the refunds booked on them are kept.
        /// </summary>
        private List<StatisticSale> GetAllSales()
        {
            lock (_lock)
            {
                if (_demoSales == null)
                    _demoSales = DemoData.Sales.Get?.ToList() ?? new List<StatisticSale>();
                return _demoSales.Concat(_sentSales).ToList();
            }
        }

        private List<StatisticSale> _demoSales;

        private static StatisticSale ToStatisticSale(Features.Sale.Domain.Sale sale, long number)
        {
            var items = sale.GetMergedDiscountItems(false);
            return new StatisticSale
            {
                Id = sale.Id,
                Number = number,
                OutletId = sale.DepartmentServerId,
                OutletTitle = DemoData.Outlets.Get.FirstOrDefault(t => t.Id == sale.DepartmentServerId)?.Title,
                SellerId = sale.UserServerId,
                SoldOn = sale.SellTimeUTC ?? DateTime.UtcNow,
                PaymentCash = sale.Payment.Cash,
                PaymentCashless = sale.Payment.Cashless,
                PaymentBonus = sale.Payment.Bonus,
                PaymentOther = sale.Payment.Other,
                PaymentOtherPaymentType = sale.Payment.OtherPaymentType,
                PaymentTransactionNumber = sale.Payment.TransactionInfo.HasValue
                    ? sale.Payment.TransactionInfo.Value.TransactionNumber
                    : null,
                CustomerEmailOrPhone = sale.CustomerEmailOrPhone,
                Items = items.Select((t, i) => new StatisticItem
                {
                    Id = i + 1,
                    ProductId = t.ServerProductId,
                    Title = t.Title,
                    Article = t.Article,
                    Barcodes = (t.Barcodes ?? new ProductBarcode[0]).Select(b => b.Value).ToArray(),
                    UnitTitle = t.UnitTitle,
                    BaseToUnitRatio = t.BaseToUnitRatio,
                    PricePerUnit = t.SellPricePerUnit,
                    Amount = t.Amount,
                    Discount = EntityConverter.CalculateApiDiscount(t, sale),
                    IsPriceSetManually = t.IsPriceSetManually,
                    IsComposite = t.Components != null && t.Components.Length > 0,
                    Components = (t.Components ?? new SaleItemComponent[0]).Select(c => new StatisticItemComponent
                    {
                        ProductId = c.ProductId,
                        Amount = c.Amount,
                        UnitTitle = c.UnitTitle,
                        BaseToUnitRatio = c.BaseToUnitRatio,
                        SlotNumber = c.SlotNumber,
                        IsMarked = c.IsMarked,
                        IsExcisable = c.IsExcisable,
                        MarkingCodes = c.MarkingCodes,
                        Title = DemoData.Products.Get.FirstOrDefault(p => p.Id == c.ProductId)?.Title
                    }).ToArray(),
                    IsMarked = t.IsMarked,
                    IsExcisable = t.IsExcisable,
                    MarkingCode = t.MarkingCode
                }).ToArray()
            };
        }

        #endregion

        #region Stocktakes

        public Task<Result<PagedData<StocktakeGetDto>>> GetStocktakes(int page = 1, int pageSize = 100,
            StocktakingState[] stateIds = null, long[] storeIds = null, long[] inspectorIds = null)
        {
            lock (_lock)
            {
                var stocktakes = _stocktakes.Where(t => stateIds == null || stateIds.Contains(t.Status));
                return Task.FromResult(Result.Ok<PagedData<StocktakeGetDto>>(ToPage(stocktakes, page, pageSize)));
            }
        }

        public Task<Result<StocktakePostDto>> SendStocktake(Guid inspectorId, Guid storeId, bool isPartial)
        {
            var stocktake = new StocktakeGetDto
            {
                Id = Guid.NewGuid(),
                Status = StocktakingState.InProgress,
                InspectorId = inspectorId,
                StoreId = storeId,
                IsPartial = isPartial
            };
            lock (_lock)
            {
                _stocktakes.Add(stocktake);
            }

            return Task.FromResult(Result.Ok(new StocktakePostDto
            {
                Id = stocktake.Id,
                Status = stocktake.Status,
                InspectorId = inspectorId,
                StoreId = storeId,
                IsPartial = isPartial
            }));
        }

        /// <summary>
        /// Only a stocktake still in progress can change its state; any other answers a conflict,
        /// as the server does.
        /// </summary>
        public Task<Result<StocktakeStateChangeResult>> UpdateStocktake(Guid stocktakeId, Stocktake stocktake)
        {
            if (stocktake == null)
                throw new ArgumentNullException(nameof(stocktake));

            lock (_lock)
            {
                var stored = _stocktakes.FirstOrDefault(t => t.Id == stocktakeId);
                if (stored == null || stored.Status != StocktakingState.InProgress)
                    return Task.FromResult(Result.Ok(StocktakeStateChangeResult.Conflict));

                stored.Status = stocktake.State;
            }

            return Task.FromResult(Result.Ok(StocktakeStateChangeResult.Success));
        }

        #endregion

        #region Internet franchise

        /// <summary>
        /// The demo partner does not take part in the internet franchise, so there are no orders.
        /// </summary>
        public Task<Result<InternetFranchiseOrder[]>> GetInternetFranchiseOrders(Guid departmentId, OrderStatus? status = null)
        {
            return Task.FromResult(Result.Ok(new InternetFranchiseOrder[0]));
        }

        public Task<Tuple<CydevelStatus, InternetFranchiseOrder>> GetInternetFranchiseOrder(long orderId)
        {
            return Task.FromResult(Tuple.Create(CydevelStatus.NotFound, (InternetFranchiseOrder)null));
        }

        public Task<Result<int>> GetInWorkIFOrdersCount(Guid departmentId)
        {
            return Task.FromResult(Result.Ok(0));
        }

        public Task<Result> UpdateInternetFranchiseOrder(long orderId, ChangeInternetFranchiseOrder order)
        {
            return Task.FromResult(Result.Fail(CommonResources.common_function_unavailable));
        }

        #endregion

        #region Referral

        /// <summary>
        /// The demo has no loyalty programme: it knows no cards, clients or card types and issues
        /// none.
        /// </summary>
        public Task<DataPackage<ReferralCode, ReferralSession>> CreateReferralSession(ReferralSessionPost referralSessionPost)
        {
            var code = referralSessionPost?.Type == ReferralKeyType.Phone
                ? ReferralCode.ReferralInvalidPhoneNumber
                : ReferralCode.ReferralCardNotFound;
            return Task.FromResult(Refuse<ReferralSession>(code));
        }

        public Task<DataPackage<ReferralCode>> ConfirmReferralSession(ReferralSessionPut referralSession)
        {
            return Task.FromResult<DataPackage<ReferralCode>>(Refuse<object>(ReferralCode.ReferralInvalidSession));
        }

        public Task<DataPackage<ReferralCode>> IssueReferralCard(ReferralCardPost referralCard)
        {
            return Task.FromResult<DataPackage<ReferralCode>>(Refuse<object>(ReferralCode.ReferralCardStrategyNotFound));
        }

        public Task<DataPackage<ReferralCode, ReferralCard>> GetReferralCard(ReferralSession referralSession)
        {
            return Task.FromResult(Refuse<ReferralCard>(ReferralCode.ReferralInvalidSession));
        }

        public Task<DataPackage<ReferralCode>> EditReferralCard(ReferralSession referralSession, ReferralCardPut referralCard)
        {
            return Task.FromResult<DataPackage<ReferralCode>>(Refuse<object>(ReferralCode.ReferralInvalidSession));
        }

        public Task<DataPackage<ReferralCode>> CreateReferralClient(ReferralProfilePost referralProfile)
        {
            return Task.FromResult<DataPackage<ReferralCode>>(Refuse<object>(ReferralCode.ReferralCardNotFound));
        }

        public Task<DataPackage<ReferralCode, ReferralClient>> GetReferralClient(ReferralSession referralSession)
        {
            return Task.FromResult(Refuse<ReferralClient>(ReferralCode.ReferralInvalidSession));
        }

        public Task<DataPackage<ReferralCode, ReferralCardStrategy[]>> GetReferralCardStrategies()
        {
            return Task.FromResult(new DataPackage<ReferralCode, ReferralCardStrategy[]>
            {
                Code = ReferralCode.Ok,
                Response = new ReferralCardStrategy[0]
            });
        }

        public Task<DataPackage<ReferralCode, bool>> IsReferralProfileExists(string cardNumber)
        {
            return Task.FromResult(new DataPackage<ReferralCode, bool>
            {
                Code = ReferralCode.Ok,
                Response = false
            });
        }

        private static DataPackage<ReferralCode, T> Refuse<T>(ReferralCode code)
        {
            return ApplicationNetworkManager.ProcessDataPackageToResult(
                new DataPackage<ReferralCode, T> { Code = code },
                t => false);
        }

        #endregion

        #region Statistics

        public Task<Result<Series[]>> GetMyTimeSeries(DateTime startTime, DateTime endTime, Guid? userId,
            Guid? departmentId, Guid? partnerId)
        {
            return Task.FromResult(Result.Ok(GetTimeSeries(startTime, endTime)));
        }

        public Task<Result<Series[]>> GetOutletTimeSeries(DateTime startTime, DateTime endTime, Guid? userId,
            Guid? departmentId, Guid? partnerId)
        {
            return Task.FromResult(Result.Ok(GetTimeSeries(startTime, endTime)));
        }

        public Task<Result<PaymentType>> GetMyPaymentTypes(DateTime startTime, DateTime endTime, Guid? userId,
            Guid? departmentId, Guid? partnerId)
        {
            lock (_lock)
            {
                return Task.FromResult(Result.Ok(DemoData.PaymentTypes.Get(_random)));
            }
        }

        public Task<Result<PaymentType>> GetOutletPaymentTypes(DateTime startTime, DateTime endTime, Guid? userId,
            Guid? departmentId, Guid? partnerId)
        {
            lock (_lock)
            {
                return Task.FromResult(Result.Ok(DemoData.PaymentTypes.Get(_random)));
            }
        }

        /// <summary>
        /// The payments and refunds of the sales in the period, by payment channel.
        /// </summary>
        public async Task<Result<PieChart>> GetPieChart(DateTime from, DateTime to, Guid[] partnerIds = null,
            Guid[] sellerIds = null, Guid[] outletIds = null)
        {
            var sales = (await GetSales(from, to, partnerIds, sellerIds, outletIds).ConfigureAwait(false)).Value;
            var salesValues = new[]
            {
                PieValue(PieChartPaymentType.Cash, sales.Sum(t => t.PaymentCash)),
                PieValue(PieChartPaymentType.Cashless, sales.Sum(t => t.PaymentCashless)),
                PieValue(PieChartPaymentType.Bonus, sales.Sum(t => t.PaymentBonus))
            }.Concat(sales.GroupBy(t => t.PaymentOtherPaymentType)
                .Select(g => PieValue(PieChartPaymentType.Other, g.Sum(t => t.PaymentOther), g.Key))).ToArray();
            var refundsValues = new[]
            {
                PieValue(PieChartPaymentType.Cash, sales.Sum(t => t.RefundCash)),
                PieValue(PieChartPaymentType.Cashless, sales.Sum(t => t.RefundCashless))
            }.Concat(sales.GroupBy(t => t.RefundOtherPaymentType)
                .Select(g => PieValue(PieChartPaymentType.Other, g.Sum(t => t.RefundOther), g.Key))).ToArray();
            var totalValues = salesValues
                .Select(s => PieValue(s.PaymentType,
                    s.Amount - refundsValues.Where(r => r.PaymentType == s.PaymentType && r.OtherPaymentType == s.OtherPaymentType).Sum(r => r.Amount),
                    s.OtherPaymentType))
                .ToArray();

            return Result.Ok(new PieChart
            {
                Sales = new PieChartSales { Values = salesValues },
                Refunds = new PieChartSales { Values = refundsValues },
                Total = new PieChartSales { Values = totalValues }
            });
        }

        private static PieChartValues PieValue(PieChartPaymentType type, decimal amount,
            Features.Sale.Domain.OtherPaymentType otherPaymentType = default(Features.Sale.Domain.OtherPaymentType))
        {
            return new PieChartValues { PaymentType = type, Amount = amount, OtherPaymentType = otherPaymentType };
        }

        /// <summary>
        /// A day is shown by two-hour points, a longer period by days.
        /// </summary>
        private Series[] GetTimeSeries(DateTime startTime, DateTime endTime)
        {
            lock (_lock)
            {
                return (endTime - startTime).Days < 1
                    ? DemoData.TimeSeries.GetSeriesInDay(startTime, _random)
                    : DemoData.TimeSeries.GetSeriesInDaysPeriod(startTime, endTime, _random);
            }
        }

        #endregion

        #region Store documents

        public Task<Result<StoreDocumentPostResponse>> SendStoreDocument(StoreDocument storeDocument)
        {
            if (storeDocument == null)
                throw new ArgumentNullException(nameof(storeDocument));

            lock (_lock)
            {
                if (!_storeDocuments.TryGetValue(storeDocument.Id, out var stored))
                {
                    stored = new DemoStoreDocument
                    {
                        Document = new StoreDocumentGet
                        {
                            Id = storeDocument.Id,
                            Number = (++_lastStoreDocumentNumber).ToString()
                        }
                    };
                    _storeDocuments[storeDocument.Id] = stored;
                }

                var document = stored.Document;
                document.DocumentType = storeDocument.Type;
                document.Status = storeDocument.Apply ? StoreDocumentStatus.Applied : StoreDocumentStatus.Draft;
                document.FromStoreId = storeDocument.SourceStoreId;
                document.FromStoreTitle = GetStoreTitle(storeDocument.SourceStoreId);
                document.ToStoreId = storeDocument.DestinationStoreId;
                document.ToStoreTitle = GetStoreTitle(storeDocument.DestinationStoreId);
                document.Comment = storeDocument.Comment;
                document.LastEditOn = DateTime.UtcNow;
                document.AppliedOn = storeDocument.Apply ? storeDocument.AppliedOn ?? DateTime.UtcNow : (DateTime?)null;
                stored.Items = (storeDocument.ItemsList ?? new List<StoreDocumentItem>()).Select(ToItemGet).ToList();
                document.TotalCostOfSales = stored.Items.Sum(t => t.Total);

                return Task.FromResult(Result.Ok(new StoreDocumentPostResponse
                {
                    Id = document.Id,
                    Number = document.Number
                }));
            }
        }

        public Task<Result<StoreDocumentPagedDataResponse>> GetStoreDocuments(DateTime startDate, DateTime endDate,
            Guid storeId, StoreDocumentType? type, StoreDocumentStatus? status, Guid? createdBy = null, int page = 1,
            int pageSize = 100)
        {
            lock (_lock)
            {
                var documents = _storeDocuments.Values
                    .Select(t => t.Document)
                    .Where(t => (t.AppliedOn ?? t.LastEditOn) >= startDate && (t.AppliedOn ?? t.LastEditOn) <= endDate)
                    .Where(t => t.FromStoreId == storeId || t.ToStoreId == storeId)
                    .Where(t => !type.HasValue || t.DocumentType == type.Value)
                    .Where(t => !status.HasValue || t.Status == status.Value)
                    .ToList();
                var pageData = documents.Skip((page - 1) * pageSize).Take(pageSize).ToList();
                return Task.FromResult(Result.Ok(new StoreDocumentPagedDataResponse
                {
                    Data = pageData,
                    Page = page,
                    PageSize = pageSize,
                    Total = documents.Count,
                    TotalCostOfSales = documents.Sum(t => t.TotalCostOfSales)
                }));
            }
        }

        public Task<Result<StoreDocumentGet>> GetStoreDocument(Guid id)
        {
            lock (_lock)
            {
                return Task.FromResult(_storeDocuments.TryGetValue(id, out var stored)
                    ? Result.Ok(stored.Document)
                    : Result.Fail<StoreDocumentGet>(CommonResources.common_error_getting_data));
            }
        }

        public Task<Result<List<StoreDocumentItemFullGet>>> GetStoreDocumentItems(Guid id)
        {
            lock (_lock)
            {
                return Task.FromResult(_storeDocuments.TryGetValue(id, out var stored)
                    ? Result.Ok(stored.Items.ToList())
                    : Result.Fail<List<StoreDocumentItemFullGet>>(CommonResources.common_error_getting_data));
            }
        }

        public Task<Result> DeleteStoreDocument(Guid id, StoreDocumentType type)
        {
            return PutDocumentStatus(id, type, StoreDocumentStatus.Deleted);
        }

        public Task<Result> PutDocumentStatus(Guid id, StoreDocumentType type, StoreDocumentStatus status)
        {
            lock (_lock)
            {
                if (!_storeDocuments.TryGetValue(id, out var stored) || stored.Document.DocumentType != type)
                    return Task.FromResult(Result.Fail(CommonResources.common_error_getting_data));

                stored.Document.Status = status;
                stored.Document.LastEditOn = DateTime.UtcNow;
                if (status == StoreDocumentStatus.Applied && !stored.Document.AppliedOn.HasValue)
                    stored.Document.AppliedOn = DateTime.UtcNow;
            }

            return Task.FromResult(Result.Ok());
        }

        /// <summary>
        /// The demo keeps no history of a document, so it has no versions and every snapshot is
        /// the document as it stands.
        /// </summary>
        public Task<Result<StoreDocumentGet>> GetStoreDocumentWithSnapshot(Guid id, Guid snapshotId)
        {
            return GetStoreDocument(id);
        }

        public Task<Result<List<StoreDocumentItemFullGet>>> GetStoreDocumentItemsWithSnapshot(Guid id, Guid snapshotId)
        {
            return GetStoreDocumentItems(id);
        }

        public Task<Result<List<StoreDocumentVersion>>> GetStoreDocumentVersions(Guid id)
        {
            return Task.FromResult(Result.Ok(new List<StoreDocumentVersion>()));
        }

        public Task<Result<List<StoreDocumentAttachment>>> GetStoreDocumentFiles(Guid storeDocumentId)
        {
            lock (_lock)
            {
                return Task.FromResult(_storeDocuments.TryGetValue(storeDocumentId, out var stored)
                    ? Result.Ok(stored.Attachments.ToList())
                    : Result.Fail<List<StoreDocumentAttachment>>(CommonResources.common_error_getting_data));
            }
        }

        /// <summary>
        /// The files stay where they are on this device; their attachments point to them.
        /// </summary>
        public Task<Result<List<StoreDocumentAttachment>>> PostStoreDocumentFiles(Guid storeDocumentId,
            (string name, string file)[] files)
        {
            if (files == null)
                throw new ArgumentNullException(nameof(files));

            lock (_lock)
            {
                if (!_storeDocuments.TryGetValue(storeDocumentId, out var stored))
                    return Task.FromResult(Result.Fail<List<StoreDocumentAttachment>>(CommonResources.common_error_getting_data));

                var user = DemoData.User.Get;
                var added = files.Select(t => new StoreDocumentAttachment
                {
                    Id = Guid.NewGuid(),
                    AuthorId = user.Id,
                    AuthorName = user.FullName,
                    AuthorAvatarUrl = user.AvatarUrl,
                    AttachedDateTime = DateTime.UtcNow,
                    Title = t.name,
                    DownloadUrl = t.file
                }).ToList();
                stored.Attachments.AddRange(added);
                return Task.FromResult(Result.Ok(added));
            }
        }

        public Task<Result> DeleteStoreDocumentFiles(Guid storeDocumentId, Guid attachmentId)
        {
            lock (_lock)
            {
                if (!_storeDocuments.TryGetValue(storeDocumentId, out var stored)
                    || stored.Attachments.RemoveAll(t => t.Id == attachmentId) == 0)
                    return Task.FromResult(Result.Fail(CommonResources.common_error_getting_data));
            }

            return Task.FromResult(Result.Ok());
        }

        private static string GetStoreTitle(Guid? storeId)
        {
            return storeId.HasValue
                ? DemoData.Outlets.Get.FirstOrDefault(t => t.StoreId == storeId.Value)?.Title
                : null;
        }

        private static StoreDocumentItemFullGet ToItemGet(StoreDocumentItem item)
        {
            var product = DemoData.Products.Get.FirstOrDefault(t => t.Id == item.ProductId);
            return new StoreDocumentItemFullGet
            {
                Id = item.Id,
                ProductId = item.ProductId,
                Title = product?.Title,
                Article = product?.Article,
                AccountingUnitId = product?.AccountingUnitId ?? Guid.Empty,
                Amount = item.Amount,
                AmountInBaseUnit = item.Amount * item.BaseToUnitRatio,
                BaseToUnitRatio = item.BaseToUnitRatio,
                UnitTitle = item.UnitTitle,
                PricePerUnit = item.PricePerUnit,
                PricePerBaseUnit = item.PricePerBaseUnit,
                Total = item.Total
            };
        }

        /// <summary>
        /// A store document sent in the demo, with its items and attachments.
        /// </summary>
        private sealed class DemoStoreDocument
        {
            public StoreDocumentGet Document { get; set; }

            public List<StoreDocumentItemFullGet> Items { get; set; } = new List<StoreDocumentItemFullGet>();

            public List<StoreDocumentAttachment> Attachments { get; } = new List<StoreDocumentAttachment>();
        }

        #endregion

        private static SyncronizedPagedDataResponse<T> ToPage<T>(IEnumerable<T> all, int page, int pageSize)
        {
            var list = all.ToList();
            return new SyncronizedPagedDataResponse<T>
            {
                Data = list.Skip((Math.Max(page, 1) - 1) * pageSize).Take(pageSize).ToList(),
                Total = list.Count,
                Page = page,
                PageSize = pageSize,
                SyncronizedAt = DateTime.UtcNow
            };
        }
    }
}
