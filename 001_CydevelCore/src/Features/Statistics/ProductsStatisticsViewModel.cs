/*
 * Drives a product sales statistics screen. It loads per-product sales and a payment breakdown for
 * a date range, shows them through bindable properties, and prints them as a report on a fiscal
 * printer. InitCommand picks own or trade-point sales, and CreateCommand stores the rating mode,
 * checks the network and calls ReloadSales. ReloadSales works out the dates from the sales
 * statistics service, fills the product list through DownloadSales and keeps the pie chart that
 * PrintProductsCommand later prints through PrintPayments. Dialog and explanatory-button callbacks
 * come back by string tag to retry a load, change the period, or run a Z report when the fiscal
 * session is over.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.Statistics
{
    /// <summary>
    /// Inherits NotifyObject. Every bindable property below writes through its Set helper and
    /// passes its own name, so a binding hears of a change only when the value goes through the
    /// property setter.
    /// </summary>
    public sealed class ProductsStatisticsViewModel : NotifyObject
    {
        /// <summary>
        /// Data handed to the sales detail screen through LaunchSalesDetailScreen. GetSalesInfo
        /// fills it with strings that are already formatted, so the receiver only has to display
        /// them.
        /// </summary>
        public class SalesStatisticDetailInfo
        {
            /// <summary>
            /// Number of product rows in the list as text, not a sum of quantities. For three
            /// listed products it is "3", whatever their amounts.
            /// </summary>
            public string TotalCount { get; set; }

            /// <summary>
            /// One entry per distinct unit title among the listed products, in the order GroupBy
            /// first meets each unit while walking the list.
            /// </summary>
            public SaleStatisticDetailInfo[] SaleInfo { get; set; }

            /// <summary>
            /// One line per unit. Type holds the unit title used as the group key, and Count holds
            /// the formatted sum of amounts for that unit.
            /// </summary>
            public class SaleStatisticDetailInfo
            {
                public string Type { get; set; }

                public string Count { get; set; }
            }
        }

        /// <summary>
        /// The services are checked for null and assigned in the constructor. Nothing in this class
        /// assigns them anywhere else.
        /// </summary>
        private readonly IAnalyticsService _analyticsService;
        private readonly ILogger _logger;
        private readonly AccountContext _accountContext;
        private readonly TenantContext _tenantContext;
        private readonly INetworkManager _networkManager;
        private readonly ISalesStatisticsService _salesStatisticsService;
        private readonly ICydevelFiscalService _cydevelFiscalService;
        private readonly IAppDeviceService _appDeviceService;
        private readonly IUserService _userService;
        /// <summary>
        /// Backing list for ProductsListData. DownloadSales swaps in new contents, and ReloadSales
        /// empties it before any load that shows the progress dialog.
        /// </summary>
        private readonly ListDataWrapper<StatisticProduct> _listDataWrapper = new ListDataWrapper<StatisticProduct>();
        /// <summary>
        /// Set only by InitCommand. SalesByMe selects the user's own products, own pie chart and
        /// seller line; any other value selects trade-point data and the department line.
        /// </summary>
        private SalesType _salesType;
        private Maybe<ProgressBarInfo> _progressBar;
        private string _salesNamesLabel;
        private string _salesNamesCount;
        private string _salesPriceLabel;
        private string _salesPrice;
        /// <summary>
        /// Read on each PrimaryColor access, so the colour follows the theme service's current
        /// selection.
        /// </summary>
        private IAppThemeService _themeService;
        private ExplanatoryInfo _explanatoryInfo;
        /// <summary>
        /// The tags are const so they can serve as case labels in ExplanatoryButtonClickedCommand.
        /// Each one is compared with the tag the view passes back when a dialog or explanatory
        /// button is used.
        /// </summary>
        private const string _explanatoryBadConnectionTag = "_explanatoryBadConnectionTag";
        private const string _explanatoryChangePeriodTag = "_explanatoryChangePeriodTag";
        /// <summary>
        /// Tag for the question asked when printing reports an over-session result. A Confirm
        /// answer leads to a Z report in OnDialogResultCommand.
        /// </summary>
        private const string _fiscalOverSessionDialogTag = "_fiscalOverSessionDialogTag";
        /// <summary>
        /// Tag for the question of whether to print the Z report receipt. Any answer runs the
        /// report, and the answer only sets its argument.
        /// </summary>
        private const string _printZReportDialogTag = "_printZReportDialogTag";
        /// <summary>
        /// Backing field for ProgressBarInfo. Null means no progress dialog is shown.
        /// </summary>
        private ProgressBarInfo _progressBarInfo;
        private bool _inactive;
        /// <summary>
        /// Backing field for Refreshing, which ReloadSales raises at its start and lowers at its
        /// end.
        /// </summary>
        private bool _refreshing;
        /// <summary>
        /// Stored by CreateCommand and passed to every product download. When printing, each
        /// product also gets a flag that is true only for RegularAndComposite.
        /// </summary>
        private ProductRatingMode _productRatingMode;
        /// <summary>
        /// Payment breakdown from the last ReloadSales, or null when that chart request failed.
        /// PrintPayments reads it and prints no breakdown at all while it is null.
        /// </summary>
        private PieChart _pieChartResult;

        /// <summary>
        /// Asks the view for a confirm or error dialog. The tag in the args comes back to
        /// OnDialogResultCommand together with the button pressed.
        /// </summary>
        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmRequested { get; } =
            new ViewRequest<ConfirmDialogRequestedArgs>();

        public ViewRequest RefreshListRequested { get; } = new ViewRequest();

        /// <summary>
        /// Raised when the user presses the change-period button on the no-sales explanatory
        /// message.
        /// </summary>
        public ViewRequest RangeTypeDialogRequested { get; } = new ViewRequest();

        /// <summary>
        /// Raised just before a retry reload, whether the retry came from the bad-connection dialog
        /// or from its explanatory button.
        /// </summary>
        public ViewRequest RefreshDataRequested { get; } = new ViewRequest();

        /// <summary>
        /// Published by DetailInfoImageClicked, and only when the product list is not empty.
        /// </summary>
        public ViewRequest<SalesStatisticDetailInfo> LaunchSalesDetailScreen { get; } = new ViewRequest<SalesStatisticDetailInfo>();
        
        /// <summary>
        /// Each dependency is required. A null one throws ArgumentNullException naming that
        /// parameter, and the fields after it are then never assigned.
        /// </summary>
        public ProductsStatisticsViewModel(
            IAnalyticsService analyticsService,
            AccountContext accountContext,
            INetworkManager networkManager,
            ISalesStatisticsService salesStatisticsService,
            IAppDeviceService appDeviceService,
            ICydevelFiscalService cydevelFiscalService,
            IAppThemeService themeService,
            IUserService userService,
            ILogger logger,
            TenantContext tenantContext)
        {
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _accountContext = accountContext ?? throw new ArgumentNullException(nameof(accountContext));
            _networkManager = networkManager ?? throw new ArgumentNullException(nameof(networkManager));
            _salesStatisticsService = salesStatisticsService ?? throw new ArgumentNullException(nameof(salesStatisticsService));
            _appDeviceService = appDeviceService ?? throw new ArgumentNullException(nameof(appDeviceService));
            _cydevelFiscalService = cydevelFiscalService ?? throw new ArgumentNullException(nameof(cydevelFiscalService));
            _themeService = themeService ?? throw new ArgumentNullException(nameof(themeService));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _tenantContext = tenantContext ?? throw new ArgumentNullException(nameof(tenantContext));
        }

        /// <summary>
        /// Read on each access rather than cached, so the next binding read after a theme change
        /// gets the new colour.
        /// </summary>
        public string PrimaryColor => _themeService.SelectedTheme.PrimaryColor;

        /// <summary>
        /// Exposes the wrapper itself rather than a copy, so Count and contents follow whichever
        /// list DownloadSales last set.
        /// </summary>
        public IListData<StatisticProduct> ProductsListData => _listDataWrapper;

        /// <summary>
        /// The four summary strings SalesNamesLabel, SalesNamesCount, SalesPriceLabel and
        /// SalesPrice are written only by UpdateSalesStats, after each successful download that
        /// returns a list.
        /// </summary>
        public string SalesNamesLabel
        {
            get { return _salesNamesLabel; }

            set { Set(ref _salesNamesLabel, value, nameof(SalesNamesLabel)); }
        }

        public string SalesNamesCount
        {
            get { return _salesNamesCount; }

            set { Set(ref _salesNamesCount, value, nameof(SalesNamesCount)); }
        }

        public string SalesPriceLabel
        {
            get { return _salesPriceLabel; }

            set { Set(ref _salesPriceLabel, value, nameof(SalesPriceLabel)); }
        }

        public string SalesPrice
        {
            get { return _salesPrice; }

            set { Set(ref _salesPrice, value, nameof(SalesPrice)); }
        }

        /// <summary>
        /// Worked out from _salesType on each read. DownloadSales uses it to choose between own and
        /// trade-point products, while ReloadSales tests _salesType directly when choosing the pie
        /// chart; both reach the same choice.
        /// </summary>
        public CydevelView CydevelView =>
            _salesType != SalesType.SalesByMe ? CydevelView.TradePointsSales : CydevelView.MySales;

        public ITimeConverter TimeConverter { get; }

        /// <summary>
        /// Null hides the explanatory message. ReloadSales clears it before loading and then sets
        /// it for no sales or a failed load, or leaves it null when products were found.
        /// </summary>
        public ExplanatoryInfo Info
        {
            get { return _explanatoryInfo; }
            set { Set(ref _explanatoryInfo, value, nameof(Info)); }
        }

        /// <summary>
        /// A non-null value shows a dialog-style progress indicator. The methods below that set one
        /// set it back to null when they finish.
        /// </summary>
        public ProgressBarInfo ProgressBarInfo
        {
            get { return _progressBarInfo; }
            set { Set(ref _progressBarInfo, value, nameof(ProgressBarInfo)); }
        }

        public bool Inactive
        {
            get
            {
                return _inactive;
            }

            set
            {
                Set(ref _inactive, value, nameof(Inactive));
            }
        }

        /// <summary>
        /// Raised when ReloadSales starts and set back to false at its end, after both successful
        /// and failed download results.
        /// </summary>
        public bool Refreshing
        {
            get
            {
                return _refreshing;
            }

            set
            {
                Set(ref _refreshing, value, nameof(Refreshing));
            }
        }

        /// <summary>
        /// Only records which sales to show; it starts no load. Until it is called, _salesType
        /// keeps the enum's default value.
        /// </summary>
        public void InitCommand(SalesType salesType)
        {
            _salesType = salesType;
        }

        /// <summary>
        /// Passed through from the device service on each read.
        /// </summary>
        public bool IsSplitScreenMode => _appDeviceService.IsSplitScreenMode;

        /// <summary>
        /// Recomputes the summary strings from the current list. DownloadSales calls it right after
        /// swapping in new products, so the count and total match what is shown.
        /// </summary>
        private void UpdateSalesStats()
        {
            SalesPriceLabel = CommonResources.common_total + ":";
            SalesNamesLabel = CommonResources.total_titles;
            // Counts the product rows left after the positive-amount filter, not units sold.
            SalesNamesCount = $"{ProductsListData.Count}";
            SalesPrice = $"{FromAndroidResources.total_text}:";
            // Sums Money.Total over the listed rows and formats it with the tenant's currency
            // symbol. For rows of 100 and 250.5 it formats 350.5.
            var totalWithCurrency = ValuesConverter.GetFormatPriceWithCurrency(
                ProductsListData.Sum(t => t.Money.Total),
                _tenantContext.Tenant.GetCurrencySymbol());

            // SalesPrice ends as the formatted total, or an empty string when the formatter
            // returns null. This replaces the text set a few lines above.
            SalesPrice = totalWithCurrency ?? "";
        }

        /// <summary>
        /// Entry point when the screen is created. It is async void, so the caller cannot await it.
        /// The mode is stored first so that later retries and refreshes download with the same
        /// rating mode.
        /// </summary>
        public async void CreateCommand(ProductRatingMode mode)
        {
            _productRatingMode = mode;
            // With no connection it only shows the bad-connection message and loads nothing. That
            // message's Repeat button carries _explanatoryBadConnectionTag, which leads back to
            // ReloadSales.
            if (!await _networkManager.IsConnected().ConfigureAwait(false))
            {
                Info = new ExplanatoryInfo(
                    CommonResources.explanatory_bad_connection_title,
                    CommonResources.explanatory_bad_connection_stocktake_description,
                    CommonResources.common_repeat,
                    tag: _explanatoryBadConnectionTag,
                    explanatoryMessageType: ExplanatoryMessageType.BadConnection
                );

                return;
            }

            // Shows the default sales message until a load starts; ReloadSales clears it once it
            // runs.
            Info = new ExplanatoryInfo(CommonResources.explanatory_sales_default_title,
                "",
                "");

            // Loads only when both range dates have been set. While either is still
            // DateTime.MinValue the screen stays on the default message until a refresh or retry.
            if (_salesStatisticsService.SalesScreenStartDate != DateTime.MinValue &&
                _salesStatisticsService.SalesScreenFinishDate != DateTime.MinValue)
            {
                await ReloadSales(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Loads products and the payment breakdown for the range held by the sales statistics
        /// service, then sets the message from the result. Passing true for withoutProgressBar
        /// skips both the progress dialog and the emptying of the old list; every call in this
        /// class passes false.
        /// </summary>
        private async Task ReloadSales(bool withoutProgressBar = false)
        {
            // && binds tighter than ||. The method returns when the range type is Unselected, or
            // when both dates are MinValue; a range with only one date set still goes on to load.
            if (_salesStatisticsService.SalesScreenRangeType == SalesRangeType.Unselected ||
                    _salesStatisticsService.SalesScreenStartDate == DateTime.MinValue &&
                    _salesStatisticsService.SalesScreenFinishDate == DateTime.MinValue)
                return;

            if (!Refreshing)
            {
                Refreshing = true;
            }

            // Hides any earlier message so that it does not cover the new results while they load.
            Info = null;
            if (!withoutProgressBar)
            {
                // The dialog stays up through both the product and the pie chart requests and is
                // cleared near the end of the method.
                ProgressBarInfo = new ProgressBarInfo(FromAndroidResources.sales_loading, ProgressBarInfo.ProgressBarType.Dialog);
                // Empties the list before the download, so a failed download leaves it empty
                // instead of showing the previous range.
                _listDataWrapper.ResetWrappedList();
            }
            
            // status comes from the product download only. A failed pie chart request just leaves
            // _pieChartResult null and does not change the message.
            Result status;
            string reportName;
            // Today spans from midnight to 23:59:59 of the current local date.
            if (_salesStatisticsService.SalesScreenRangeType == SalesRangeType.Today)
            {
                status = await DownloadSales(DateTime.Now.Date, DateTime.Now.Date + new TimeSpan(23, 59, 59)).ConfigureAwait(false);
                // SalesByMe uses the own-sales pie chart and any other type uses the trade-point
                // one, matching the choice DownloadSales makes for products.
                var pieChartResult = _salesType == SalesType.SalesByMe
                        ? await _salesStatisticsService.GetMyPieChartByDateRange(DateTime.Now.Date, DateTime.Now.Date + new TimeSpan(23, 59, 59)).ConfigureAwait(false)
                        : await _salesStatisticsService.GetPieChartByDateRange(DateTime.Now.Date, DateTime.Now.Date + new TimeSpan(23, 59, 59)).ConfigureAwait(false);
                // A failed chart leaves null here, so a later print shows no payment breakdown.
                _pieChartResult = pieChartResult.Success ? pieChartResult.Value : null;
                // The report name is sent to analytics only after a successful load.
                reportName = "Today Report";
            }
            else if (_salesStatisticsService.SalesScreenRangeType == SalesRangeType.Yesterday)
            {
                // Yesterday is the same midnight-to-23:59:59 span, shifted back one day.
                status = await DownloadSales(DateTime.Now.AddDays(-1).Date, DateTime.Now.AddDays(-1).Date + new TimeSpan(23, 59, 59)).ConfigureAwait(false);
                var pieChartResult = _salesType == SalesType.SalesByMe
                        ? await _salesStatisticsService.GetMyPieChartByDateRange(DateTime.Now.AddDays(-1).Date, DateTime.Now.AddDays(-1).Date + new TimeSpan(23, 59, 59)).ConfigureAwait(false)
                        : await _salesStatisticsService.GetPieChartByDateRange(DateTime.Now.AddDays(-1).Date, DateTime.Now.AddDays(-1).Date + new TimeSpan(23, 59, 59)).ConfigureAwait(false);
                _pieChartResult = pieChartResult.Success ? pieChartResult.Value : null;
                reportName = "Yesterday Report";
            }
            else if (_salesStatisticsService.SalesScreenRangeType == SalesRangeType.ByDateRange)
            {
                // ByDateRange passes the stored start and finish dates as they are, without
                // extending the finish to the end of its day.
                status = await DownloadSales(_salesStatisticsService.SalesScreenStartDate, _salesStatisticsService.SalesScreenFinishDate).ConfigureAwait(false);
                var pieChartResult = _salesType == SalesType.SalesByMe
                        ? await _salesStatisticsService.GetMyPieChartByDateRange(_salesStatisticsService.SalesScreenStartDate, _salesStatisticsService.SalesScreenFinishDate).ConfigureAwait(false)
                        : await _salesStatisticsService.GetPieChartByDateRange(_salesStatisticsService.SalesScreenStartDate, _salesStatisticsService.SalesScreenFinishDate).ConfigureAwait(false);
                _pieChartResult = pieChartResult.Success ? pieChartResult.Value : null;
                reportName = "Custom Date Report";
            }
            else if (_salesStatisticsService.SalesScreenRangeType == SalesRangeType.Week)
            {
                // The week starts on Monday. DayOfWeek numbers Sunday as 0, so ((int)DayOfWeek +
                // 6) % 7 is the number of days since Monday. On a Wednesday that is (3 + 6) % 7 =
                // 2, giving Monday at midnight; on a Sunday it is 6. The end is six days later, a
                // Sunday, at 23:59:59.
                status = await DownloadSales(DateTime.Now.AddDays(-(((int)DateTime.Now.DayOfWeek + 6) % 7)).Date, DateTime.Now.AddDays(-(((int)DateTime.Now.DayOfWeek + 6) % 7)).Date.AddDays(6) + new TimeSpan(23, 59, 59)).ConfigureAwait(false);
                var pieChartResult = _salesType == SalesType.SalesByMe
                        ? await _salesStatisticsService.GetMyPieChartByDateRange(DateTime.Now.AddDays(-(((int)DateTime.Now.DayOfWeek + 6) % 7)).Date, DateTime.Now.AddDays(-(((int)DateTime.Now.DayOfWeek + 6) % 7)).Date.AddDays(6) + new TimeSpan(23, 59, 59)).ConfigureAwait(false)
                        : await _salesStatisticsService.GetPieChartByDateRange(DateTime.Now.AddDays(-(((int)DateTime.Now.DayOfWeek + 6) % 7)).Date, DateTime.Now.AddDays(-(((int)DateTime.Now.DayOfWeek + 6) % 7)).Date.AddDays(6) + new TimeSpan(23, 59, 59)).ConfigureAwait(false);
                _pieChartResult = pieChartResult.Success ? pieChartResult.Value : null;
                reportName = "Week Report";
            }
            else if (_salesStatisticsService.SalesScreenRangeType == SalesRangeType.Month)
            {
                // The month runs from the 1st to its last day. On the 17th, AddDays(-16) gives the
                // 1st; in a 30-day month, adding DaysInMonth - 1 = 29 days gives the 30th, which
                // becomes 23:59:59 on the 30th.
                status = await DownloadSales(DateTime.Now.AddDays(-DateTime.Now.Day + 1).Date, DateTime.Now.AddDays(-DateTime.Now.Day + 1).Date.AddDays(DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month) - 1) + new TimeSpan(23, 59, 59)).ConfigureAwait(false);
                var pieChartResult = _salesType == SalesType.SalesByMe
                        ? await _salesStatisticsService.GetMyPieChartByDateRange(DateTime.Now.AddDays(-DateTime.Now.Day + 1).Date, DateTime.Now.AddDays(-DateTime.Now.Day + 1).Date.AddDays(DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month) - 1) + new TimeSpan(23, 59, 59)).ConfigureAwait(false)
                        : await _salesStatisticsService.GetPieChartByDateRange(DateTime.Now.AddDays(-DateTime.Now.Day + 1).Date, DateTime.Now.AddDays(-DateTime.Now.Day + 1).Date.AddDays(DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month) - 1) + new TimeSpan(23, 59, 59)).ConfigureAwait(false);
                _pieChartResult = pieChartResult.Success ? pieChartResult.Value : null;
                reportName = "Month Report";
            }
            else
            {
                // Any other range type falls back to the stored dates, exactly like ByDateRange,
                // but under a different report name.
                status = await DownloadSales(_salesStatisticsService.SalesScreenStartDate, _salesStatisticsService.SalesScreenFinishDate).ConfigureAwait(false);
                var pieChartResult = _salesType == SalesType.SalesByMe
                        ? await _salesStatisticsService.GetMyPieChartByDateRange(_salesStatisticsService.SalesScreenStartDate, _salesStatisticsService.SalesScreenFinishDate).ConfigureAwait(false)
                        : await _salesStatisticsService.GetPieChartByDateRange(_salesStatisticsService.SalesScreenStartDate, _salesStatisticsService.SalesScreenFinishDate).ConfigureAwait(false);
                _pieChartResult = pieChartResult.Success ? pieChartResult.Value : null;
                reportName = "Custom Date Range Report";
            }

            // After a successful download, an empty list shows the no-sales message with a
            // change-period button. Otherwise the message is cleared so the list shows.
            if (status.Success)
            {
                // The count is taken after the positive-amount filter, so a range whose products
                // all have zero amount also counts as having no sales.
                Info = _listDataWrapper.Count == 0
                        ? new ExplanatoryInfo(
                                CommonResources.explanatory_no_sales_title,
                                CommonResources.explanatory_no_sales_description,
                                CommonResources.change_period,
                                tag: _explanatoryChangePeriodTag,
                                explanatoryMessageType: ExplanatoryMessageType.NothingFound)
                        : null;

                // Analytics receives whether own sales were shown and the report name for the
                // range type.
                _analyticsService.SalesReportShowed(_salesType == SalesType.SalesByMe, reportName);
            }
            else
            {
                // A failed download shows the service's error text under the bad-connection title.
                // Its Repeat button carries the tag that reloads.
                Info = new ExplanatoryInfo(
                    CommonResources.explanatory_bad_connection_stocktake_title,
                    status.Error,
                    CommonResources.common_repeat,
                    tag: _explanatoryBadConnectionTag,
                    explanatoryMessageType: ExplanatoryMessageType.BadConnection);
            }

            // Clears the progress dialog only when this call opened it.
            if (!withoutProgressBar)
            {
                ProgressBarInfo = null;
            }

            Refreshing = false;
        }

        /// <summary>
        /// Fetches products for the given range using the stored rating mode. When a list comes
        /// back, it swaps the list into the wrapper and refreshes the summary. On failure it
        /// returns the result unchanged and leaves the list as it was.
        /// </summary>
        public async Task<Result> DownloadSales(DateTime startDate, DateTime endDate)
        {
            var result = CydevelView == CydevelView.MySales
                ? await _salesStatisticsService.GetMyProductsByDateRange(startDate, endDate, _productRatingMode).ConfigureAwait(false)
                : await _salesStatisticsService.GetProductsByDateRange(startDate, endDate, _productRatingMode).ConfigureAwait(false);
            if (result.Failure)
            {
                return result;
            }

            // A successful result with a null value keeps the old list and the old summary.
            if (result.Value != null)
            {
                // Drops rows whose Amount.Total is zero or less and sorts the rest by title. Rows
                // B (2), A (0) and C (1) become B, C.
                _listDataWrapper.SetWrappedList(new ListDataProxy<StatisticProduct>(() => result.Value
                                                  .Where(x => x.Amount.Total > 0)
                                                  .OrderBy(t => t.Data.Title)
                                                  .ToList()));
                // Runs after the wrapper holds the new list, because the summary reads its count
                // and totals.
                UpdateSalesStats();
            }
            
            // The same Result is returned on success too, so ReloadSales tests only its Success
            // flag.
            return result;
        }

        /// <summary>
        /// Builds the detail summary first, then publishes it only when there is at least one
        /// product. With an empty list nothing is shown.
        /// </summary>
        public void DetailInfoImageClicked()
        {
            var salesDetailInfo = GetSalesInfo();

            if (ProductsListData.Count > 0)
            {
                LaunchSalesDetailScreen.OnNext(salesDetailInfo);
            }
        }

        /// <summary>
        /// Groups the listed products by unit title and sums their amounts per unit. With rows kg
        /// 1.5, kg 2 and pcs 3, the result has TotalCount "3" and two entries, kg with 3.5 and pcs
        /// with 3, each formatted with an empty unit suffix.
        /// </summary>
        private SalesStatisticDetailInfo GetSalesInfo()
        {
            var salesDetailInfo = new SalesStatisticDetailInfo();

            // The comparer matches unit titles by plain string equality and hashes them with
            // string.GetHashCode, so titles differing only in case form separate groups.
            var productsByUnitTitle = _listDataWrapper.GroupBy(k => k.Amount.UnitTitle, new FuncEqualityComparer<string>((a, b) => a == b,
                x => x.GetHashCode()));

            salesDetailInfo.TotalCount = $"{ProductsListData.Count}";

            // ToArray runs the grouping now, so the data sent to the detail screen does not follow
            // later list changes.
            salesDetailInfo.SaleInfo = productsByUnitTitle.Select(groupedProduct => new SalesStatisticDetailInfo.SaleStatisticDetailInfo
            {
                Type = groupedProduct.Key,
                Count = ValuesConverter.GetFormatAmountWithUnit(groupedProduct.Sum(product => product.Amount.Total), string.Empty)
            }).ToArray();

            return salesDetailInfo;
        }

        /// <summary>
        /// Refresh entry for the view. It reloads with the progress dialog and empties the list
        /// first, just like a retry.
        /// </summary>
        public async void StartRefreshCommand()
        {
            await ReloadSales(false).ConfigureAwait(false);
        }

        /// <summary>
        /// Handles every confirm dialog raised by this view model, keyed by tag. Tags not listed
        /// here, such as the error dialogs tagged with nameof(_cydevelFiscalService), are purely
        /// informational and fall through.
        /// </summary>
        public async void OnDialogResultCommand(string tag, ConfirmDialogButton button)
        {
            // The bad-connection dialog retries only on Confirm. The view is told to refresh
            // first, and then the data reloads.
            if (tag == _explanatoryBadConnectionTag && button == ConfirmDialogButton.Confirm)
            {
                RefreshDataRequested?.OnNext(null);
                await ReloadSales(false).ConfigureAwait(false);
            }
            else if (tag == _printZReportDialogTag)
            {
                // Reached on any answer to the print-receipt question. The Z report always runs,
                // and its argument is true only when Confirm was pressed.
                ProgressBarInfo = new ProgressBarInfo(FiscalResources.ReportZPrinting, ProgressBarInfo.ProgressBarType.Dialog);
                var result = await _cydevelFiscalService.ReportZ(button == ConfirmDialogButton.Confirm);

                // The log line is written after the report call has returned, and is followed by a
                // FAILED or SUCCESS line.
                _logger.Log("Report-Z from ProductsStatisticsViewModel");
                if (result.Failure)
                {
                    _logger.Log("Report-Z from ProductsStatisticsViewModel FAILED");
                    // nameof gives the field name as the tag string, which no branch in this
                    // method handles, so the error dialog ends there.
                    ConfirmRequested.OnNext(new ConfirmDialogRequestedArgs(nameof(_cydevelFiscalService), result.Error));
                }
                else
                {
                    _logger.Log("Report-Z from ProductsStatisticsViewModel SUCCESS");
                }

                // Reached after both success and failure, so the dialog never stays open after the
                // report.
                ProgressBarInfo = null;
            }
            else if (tag == _fiscalOverSessionDialogTag && button == ConfirmDialogButton.Confirm)
            {
                // When the user prints receipts only on request, the Z report waits for a second
                // question about printing its receipt. Otherwise it runs at once with true.
                if (_userService.IsPrintingByRequest())
                {
                    ConfirmRequested.OnNext(new ConfirmDialogRequestedArgs(
                        _printZReportDialogTag,
                        CommonResources.need_print_z_receipt,
                        null,
                        CommonResources.need_print_receipt_yes,
                        CommonResources.need_print_receipt_no));
                }
                else
                {
                    ProgressBarInfo = new ProgressBarInfo(FiscalResources.ReportZPrinting, ProgressBarInfo.ProgressBarType.Dialog);
                    // Same report, logging and error path as the print-receipt branch, with the
                    // argument fixed to true.
                    var result = await _cydevelFiscalService.ReportZ(true);

                    _logger.Log("Report-Z from ProductsStatisticsViewModel");
                    if (result.Failure)
                    {
                        _logger.Log("Report-Z from ProductsStatisticsViewModel FAILED");
                        ConfirmRequested.OnNext(new ConfirmDialogRequestedArgs(nameof(_cydevelFiscalService), result.Error));
                    }
                    else
                    {
                        _logger.Log("Report-Z from ProductsStatisticsViewModel SUCCESS");
                    }

                    ProgressBarInfo = null;
                }
            }
        }

        /// <summary>
        /// Routes explanatory-message buttons by tag. Any other tag does nothing.
        /// </summary>
        public async void ExplanatoryButtonClickedCommand(string tag)
        {
            switch (tag)
            {
                case _explanatoryChangePeriodTag:
                    // The ?. never skips, because the request properties are get-only and set when
                    // the object is built.
                    RangeTypeDialogRequested?.OnNext(null);
                    break;

                case _explanatoryBadConnectionTag:
                    RefreshDataRequested?.OnNext(null);
                    // Same retry path as the Confirm answer on the bad-connection dialog.
                    await ReloadSales(false).ConfigureAwait(false);
                    break;
            }
        }

        /// <summary>
        /// Prints the current product list and its totals as a report on the fiscal printer. The
        /// progress dialog opens first, and the finally block closes it on every exit, including
        /// each early return after an error or an over-session question.
        /// </summary>
        public async void PrintProductsCommand()
        {
            try
            {
                ProgressBarInfo = new ProgressBarInfo(FiscalResources.CheckPrinting, ProgressBarInfo.ProgressBarType.Dialog);

                // Evotor devices get a not-available dialog, and nothing at all is printed.
                if (_appDeviceService.DeviceType == DeviceType.Evotor)
                {
                    ConfirmRequested.OnNext(new ConfirmDialogRequestedArgs(
                        "Evotor",
                        FiscalResources.NotAvailableOnEvotor));

                    return;
                }


                // When check printing is disabled, an error dialog tagged "CheckPrintingEnabled"
                // is shown instead, and OnDialogResultCommand ignores that tag.
                if (_cydevelFiscalService.CheckPrintingEnabled)
                {
                    // ToList copies the rows, so the loop goes over the list as it was when
                    // printing began.
                    var products = ProductsListData.ToList();
                    var overSessionChecked = false;

                    // Each product is printed in list order. The first failed print shows its
                    // error and stops the whole report, with no totals and no cut.
                    foreach (var product in products)
                    {
                        // The bool argument is true only in RegularAndComposite rating mode.
                        var checkPrintingResult = await _cydevelFiscalService.PrintStatisticsProduct(
                            product, _productRatingMode == ProductRatingMode.RegularAndComposite).ConfigureAwait(false);

                        if (!checkPrintingResult.Success)
                        {
                            ConfirmRequested.OnNext(new ConfirmDialogRequestedArgs(
                                "result",
                                checkPrintingResult.Error));
                            return;
                        }

                        // Only the first product's result is checked for OverSession. If the
                        // session is over, the user is asked and printing stops; a Confirm answer
                        // leads to the Z report.
                        if (!overSessionChecked)
                        {
                            overSessionChecked = true;
                            if (checkPrintingResult.Value == PrintCheckResult.OverSession)
                            {
                                ConfirmRequested.OnNext(new ConfirmDialogRequestedArgs(
                                    _fiscalOverSessionDialogTag,
                                    FiscalResources.OverSessionDialogText,
                                    null,
                                    CommonResources.common_yes_yes,
                                    CommonResources.common_no_no));

                                return;
                            }
                        }
                    }

                    // After the products come a blank line, the period built from the stored start
                    // and finish dates in general date-time format, and then the payment
                    // breakdown. The results of these calls are not inspected.
                    await _cydevelFiscalService.PrintPaymentSlip("\n").ConfigureAwait(false);
                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.period.ToUpper(), string.Format("{0:G} -\n {1:G}",
                        _salesStatisticsService.SalesScreenStartDate,
                        _salesStatisticsService.SalesScreenFinishDate)).ConfigureAwait(false);

                    await PrintPayments().ConfigureAwait(false);

                    // The total line sums Money.Total over the listed products and adds the
                    // tenant's short currency word, not the symbol used on screen.
                    var totalResult = await _cydevelFiscalService.PrintParameterWithValue(
                        CommonResources.common_TOTAL_CAPS,
                        $"{ValuesConverter.GetFormatPrice(ProductsListData.ToList().Sum(t => t.Money.Total))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);

                    // From here on, each line's result is checked. A failure shows its error using
                    // the variable's name as the tag, an over-session result asks the same
                    // over-session question, and either one stops printing before the feed and
                    // cut.
                    if (!totalResult.Success)
                    {
                        ConfirmRequested.OnNext(new ConfirmDialogRequestedArgs(
                            "totalResult",
                            totalResult.Error));

                        return;
                    }

                    if (totalResult.Value == PrintCheckResult.OverSession)
                    {
                        ConfirmRequested.OnNext(new ConfirmDialogRequestedArgs(
                            _fiscalOverSessionDialogTag,
                            FiscalResources.OverSessionDialogText,
                            null,
                            CommonResources.common_yes_yes,
                            CommonResources.common_no_no));

                        return;
                    }

                    // SalesByMe prints the seller label with the account user's full name. Any
                    // other type prints the trade point label with the current department's title.
                    // A null name prints as empty.
                    var userOrOutletResult = await _cydevelFiscalService.PrintParameterWithValue(
                        _salesType == SalesType.SalesByMe ? CommonResources.seller_title : CommonResources.common_tradepoint,
                        (_salesType == SalesType.SalesByMe ? _accountContext.Account.User.FullName : _userService.CurrentDepartment.Title) ?? "").ConfigureAwait(false);
                    if (!userOrOutletResult.Success)
                    {
                        ConfirmRequested.OnNext(new ConfirmDialogRequestedArgs(
                            "userOrOutletResult",
                            userOrOutletResult.Error));

                        return;
                    }

                    if (userOrOutletResult.Value == PrintCheckResult.OverSession)
                    {
                        ConfirmRequested.OnNext(new ConfirmDialogRequestedArgs(
                            _fiscalOverSessionDialogTag,
                            FiscalResources.OverSessionDialogText,
                            null,
                            CommonResources.common_yes_yes,
                            CommonResources.common_no_no));

                        return;
                    }

                    // The time line shows the moment of printing in general format, not the report
                    // range.
                    var dateResult = await _cydevelFiscalService.PrintParameterWithValue(
                        CommonResources.time,
                        $"{DateTime.Now:G}").ConfigureAwait(false);

                    if (!dateResult.Success)
                    {
                        ConfirmRequested.OnNext(new ConfirmDialogRequestedArgs(
                            "dateResult",
                            dateResult.Error));

                        return;
                    }

                    if (dateResult.Value == PrintCheckResult.OverSession)
                    {
                        ConfirmRequested.OnNext(new ConfirmDialogRequestedArgs(
                            _fiscalOverSessionDialogTag,
                            FiscalResources.OverSessionDialogText,
                            null,
                            CommonResources.common_yes_yes,
                            CommonResources.common_no_no));

                        return;
                    }

                    // The feed lines and the cut are reached only after every checked line has
                    // succeeded.
                    await _cydevelFiscalService.PrintPaymentSlip("\n\n\n\n\n").ConfigureAwait(false);
                    await _cydevelFiscalService.CutCheck().ConfigureAwait(false);
                }
                else
                {
                    ConfirmRequested.OnNext(new ConfirmDialogRequestedArgs(
                                "CheckPrintingEnabled",
                                FiscalResources.printing_disabled_error));
                }
            }
            finally
            {
                ProgressBarInfo = null;
            }
        }

        /// <summary>
        /// Prints the payment breakdown stored by the last ReloadSales. With refunds present it
        /// prints three sections, sales, refunds and totals, each summed from its own pie chart
        /// values. Without refunds it prints one section under the sales heading, summed from the
        /// Total values. With no stored chart it prints nothing.
        /// </summary>
        private async Task PrintPayments()
        {
            if (_pieChartResult != null)
            {
                // Refunds count as present when any refund value, of any payment type, has a
                // positive amount.
                if (_pieChartResult.Refunds.Values.Any(t => t.Amount > 0))
                {
                    // Section headings are printed upper-cased as a parameter with an empty value.
                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.products_print_sales.ToUpper(), string.Empty).ConfigureAwait(false);
                    // The cash and cashless lines always print, even at zero, and each sums only
                    // values of its own payment type. With sales values Cash 500, Cash 120 and
                    // Cashless 300 they print 620 and 300.
                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.products_print_cash,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Sales.Values.Sum(t => t.PaymentType == PieChartPaymentType.Cash ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.products_print_cashless,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Sales.Values.Sum(t => t.PaymentType == PieChartPaymentType.Cashless ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    // The "other" line appears only if some Other-type payment outside the six
                    // named services has a positive amount. Its sum covers only Advance,
                    // CardToCardTransfer, Credit, Regular, and Other.
                    if (_pieChartResult.Sales.Values.Any(t => t.PaymentType == PieChartPaymentType.Other && t.OtherPaymentType != OtherPaymentType.YandexEda &&
                                                              t.OtherPaymentType != OtherPaymentType.DeliveryClub && t.OtherPaymentType != OtherPaymentType.OkoloCheremushki && 
                                                              t.OtherPaymentType != OtherPaymentType.DD && t.OtherPaymentType != OtherPaymentType.Foodport && t.OtherPaymentType != OtherPaymentType.Megamarket && t.Amount > 0))
                    {
                        await _cydevelFiscalService.PrintParameterWithValue(CommonResources.products_print_other,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Sales.Values.Sum(t => t.PaymentType == PieChartPaymentType.Other && 
                                                                                                                       (t.OtherPaymentType == OtherPaymentType.Advance || t.OtherPaymentType == OtherPaymentType.CardToCardTransfer ||
                                                                                                                        t.OtherPaymentType == OtherPaymentType.Credit || t.OtherPaymentType == OtherPaymentType.Regular || t.OtherPaymentType == OtherPaymentType.Other) ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    }
                    // Each delivery-service line prints only when that service has a positive
                    // amount, and it sums only that service's values. With sales YandexEda 200 and
                    // Credit 50, the other line shows 50 and the YandexEda line shows 200.
                    if (_pieChartResult.Sales.Values.Any(t => t.PaymentType == PieChartPaymentType.Other && t.OtherPaymentType == OtherPaymentType.YandexEda && t.Amount > 0))
                    {
                        await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_yandex_eda,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Sales.Values.Sum(t => t.PaymentType == PieChartPaymentType.Other &&
                                                                                                                       t.OtherPaymentType == OtherPaymentType.YandexEda ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    }
                    // DeliveryClub follows the same rule: the line appears only with a positive
                    // DeliveryClub amount.
                    if (_pieChartResult.Sales.Values.Any(t => t.PaymentType == PieChartPaymentType.Other && t.OtherPaymentType == OtherPaymentType.DeliveryClub && t.Amount > 0))
                    {
                        await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_delivery_club,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Sales.Values.Sum(t => t.PaymentType == PieChartPaymentType.Other &&
                                                                                                                       t.OtherPaymentType == OtherPaymentType.DeliveryClub ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    }
                    // OkoloCheremushki line, under the same show-when-positive rule.
                    if (_pieChartResult.Sales.Values.Any(t => t.PaymentType == PieChartPaymentType.Other && t.OtherPaymentType == OtherPaymentType.OkoloCheremushki && t.Amount > 0))
                    {
                        await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_okolo_cheremushki,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Sales.Values.Sum(t => t.PaymentType == PieChartPaymentType.Other &&
                                                                                                                       t.OtherPaymentType == OtherPaymentType.OkoloCheremushki ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    }
                    // DD line, under the same rule.
                    if (_pieChartResult.Sales.Values.Any(t => t.PaymentType == PieChartPaymentType.Other && t.OtherPaymentType == OtherPaymentType.DD && t.Amount > 0))
                    {
                        await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_dd,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Sales.Values.Sum(t => t.PaymentType == PieChartPaymentType.Other &&
                                                                                                                       t.OtherPaymentType == OtherPaymentType.DD ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    }
                    // Foodport line, under the same rule.
                    if (_pieChartResult.Sales.Values.Any(t => t.PaymentType == PieChartPaymentType.Other && t.OtherPaymentType == OtherPaymentType.Foodport && t.Amount > 0))
                    {
                        await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_foodport,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Sales.Values.Sum(t => t.PaymentType == PieChartPaymentType.Other &&
                                                                                                                       t.OtherPaymentType == OtherPaymentType.Foodport ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    }
                    // Megamarket line, the last of the six service lines in the sales section.
                    if (_pieChartResult.Sales.Values.Any(t => t.PaymentType == PieChartPaymentType.Other && t.OtherPaymentType == OtherPaymentType.Megamarket && t.Amount > 0))
                    {
                        await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_megamarket,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Sales.Values.Sum(t => t.PaymentType == PieChartPaymentType.Other &&
                                                                                                                       t.OtherPaymentType == OtherPaymentType.Megamarket ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    }

                    // The refunds section repeats the sales layout over the Refunds values,
                    // starting with its own upper-cased heading.
                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.products_print_refunds.ToUpper(), string.Empty).ConfigureAwait(false);
                    // As in sales, the cash and cashless refund lines print even when they sum to
                    // zero.
                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.products_print_cash,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Refunds.Values.Sum(t => t.PaymentType == PieChartPaymentType.Cash ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.products_print_cashless,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Refunds.Values.Sum(t => t.PaymentType == PieChartPaymentType.Cashless ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    // Same condition and the same set of summed types as the sales other line,
                    // applied to refund values.
                    if (_pieChartResult.Refunds.Values.Any(t => t.PaymentType == PieChartPaymentType.Other && t.OtherPaymentType != OtherPaymentType.YandexEda &&
                                                              t.OtherPaymentType != OtherPaymentType.DeliveryClub && t.OtherPaymentType != OtherPaymentType.OkoloCheremushki &&
                                                              t.OtherPaymentType != OtherPaymentType.DD && t.OtherPaymentType != OtherPaymentType.Foodport && t.OtherPaymentType != OtherPaymentType.Megamarket && t.Amount > 0))
                    {
                        await _cydevelFiscalService.PrintParameterWithValue(CommonResources.products_print_other,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Refunds.Values.Sum(t => t.PaymentType == PieChartPaymentType.Other &&
                                                                                                                       (t.OtherPaymentType == OtherPaymentType.Advance || t.OtherPaymentType == OtherPaymentType.CardToCardTransfer ||
                                                                                                                        t.OtherPaymentType == OtherPaymentType.Credit || t.OtherPaymentType == OtherPaymentType.Regular || t.OtherPaymentType == OtherPaymentType.Other) ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    }
                    // The service lines for refunds use the same show-when-positive rule, one per
                    // service, in the same order as in sales.
                    if (_pieChartResult.Refunds.Values.Any(t => t.PaymentType == PieChartPaymentType.Other && t.OtherPaymentType == OtherPaymentType.YandexEda && t.Amount > 0))
                    {
                        await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_yandex_eda,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Refunds.Values.Sum(t => t.PaymentType == PieChartPaymentType.Other &&
                                                                                                                       t.OtherPaymentType == OtherPaymentType.YandexEda ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    }
                    if (_pieChartResult.Refunds.Values.Any(t => t.PaymentType == PieChartPaymentType.Other && t.OtherPaymentType == OtherPaymentType.DeliveryClub && t.Amount > 0))
                    {
                        await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_delivery_club,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Refunds.Values.Sum(t => t.PaymentType == PieChartPaymentType.Other &&
                                                                                                                       t.OtherPaymentType == OtherPaymentType.DeliveryClub ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    }
                    if (_pieChartResult.Refunds.Values.Any(t => t.PaymentType == PieChartPaymentType.Other && t.OtherPaymentType == OtherPaymentType.OkoloCheremushki && t.Amount > 0))
                    {
                        await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_okolo_cheremushki,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Refunds.Values.Sum(t => t.PaymentType == PieChartPaymentType.Other &&
                                                                                                                       t.OtherPaymentType == OtherPaymentType.OkoloCheremushki ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    }
                    if (_pieChartResult.Refunds.Values.Any(t => t.PaymentType == PieChartPaymentType.Other && t.OtherPaymentType == OtherPaymentType.DD && t.Amount > 0))
                    {
                        await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_dd,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Refunds.Values.Sum(t => t.PaymentType == PieChartPaymentType.Other &&
                                                                                                                       t.OtherPaymentType == OtherPaymentType.DD ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    }
                    if (_pieChartResult.Refunds.Values.Any(t => t.PaymentType == PieChartPaymentType.Other && t.OtherPaymentType == OtherPaymentType.Foodport && t.Amount > 0))
                    {
                        await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_foodport,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Refunds.Values.Sum(t => t.PaymentType == PieChartPaymentType.Other &&
                                                                                                                       t.OtherPaymentType == OtherPaymentType.Foodport ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    }
                    if (_pieChartResult.Refunds.Values.Any(t => t.PaymentType == PieChartPaymentType.Other && t.OtherPaymentType == OtherPaymentType.Megamarket && t.Amount > 0))
                    {
                        await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_megamarket,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Refunds.Values.Sum(t => t.PaymentType == PieChartPaymentType.Other &&
                                                                                                                       t.OtherPaymentType == OtherPaymentType.Megamarket ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    }

                    // The totals section repeats the layout a third time over the Total values.
                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.products_print_total.ToUpper(), string.Empty).ConfigureAwait(false);
                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.products_print_cash,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Total.Values.Sum(t => t.PaymentType == PieChartPaymentType.Cash ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.products_print_cashless,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Total.Values.Sum(t => t.PaymentType == PieChartPaymentType.Cashless ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    // Same other-line rule, applied to the Total values.
                    if (_pieChartResult.Total.Values.Any(t => t.PaymentType == PieChartPaymentType.Other && t.OtherPaymentType != OtherPaymentType.YandexEda && 
                                                              t.OtherPaymentType != OtherPaymentType.DeliveryClub && t.OtherPaymentType != OtherPaymentType.OkoloCheremushki &&
                                                              t.OtherPaymentType != OtherPaymentType.DD && t.OtherPaymentType != OtherPaymentType.Foodport && t.OtherPaymentType != OtherPaymentType.Megamarket && t.Amount > 0))
                    {
                        await _cydevelFiscalService.PrintParameterWithValue(CommonResources.products_print_other,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Total.Values.Sum(t => t.PaymentType == PieChartPaymentType.Other &&
                                                                                                                       (t.OtherPaymentType == OtherPaymentType.Advance || t.OtherPaymentType == OtherPaymentType.CardToCardTransfer ||
                                                                                                                        t.OtherPaymentType == OtherPaymentType.Credit || t.OtherPaymentType == OtherPaymentType.Regular || t.OtherPaymentType == OtherPaymentType.Other) ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    }
                    // The totals service lines follow the sales order: YandexEda, DeliveryClub,
                    // OkoloCheremushki, DD, Foodport, Megamarket.
                    if (_pieChartResult.Total.Values.Any(t => t.PaymentType == PieChartPaymentType.Other && t.OtherPaymentType == OtherPaymentType.YandexEda && t.Amount > 0))
                    {
                        await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_yandex_eda,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Total.Values.Sum(t => t.PaymentType == PieChartPaymentType.Other &&
                                                                                                                       t.OtherPaymentType == OtherPaymentType.YandexEda ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    }
                    if (_pieChartResult.Total.Values.Any(t => t.PaymentType == PieChartPaymentType.Other && t.OtherPaymentType == OtherPaymentType.DeliveryClub && t.Amount > 0))
                    {
                        await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_delivery_club,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Total.Values.Sum(t => t.PaymentType == PieChartPaymentType.Other &&
                                                                                                                       t.OtherPaymentType == OtherPaymentType.DeliveryClub ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    }
                    if (_pieChartResult.Total.Values.Any(t => t.PaymentType == PieChartPaymentType.Other && t.OtherPaymentType == OtherPaymentType.OkoloCheremushki && t.Amount > 0))
                    {
                        await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_okolo_cheremushki,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Total.Values.Sum(t => t.PaymentType == PieChartPaymentType.Other &&
                                                                                                                       t.OtherPaymentType == OtherPaymentType.OkoloCheremushki ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    }
                    if (_pieChartResult.Total.Values.Any(t => t.PaymentType == PieChartPaymentType.Other && t.OtherPaymentType == OtherPaymentType.DD && t.Amount > 0))
                    {
                        await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_dd,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Total.Values.Sum(t => t.PaymentType == PieChartPaymentType.Other &&
                                                                                                                       t.OtherPaymentType == OtherPaymentType.DD ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    }
                    if (_pieChartResult.Total.Values.Any(t => t.PaymentType == PieChartPaymentType.Other && t.OtherPaymentType == OtherPaymentType.Foodport && t.Amount > 0))
                    {
                        await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_foodport,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Total.Values.Sum(t => t.PaymentType == PieChartPaymentType.Other &&
                                                                                                                       t.OtherPaymentType == OtherPaymentType.Foodport ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    }
                    if (_pieChartResult.Total.Values.Any(t => t.PaymentType == PieChartPaymentType.Other && t.OtherPaymentType == OtherPaymentType.Megamarket && t.Amount > 0))
                    {
                        await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_megamarket,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Total.Values.Sum(t => t.PaymentType == PieChartPaymentType.Other &&
                                                                                                                       t.OtherPaymentType == OtherPaymentType.Megamarket ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    }
                }
                else
                {
                    // With no positive refunds, only one section is printed under the sales
                    // heading. Its sums come from the Total values rather than from Sales.
                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.products_print_sales.ToUpper(), string.Empty).ConfigureAwait(false);
                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.products_print_cash,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Total.Values.Sum(t => t.PaymentType == PieChartPaymentType.Cash ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.products_print_cashless,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Total.Values.Sum(t => t.PaymentType == PieChartPaymentType.Cashless ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    // Same other-line rule as above, applied to the Total values.
                    if (_pieChartResult.Total.Values.Any(t => t.PaymentType == PieChartPaymentType.Other && t.OtherPaymentType != OtherPaymentType.YandexEda &&
                                                              t.OtherPaymentType != OtherPaymentType.DeliveryClub && t.OtherPaymentType != OtherPaymentType.OkoloCheremushki &&
                                                              t.OtherPaymentType != OtherPaymentType.DD && t.OtherPaymentType != OtherPaymentType.Foodport && t.OtherPaymentType != OtherPaymentType.Megamarket && t.Amount > 0))
                    {
                        await _cydevelFiscalService.PrintParameterWithValue(CommonResources.products_print_other,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Total.Values.Sum(t => t.PaymentType == PieChartPaymentType.Other && 
                                                                                                                       (t.OtherPaymentType == OtherPaymentType.Advance || t.OtherPaymentType == OtherPaymentType.CardToCardTransfer ||
                                                                                                                        t.OtherPaymentType == OtherPaymentType.Credit || t.OtherPaymentType == OtherPaymentType.Regular || t.OtherPaymentType == OtherPaymentType.Other) ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    }
                    // The service lines here use the same show-when-positive rule and order as the
                    // other sections.
                    if (_pieChartResult.Total.Values.Any(t => t.PaymentType == PieChartPaymentType.Other && t.OtherPaymentType == OtherPaymentType.YandexEda && t.Amount > 0))
                    {
                        await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_yandex_eda,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Total.Values.Sum(t => t.PaymentType == PieChartPaymentType.Other &&
                                                                                                                       t.OtherPaymentType == OtherPaymentType.YandexEda ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    }
                    if (_pieChartResult.Total.Values.Any(t => t.PaymentType == PieChartPaymentType.Other && t.OtherPaymentType == OtherPaymentType.DeliveryClub && t.Amount > 0))
                    {
                        await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_delivery_club,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Total.Values.Sum(t => t.PaymentType == PieChartPaymentType.Other &&
                                                                                                                       t.OtherPaymentType == OtherPaymentType.DeliveryClub ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    }
                    if (_pieChartResult.Total.Values.Any(t => t.PaymentType == PieChartPaymentType.Other && t.OtherPaymentType == OtherPaymentType.OkoloCheremushki && t.Amount > 0))
                    {
                        await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_okolo_cheremushki,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Total.Values.Sum(t => t.PaymentType == PieChartPaymentType.Other &&
                                                                                                                       t.OtherPaymentType == OtherPaymentType.OkoloCheremushki ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    }
                    if (_pieChartResult.Total.Values.Any(t => t.PaymentType == PieChartPaymentType.Other && t.OtherPaymentType == OtherPaymentType.DD && t.Amount > 0))
                    {
                        await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_dd,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Total.Values.Sum(t => t.PaymentType == PieChartPaymentType.Other &&
                                                                                                                       t.OtherPaymentType == OtherPaymentType.DD ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    }
                    if (_pieChartResult.Total.Values.Any(t => t.PaymentType == PieChartPaymentType.Other && t.OtherPaymentType == OtherPaymentType.Foodport && t.Amount > 0))
                    {
                        await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_foodport,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Total.Values.Sum(t => t.PaymentType == PieChartPaymentType.Other &&
                                                                                                                       t.OtherPaymentType == OtherPaymentType.Foodport ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    }
                    if (_pieChartResult.Total.Values.Any(t => t.PaymentType == PieChartPaymentType.Other && t.OtherPaymentType == OtherPaymentType.Megamarket && t.Amount > 0))
                    {
                        await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_megamarket,
                                                    $"{ValuesConverter.GetFormatPrice(_pieChartResult.Total.Values.Sum(t => t.PaymentType == PieChartPaymentType.Other &&
                                                                                                                       t.OtherPaymentType == OtherPaymentType.Megamarket ? t.Amount : 0))} {_tenantContext.Tenant.GetCurrencyShortWord()}").ConfigureAwait(false);
                    }

                    // Only this branch adds a line feed after its section; the refunds branch ends
                    // right after the last totals line.
                    await _cydevelFiscalService.PrintPaymentSlip("\n").ConfigureAwait(false);
                }
            }
        }
    }
}
