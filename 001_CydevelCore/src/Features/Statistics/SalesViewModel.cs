/*
 * Drives a sales statistics screen. It works out a date window from the range type held by the
 * sales statistics service, downloads either the user's own sales or the trade points' sales for
 * that window, and hands them to a list wrapper that the view binds to. From that list it then
 * builds sold, refunded and net totals. The view calls the *Command methods and listens to the
 * ViewRequest signals, which ask it to show or close a sale, open the range dialog, refresh, or
 * start a price sync. The sales type set by InitCommand decides which download call is made, so it
 * must be set before the first load. An explanatory message takes the list's place when offline,
 * when nothing is found or when a download fails, and the message's tag decides what its button
 * does.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

// ReSharper disable InconsistentNaming

namespace Cydevel.Core.Features.Statistics
{
    public sealed class SalesViewModel : NotifyObject
    {
        /// <summary>
        /// Each tag's value is its own name, so the tags are distinct strings that identify which
        /// message a button or dialog result belongs to.
        /// </summary>
        private const string _confirmDialogTag = nameof(_confirmDialogTag);
        private const string _explanatoryBadConnectionTag = nameof(_explanatoryBadConnectionTag);
        private const string _explanatoryRangeNotChoosed = nameof(_explanatoryRangeNotChoosed);
        private const string _explanatoryPriceListNotLoaded = nameof(_explanatoryPriceListNotLoaded);
        private const string _explanatoryChangePeriodTag = nameof(_explanatoryChangePeriodTag);

        private SalesType _salesType;
        private bool _listVisibility;
        private ExplanatoryInfo _explanatoryInfo;
        private int _columnCount;
        private bool _refreshing;
        private string _saleSoldInfo;
        private string _saleRefundInfo;
        private bool _saleRefundInfoVisibility;
        private ProgressBarInfo _progressBarInfo;
        private bool _inactive;

        private readonly IAppDeviceService _appDeviceService;
        private readonly IAnalyticsService _analyticsService;
        private readonly INetworkManager _networkManager;
        private readonly TenantContext _tenantContext;
        private readonly ISalesStatisticsService _salesStatisticsService;
        /// <summary>
        /// A single wrapper lives for the whole view model; reloads swap the list inside it rather
        /// than replacing the object exposed through SalesListData.
        /// </summary>
        private readonly ListDataWrapper<StatisticSale> _listDataWrapper = new ListDataWrapper<StatisticSale>();

        /// <summary>
        /// Every dependency is required; a null argument throws ArgumentNullException at
        /// construction.
        /// </summary>
        public SalesViewModel(
            IAppDeviceService appDeviceService,
            IAnalyticsService analyticsService,
            ITimeConverter timeConverter,
            INetworkManager networkManager,
            ISalesStatisticsService salesStatisticsService,
            IAppThemeService themeService,
            TenantContext tenantContext)
        {
            _appDeviceService = appDeviceService ?? throw new ArgumentNullException(nameof(appDeviceService));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            TimeConverter = timeConverter ?? throw new ArgumentNullException(nameof(timeConverter));
            _networkManager = networkManager ?? throw new ArgumentNullException(nameof(networkManager));
            _salesStatisticsService = salesStatisticsService ?? throw new ArgumentNullException(nameof(salesStatisticsService));
            _themeService = themeService ?? throw new ArgumentNullException(nameof(themeService));
            _tenantContext = tenantContext ?? throw new ArgumentNullException(nameof(tenantContext));
        }

        public string PrimaryColor => _themeService.SelectedTheme.PrimaryColor;

        public IListData<StatisticSale> SalesListData => _listDataWrapper;

        public ViewRequest<StatisticSale> ShowSaleRequested { get; } = new ViewRequest<StatisticSale>();

        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmRequested { get; } = new ViewRequest<ConfirmDialogRequestedArgs>();

        /// <summary>
        /// SalesByMe maps to MySales and every other sales type maps to TradePointsSales;
        /// DownloadSales uses this to pick the service call.
        /// </summary>
        public CydevelView CydevelView
        {
            get
            {
                switch (_salesType)
                {
                    case SalesType.SalesByMe:
                        return CydevelView.MySales;
                    case SalesType.SalesByTradePoint:
                        return CydevelView.TradePointsSales;
                    default:
                        return CydevelView.TradePointsSales;
                }
            }
        }
        public bool IsSplitScreenMode => _appDeviceService.IsSplitScreenMode;

        public ViewRequest StartSyncPrice { get; } = new ViewRequest();

        public ITimeConverter TimeConverter { get; }

        public ViewRequest RefreshListRequested { get; } = new ViewRequest();

        public ViewRequest CloseSaleRequested { get; } = new ViewRequest();

        public bool ListVisibility
        {
            get => _listVisibility;
            set => Set(ref _listVisibility, value);
        }

        public ViewRequest RangeTypeDialogRequested { get; } = new ViewRequest();

        public ExplanatoryInfo Info
        {
            get => _explanatoryInfo;
            set => Set(ref _explanatoryInfo, value);
        }

        public int ColumnCount
        {
            get => _columnCount;
            set => Set(ref _columnCount, value);
        }

        public bool Refreshing
        {
            get => _refreshing;
            set => Set(ref _refreshing, value);
        }

        public string SaleRefundInfo
        {
            get => _saleRefundInfo;
            set => Set(ref _saleRefundInfo, value);
        }

        public ProgressBarInfo ProgressBarInfo
        {
            get => _progressBarInfo;
            set => Set(ref _progressBarInfo, value);
        }

        public bool SaleRefundInfoVisibility
        {
            get => _saleRefundInfoVisibility;
            set => Set(ref _saleRefundInfoVisibility, value);
        }

        public bool Inactive
        {
            get => _inactive;
            set => Set(ref _inactive, value);
        }

        public ViewRequest RefreshDataRequested { get; } = new ViewRequest();

        #region Integral Values For Sales

        private string _saleTotalInfo;
        private string _saleTotalChecksInfo;
        private string _salesSoldLabel;
        private string _salesRefundLabel;
        private string _salesResultLabel;
        private string _saleSoldCount;
        private string _saleRefundCount;
        private string _saleResultCount;
        private string _saleSoldPrice;
        private string _saleRefundPrice;
        private string _saleResultPrice;
        private string _checkCount;
        private IAppThemeService _themeService;

        public string SalesSoldLabel
        {
            get => _salesSoldLabel;
            set => Set(ref _salesSoldLabel, value);
        }

        public string SalesRefundLabel
        {
            get => _salesRefundLabel;
            set => Set(ref _salesRefundLabel, value);
        }

        public string SalesResultLabel
        {
            get => _salesResultLabel;
            set => Set(ref _salesResultLabel, value);
        }

        public string SalesSoldCount
        {
            get => _saleSoldCount;
            set => Set(ref _saleSoldCount, value);
        }

        public string SalesRefundCount
        {
            get => _saleRefundCount;
            set => Set(ref _saleRefundCount, value);
        }

        public string SalesResultCount
        {
            get => _saleResultCount;
            set => Set(ref _saleResultCount, value);
        }

        public string SalesSoldPrice
        {
            get => _saleSoldPrice;
            set => Set(ref _saleSoldPrice, value);
        }

        public string SalesRefundPrice
        {
            get => _saleRefundPrice;
            set => Set(ref _saleRefundPrice, value);
        }

        public string SalesResultPrice
        {
            get => _saleResultPrice;
            set => Set(ref _saleResultPrice, value);
        }

        public string CheckCount
        {
            get => _checkCount;
            set => Set(ref _checkCount, value);
        }

        #endregion

        /// <summary>
        /// Only stores the sales type; nothing is loaded here.
        /// </summary>
        public void InitCommand(SalesType salesType)
        {
            _salesType = salesType;
        }

        /// <summary>
        /// Opening as a dialog is gated by Inactive, so a second dialog request is dropped until
        /// SaleClosedCommand clears the flag; a non-dialog show neither checks nor sets it.
        /// </summary>
        public void ShowSaleCommand(StatisticSale sale, bool asDialog)
        {
            if (asDialog)
            {
                if (Inactive)
                    return;

                Inactive = true;
            }

            ShowSaleRequested?.OnNext(sale);
        }

        public void SaleClosedCommand()
        {
            Inactive = false;
        }

        /// <summary>
        /// Two columns in split-screen mode, one otherwise.
        /// </summary>
        public void ConfigurationChangedCommand()
        {
            ColumnCount = _appDeviceService.IsSplitScreenMode ? 2 : 1;
        }

        /// <summary>
        /// async void, so an exception here is not observed by the caller; ConfigureAwait(false)
        /// lets the property updates after the first await run off the calling context.
        /// </summary>
        public async void CreateCommand()
        {
            ColumnCount = _appDeviceService.IsSplitScreenMode ? 2 : 1;

            // When offline, the screen shows a bad-connection message whose repeat button leads to
            // a reload through ExplanatoryButtonClickedCommand, and no load is attempted.
            if (!await _networkManager.IsConnected().ConfigureAwait(false))
            {
                Info = new ExplanatoryInfo(
                    CommonResources.explanatory_bad_connection_title,
                    CommonResources.explanatory_bad_connection_stocktake_description,
                    CommonResources.common_repeat,
                    tag: _explanatoryBadConnectionTag,
                    explanatoryMessageType: ExplanatoryMessageType.BadConnection);
                return;
            }

            // Placeholder message shown until a range is chosen; it has no tag, so its button does
            // nothing in ExplanatoryButtonClickedCommand.
            Info = new ExplanatoryInfo(
                CommonResources.explanatory_sales_default_title,
                "",
                "",
                tag: null,
                explanatoryMessageType: ExplanatoryMessageType.None);

            // A load starts only when both stored dates are set; ReloadSales then applies its own
            // range-type check.
            if (_salesStatisticsService.SalesScreenStartDate != DateTime.MinValue &&
                _salesStatisticsService.SalesScreenFinishDate != DateTime.MinValue)
                await ReloadSales().ConfigureAwait(false);
        }

        /// <summary>
        /// Loads sales for the current range, shows a message for the outcome and recomputes the
        /// totals. With withoutProgressBar set, the current list stays in place and the progress
        /// bar is not touched while loading.
        /// </summary>
        private async Task ReloadSales(bool withoutProgressBar = false)
        {
            // && binds tighter than ||, so this returns when the range type is Unselected, or when
            // both dates are still MinValue; one unset date alone does not stop it.
            if (_salesStatisticsService.SalesScreenRangeType == SalesRangeType.Unselected ||
                _salesStatisticsService.SalesScreenStartDate == DateTime.MinValue &&
                _salesStatisticsService.SalesScreenFinishDate == DateTime.MinValue)
                return;

            if (!Refreshing)
            {
                Refreshing = true;
            }

            // Clears any previous message so the list area is free while loading.
            Info = null;

            // The list is reset only in progress-bar mode, so a quiet refresh keeps the old sales
            // visible until the new ones arrive.
            if (!withoutProgressBar)
            {
                ProgressBarInfo = new ProgressBarInfo(FromAndroidResources.sales_loading);
                _listDataWrapper.ResetWrappedList();
            }

            Result result;
            string reportName;
            // Today and Yesterday cover midnight to 23:59:59 of that day in local time.
            if (_salesStatisticsService.SalesScreenRangeType == SalesRangeType.Today)
            {
                result = await DownloadSales(DateTime.Now.Date, DateTime.Now.Date + new TimeSpan(23, 59, 59))
                              .ConfigureAwait(false);
                reportName = "Today Report";
            }
            else if (_salesStatisticsService.SalesScreenRangeType == SalesRangeType.Yesterday)
            {
                result = await DownloadSales((DateTime.Now.AddDays(-1)).Date,
                        (DateTime.Now.AddDays(-1)).Date + new TimeSpan(23, 59, 59)).ConfigureAwait(false);
                reportName = "Yesterday Report";
            }
            else if (_salesStatisticsService.SalesScreenRangeType == SalesRangeType.ByDateRange)
            {
                result = await DownloadSales(_salesStatisticsService.SalesScreenStartDate,
                    _salesStatisticsService.SalesScreenFinishDate).ConfigureAwait(false);
                reportName = "Custom Date Report";
            }
            else if (_salesStatisticsService.SalesScreenRangeType == SalesRangeType.Week)
            {
                // (DayOfWeek + 6) % 7 counts the days since Monday: Sunday (0) gives 6 and
                // Wednesday (3) gives 2, so the window runs from Monday 00:00 to the following
                // Sunday 23:59:59.
                result = await DownloadSales((DateTime.Now.AddDays(-(((int)DateTime.Now.DayOfWeek + 6) % 7))).Date,
                        (DateTime.Now.AddDays(-(((int)DateTime.Now.DayOfWeek + 6) % 7))).Date.AddDays(6) + new TimeSpan(23, 59, 59))
                    .ConfigureAwait(false);
                reportName = "Week Report";
            }
            else if (_salesStatisticsService.SalesScreenRangeType == SalesRangeType.Month)
            {
                // AddDays(-Day + 1) goes back to the 1st. For 15 March that means -14 days, to 1
                // March; adding 31 - 1 = 30 days and 23:59:59 gives 31 March 23:59:59.
                result = await DownloadSales((DateTime.Now.AddDays(-DateTime.Now.Day + 1)).Date,
                        (DateTime.Now.AddDays(-DateTime.Now.Day + 1)).Date +
                        new TimeSpan(DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month) - 1, 23, 59, 59))
                    .ConfigureAwait(false);
                reportName = "Month Report";
            }
            else
            {
                // Any other range type uses the stored dates, the same as ByDateRange, under a
                // different report name.
                result = await DownloadSales(_salesStatisticsService.SalesScreenStartDate,
                    _salesStatisticsService.SalesScreenFinishDate).ConfigureAwait(false);
                reportName = "Custom Date Range Report";
            }

            if (result.Success)
            {
                // A successful load with no sales shows a nothing-found message whose button
                // reopens the range dialog; otherwise the message is cleared so the list shows.
                Info = _listDataWrapper.Count == 0
                    ? new ExplanatoryInfo(CommonResources.explanatory_no_sales_title,
                        CommonResources.explanatory_no_sales_description,
                        CommonResources.change_period,
                        tag: _explanatoryChangePeriodTag,
                        explanatoryMessageType: ExplanatoryMessageType.NothingFound)
                    : null;

                // Analytics are sent only on success, with the report name picked above and
                // whether these are the user's own sales.
                _analyticsService.SalesReportShowed(_salesType == SalesType.SalesByMe, reportName);
            }
            else
            {
                // On failure the service's error text becomes the message body, and the
                // bad-connection tag makes its button reload.
                Info = new ExplanatoryInfo(
                    CommonResources.explanatory_bad_connection_stocktake_title,
                    result.Error,
                    CommonResources.common_repeat,
                    tag: _explanatoryBadConnectionTag,
                    explanatoryMessageType: ExplanatoryMessageType.BadConnection);
            }

            // The progress bar is cleared only if this call set it.
            if (!withoutProgressBar)
                ProgressBarInfo = null;

            // Runs after failure as well, over whatever list the wrapper then holds, and
            // Refreshing is cleared only after the totals are filled.
            FillIntegralData();

            Refreshing = false;
        }

        /// <summary>
        /// Returns a failed result without touching the list. On success the list is replaced only
        /// when a value came back, so a null value leaves the previous list in the wrapper.
        /// </summary>
        public async Task<Result> DownloadSales(DateTime startDate, DateTime endDate)
        {
            Result<System.Collections.Generic.List<StatisticSale>> result = CydevelView == CydevelView.MySales
                ? await _salesStatisticsService.GetMySalesByDateRange(startDate, endDate).ConfigureAwait(false)
                : await _salesStatisticsService.GetSalesByDateRange(startDate, endDate, true).ConfigureAwait(false);

            if (result.Failure)
                return result;

            // The proxy's delegate captures this result, so the wrapper reads the list returned by
            // this call.
            if (result.Value != null)
                _listDataWrapper.SetWrappedList(new ListDataProxy<StatisticSale>(() => result.Value));

            return result;
        }

        /// <summary>
        /// Builds the summary strings from the loaded sales: sold, refunded and net amounts with
        /// the tenant's currency symbol, item counts, and the number of sales.
        /// </summary>
        private void FillIntegralData()
        {
            var sales = _listDataWrapper.GetList();

            // Sold amount is cash + cashless + other; bonus payments are summed separately and
            // added only when positive.
            var totalSold = sales.Sum(x => x.PaymentCash + x.PaymentCashless + x.PaymentOther);
            var itemsSoldCount = sales.Sum(x => x.Items.Length);
            var totalBonus = sales.Sum(x => x.PaymentBonus);

            var totalRefund = sales.Sum(x => x.RefundCash + x.RefundCashless + x.RefundOther);
            var itemsRefundedCount = sales.Sum(x => x.Items.Count(item => item.IsRefunded));
            var refundBonus = sales.Sum(x => x.RefundBonus);

            SalesSoldLabel = FromAndroidResources.soled_text;
            // Example: sales paid 100 in money plus 20 in bonus show 120; with no bonus they show
            // 100.
            SalesSoldPrice = totalBonus > 0
                ? ValuesConverter.GetFormatPriceWithCurrency(totalSold + totalBonus, _tenantContext.Tenant.GetCurrencySymbol())
                : ValuesConverter.GetFormatPriceWithCurrency(totalSold, _tenantContext.Tenant.GetCurrencySymbol());
            SalesSoldCount = ValuesConverter.GetFormatAmountOfItems(itemsSoldCount);

            SalesRefundLabel = FromAndroidResources.refunded_text;
            SalesRefundPrice = refundBonus > 0
                ? ValuesConverter.GetFormatPriceWithCurrency(totalRefund + refundBonus, _tenantContext.Tenant.GetCurrencySymbol())
                : ValuesConverter.GetFormatPriceWithCurrency(totalRefund, _tenantContext.Tenant.GetCurrencySymbol());
            SalesRefundCount = ValuesConverter.GetFormatAmountOfItems(itemsRefundedCount);

            SalesResultLabel = FromAndroidResources.total_text;
            // Net bonus is added only when it is above zero. Sold 100, bonus 20, refund 30, refund
            // bonus 0 give 100 - 30 + 20 = 90; bonus 5 against refund bonus 10 shows just sold
            // minus refunded.
            SalesResultPrice = totalBonus - refundBonus > 0
                ? ValuesConverter.GetFormatPriceWithCurrency(totalSold - totalRefund + (totalBonus - refundBonus), _tenantContext.Tenant.GetCurrencySymbol())
                : ValuesConverter.GetFormatPriceWithCurrency(totalSold - totalRefund, _tenantContext.Tenant.GetCurrencySymbol());
            // Net item count is all items minus items flagged as refunded, e.g. 12 - 3 = 9.
            SalesResultCount = ValuesConverter.GetFormatAmountOfItems(itemsSoldCount - itemsRefundedCount);

            CheckCount = $"{CommonResources.common_total} {FromAndroidResources.common_checks}: {sales.Count} {CommonResources.amount_pcs}";
            // Visibility follows the money refunds only; a refund made purely in bonus leaves
            // totalRefund at 0 and keeps the refund row hidden.
            SaleRefundInfoVisibility = totalRefund != 0;
        }

        /// <summary>
        /// A full refresh first asks the view to close any open sale; a quiet refresh leaves it
        /// open.
        /// </summary>
        public async void StartRefreshCommand(bool withoutProgressBar)
        {
            if (!withoutProgressBar)
                CloseSaleRequested?.OnNext();

            await ReloadSales(withoutProgressBar).ConfigureAwait(false);
        }

        /// <summary>
        /// Only accepting a dialog tagged as bad connection triggers the refresh signal and a
        /// reload; every other tag or button is ignored.
        /// </summary>
        public async void OnDialogResultCommand(string tag, ConfirmDialogButton button)
        {
            if (tag == _explanatoryBadConnectionTag && button == ConfirmDialogButton.Accept)
            {
                RefreshDataRequested?.OnNext();
                await ReloadSales().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Routes an explanatory button by its message tag: change period opens the range dialog,
        /// price list starts a price sync, bad connection refreshes and reloads; other tags,
        /// including null, do nothing.
        /// </summary>
        public async void ExplanatoryButtonClickedCommand(string tag)
        {
            switch (tag)
            {
                case _explanatoryChangePeriodTag:
                    RangeTypeDialogRequested?.OnNext();
                    break;
                case _explanatoryPriceListNotLoaded:
                    StartSyncPrice?.OnNext();
                    break;
                case _explanatoryBadConnectionTag:
                    RefreshDataRequested?.OnNext();
                    await ReloadSales().ConfigureAwait(false);
                    break;
            }
        }
    }
}
