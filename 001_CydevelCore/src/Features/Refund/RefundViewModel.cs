/*
 * Drives a refund screen that lists past sales for a chosen date window. From it the user can
 * refund single items or whole sales, return card money through the Ucs service, and search the
 * list by text or by a scanned barcode. StartCommand restores any saved range, runs the first load
 * and attaches event handlers, and StopCommand detaches the same set. Every list load goes through
 * ReloadListData into ReloadListDataImpl, which replaces _sales, resets the filtered list and sets
 * the title, subtitle, explanatory message and button visibility. The view is driven through
 * ViewRequest properties, and state that must survive view recreation is stored and restored as
 * JSON strings.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Features.Statistics;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Newtonsoft.Json;
using Ucs;

namespace Cydevel.Core.Features.Refund
{
    /// <summary>
    /// Holds bindable screen state through NotifyObject.Set and coordinates the refund, fiscal,
    /// sync, network and device services. The view must call StartCommand before use and
    /// StopCommand to release the handlers that StartCommand attached.
    /// </summary>
    public sealed class RefundViewModel : NotifyObject
    {
        /// <summary>
        /// Tags that travel with ExplanatoryInfo and dialog arguments, so a later button or dialog
        /// callback can tell which message it belongs to. Each value equals its own constant name.
        /// </summary>
        const string _explanatoryEmptyDatabase = nameof(_explanatoryEmptyDatabase);
        const string _explanatoryBadConnection = nameof(_explanatoryBadConnection);
        const string _explanatoryNoItems = nameof(_explanatoryNoItems);
        const string _requestCameraPermissionRationalDialogTag = nameof(_requestCameraPermissionRationalDialogTag);
        const string _whenUserDenyCameraPermissinDialogTag = nameof(_whenUserDenyCameraPermissinDialogTag);
        const string _evotorOpenSaleErrorDialogTag = nameof(_evotorOpenSaleErrorDialogTag);
        const string _confirmDialogTag = nameof(_confirmDialogTag);
        const string _fiscalOverSessionDialodTag = nameof(_fiscalOverSessionDialodTag);
        const string _refundRegisteredDialodTag = nameof(_refundRegisteredDialodTag);

        private readonly IRefundService _refundService;
        private readonly AccountContext _accountContext;
        private readonly INetworkManager _networkManager;
        private readonly IUserService _userService;
        private readonly IAppDeviceService _appDeviceService;
        private readonly IFullSynchronizationByUserService _fullSynchronizationByUserService;
        private readonly ICydevelFiscalService _cydevelFiscalService;
        private readonly IRefundRegistrationService _refundRegistrationService;
        /// <summary>
        /// Lazy, so the Ucs service is created only when BackMoneyEnteredCommand first reads Value.
        /// </summary>
        private readonly Lazy<IUcsService> _ucsService;
        private IAppThemeService _themeService;

        private string _title;
        private string _subtitle;
        private ExplanatoryInfo _explanatoryInfo;
        private ProgressBarInfo _progressBarInfo;
        /// <summary>
        /// Backing flag for ScannerButtonVisibility. The getter also requires a camera, so setting
        /// this to true does not on its own show the button.
        /// </summary>
        private bool _searchButtonVisibility;
        private bool _scannerButtonVisibility;
        private int _columnCount;
        /// <summary>
        /// Bound refresh indicator; it is set only around the reload in StartRefreshingCommand.
        /// </summary>
        private bool _refreshing;
        private string _searchMenuTitle;
        private string _scannerMenuTitle;
        /// <summary>
        /// True until the first FirstStart call. Later starts reuse the loaded data instead of
        /// checking the network and reloading.
        /// </summary>
        private bool _isFirstStart = true;
        /// <summary>
        /// Wraps ReloadListDataImpl. Every reload goes through ReloadListData and this wrapper,
        /// never through the implementation directly.
        /// </summary>
        private readonly CommonTask _reloadListDataCommonTask;
        /// <summary>
        /// One-shot flag. When it is true, the next ReloadListDataImpl skips the progress dialog
        /// and then resets it to false, so each quiet reload must set it again just before calling
        /// ReloadListData.
        /// </summary>
        private bool _withoutProgressBar;
        /// <summary>
        /// Reads _sales through a lambda on every access. Replacing the _sales reference and then
        /// calling SourceChanged is therefore how the list gets refreshed.
        /// </summary>
        private readonly ListDataProxy<StatisticSale> _listDataLoader;
        private readonly ProgramSearcher _searcher = new ProgramSearcher();
        /// <summary>
        /// Exposed to the view as Sales. It filters _listDataLoader with the shared _searcher and
        /// raises Filtered, which FilteredDataOnFiltered handles.
        /// </summary>
        private readonly SearchFilteredListData<StatisticSale> _filteredData;
        /// <summary>
        /// Set while a refund dialog is open outside split-screen mode. It blocks further item
        /// clicks and barcode handling until RefundItemResultCommand clears it.
        /// </summary>
        private bool _inactive;
        /// <summary>
        /// Current unfiltered sales. ReloadListDataImpl and RefundItemResultCommand replace the
        /// whole list and never change it in place.
        /// </summary>
        private List<StatisticSale> _sales = new List<StatisticSale>();
        const string _getRefundAllErrorTag = nameof(_getRefundAllErrorTag);
        /// <summary>
        /// Window and mode of the list. Week and Month loads overwrite these dates with computed
        /// bounds, and the custom-range dialog opens with whatever values they hold.
        /// </summary>
        private DateTime _refundsScreenStartDate;
        private DateTime _refundsScreenFinishDate;
        private SalesRangeType _refundsScreenRangeType;

        /// <summary>
        /// Snapshot of range mode and dates, rebuilt at the start of each reload.
        /// StoreRefundDataCommand serializes it so that StartCommand can restore the range after
        /// the view is recreated.
        /// </summary>
        private RefundData _refundData;

        public RefundViewModel(
            IRefundService refundService,
            ITimeConverter timeConverter,
            AccountContext accountContext,
            INetworkManager networkManager,
            IUserService userService,
            IAppDeviceService appDeviceService,
            IFullSynchronizationByUserService fullSynchronizationByUserService,
            ICydevelFiscalService cydevelFiscalService,
            Lazy<IUcsService> ucsService,
            IAppThemeService themeService, 
            IRefundRegistrationService refundRegistrationService)
        {
            // The default window runs from midnight yesterday to 23:59:59 today. For example, if
            // created at 14:00 on the 10th, it spans the 9th 00:00:00 to the 10th 23:59:59.
            _refundsScreenStartDate = DateTime.Now.AddDays(-1).Date;
            _refundsScreenFinishDate = DateTime.Now.Date.Add(new TimeSpan(23, 59, 59));
            _refundsScreenRangeType = SalesRangeType.ByDateRange;
            _refundService = refundService;
            _accountContext = accountContext;
            TimeConverter = timeConverter;
            _networkManager = networkManager;
            _userService = userService;
            _appDeviceService = appDeviceService;
            _fullSynchronizationByUserService = fullSynchronizationByUserService;
            _cydevelFiscalService = cydevelFiscalService;
            _ucsService = ucsService;
            _themeService = themeService;
            _refundRegistrationService = refundRegistrationService;

            _reloadListDataCommonTask = new CommonTask(ReloadListDataImpl);

            SearchMenuTitle = CommonResources.price_menu_search;
            ScannerMenuTitle = CommonResources.price_menu_scanner;

            _listDataLoader = new ListDataProxy<StatisticSale>(() => _sales);


            // The filter shares _searcher with SearchQuery, so a query change made through that
            // property is what this filtered list works from.
            _filteredData = new SearchFilteredListData<StatisticSale>(_listDataLoader, _searcher, new RefundListSearchFilter());
        }

        public ViewRequest StartSyncRequested { get; } = new ViewRequest();

        /// <summary>
        /// The view's handler fills the arguments in place. ScannerButtonClickedCommand reads
        /// CameraAvailable right after raising this request, so the flag must be set before OnNext
        /// returns.
        /// </summary>
        public ViewRequest<CheckPermissionRequestedArgs> CheckCameraPermissionRequested { get; } = new ViewRequest<CheckPermissionRequestedArgs>();

        public ViewRequest ScannerRequested { get; } = new ViewRequest();

        public ViewRequest<ConfirmDialogRequestedArgs> ShowCameraPermissionDialogRequested { get; } = new ViewRequest<ConfirmDialogRequestedArgs>();

        public ViewRequest<RefundOpenEventArgs> RefundDialogRequested { get; } = new ViewRequest<RefundOpenEventArgs>();

        public ViewRequest<RefundAllDialogArgs> RefundAllDialogRequested { get; } = new ViewRequest<RefundAllDialogArgs>();

        /// <summary>
        /// Opens the payback screen for the fiscal form of the sale. Its outcome is handled in
        /// OpenEvotorPaybackRequestResult.
        /// </summary>
        public ViewRequest<IReadOnlySale> OpenEvotorPaybackRequest { get; } = new ViewRequest<IReadOnlySale>();

        public ViewRequest RefreshListRequested { get; } = new ViewRequest();

        public ViewRequest RangeTypeDialogRequested { get; } = new ViewRequest();

        public ViewRequest<DateRangeDialogArgs> DateRangeDialogRequested { get; } = new ViewRequest<DateRangeDialogArgs>();

        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequested { get; } = new ViewRequest<ConfirmDialogRequestedArgs>();

        public ViewRequest CloseRefundDialogRequested { get; } = new ViewRequest();

        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmRequested { get; } = new ViewRequest<ConfirmDialogRequestedArgs>();

        public ViewRequest BackMoneyDialogRequested { get; } = new ViewRequest();

        /// <summary>
        /// Carries the title of the item to scan and the serialized
        /// RefundAllMarkingCodeScanningArgs. MarkingCodeScannedCommand takes that serialized string
        /// back as its second argument.
        /// </summary>
        public ViewRequest<(string markingCode, string serializedArgs)> ScanMarkingCodeRequested { get; } = new ViewRequest<(string markingCode, string serializedArgs)>();


        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }

        public string Subtitle
        {
            get => _subtitle;
            set => Set(ref _subtitle, value);
        }

        public ExplanatoryInfo ExplanatoryInfo
        {
            get => _explanatoryInfo;
            set => Set(ref _explanatoryInfo, value);
        }

        public ProgressBarInfo ProgressBarInfo
        {
            get => _progressBarInfo;
            set => Set(ref _progressBarInfo, value);
        }

        public bool SoftKeyboardOn => _userService.ApplicationSettings.SoftKeyboardOn;

        public string SearchQuery
        {
            get => _searcher.Query;
            set
            {
                // An unchanged query returns early, so no change notification fires. The value
                // itself lives in _searcher, not in a field of this class.
                if (_searcher.Query == value) return;

                _searcher.Query = value;

                OnPropertyChanged();
            }
        }

        public bool SearchButtonVisibility
        {
            get => _searchButtonVisibility;
            set => Set(ref _searchButtonVisibility, value);
        }

        public bool ScannerButtonVisibility
        {
            // The camera check is read on every get, so the result can change without the flag
            // being set again.
            get => _scannerButtonVisibility && _appDeviceService.HasCamera;
            set => Set(ref _scannerButtonVisibility, value);
        }

        public bool UcsReturnMoneyVisibility => _userService.ApplicationSettings.UcsPaymentOn;

        public int ColumnCount
        {
            get => _columnCount;
            set => Set(ref _columnCount, value);
        }

        public bool Inactive
        {
            get => _inactive;
            set => Set(ref _inactive, value);
        }

        public ITimeConverter TimeConverter { get; }

        /// <summary>
        /// The bound list is the filtered view, not _sales itself.
        /// </summary>
        public IListData<StatisticSale> Sales => _filteredData;

        public bool Refreshing
        {
            get => _refreshing;
            set => Set(ref _refreshing, value);
        }

        public string SearchMenuTitle
        {
            get => _searchMenuTitle;
            set => Set(ref _searchMenuTitle, value);
        }

        public string ScannerMenuTitle
        {
            get => _scannerMenuTitle;
            set => Set(ref _scannerMenuTitle, value);
        }

        public string PrimaryColor => _themeService.SelectedTheme.PrimaryColor;
        public string PrimaryColorDark => _themeService.SelectedTheme.PrimaryColorDark;

        public string EvotorRefundReceiptUuid => _refundService.EvotorRefundReceiptUuid;
        public bool SelectRangeButtonVisibility => true;

        /// <summary>
        /// Serializes the current range snapshot. Before the first reload the snapshot is null and
        /// the result is the JSON text null, which RestoreRefundDataCommand turns back into null.
        /// </summary>
        public string StoreRefundDataCommand()
        {
            return JsonConvert.SerializeObject(_refundData);
        }

        public void RestoreRefundDataCommand(string data)
        {
            // Null or empty input clears the snapshot. Json.NET builds RefundData through its
            // constructor by matching parameter names to the JSON property names.
            _refundData = string.IsNullOrEmpty(data) ? null : JsonConvert.DeserializeObject<RefundData>(data);
        }


        public void StartCommand()
        {
            // The saved range is applied before FirstStart so that the first load uses it instead
            // of the constructor defaults.
            if (_refundData != null)
            {
                _refundsScreenRangeType = _refundData.RefundsScreenRangeType;
                _refundsScreenStartDate = _refundData.RefundsScreenStartDate;
                _refundsScreenFinishDate = _refundData.RefundsScreenFinishDate;
            }

            // FirstStart is async void and returns at its first await, so the handlers below are
            // attached while the first network check or load may still be running.
            FirstStart();

            _filteredData.Filtered += FilteredDataOnFiltered;

            _userService.CurrentDepartmentChanged += UserServiceOnCurrentDepartmentChanged;

            _fullSynchronizationByUserService.FullSyncByUserStarted += FullSynchronizationByUserServiceOnFullSyncByUserStarted;

            _fullSynchronizationByUserService.FullSyncByUserFinished += FullSynchronizationByUserServiceOnFullSyncByUserFinished;

            _refundRegistrationService.RefundRegistered += RefundRegistrationServiceOnRefundRegistered;

            // Any change to the unsent refunds collection triggers a quiet reload without a
            // progress dialog.
            _refundRegistrationService.UnsendedRefunds.CollectionChanged += RefundRegistrationServiceOnRefundsListChanged;

            // Registered with the refund-screen priority. StopCommand removes the same delegate,
            // so Start and Stop calls must alternate to avoid double handling.
            _cydevelFiscalService.AddBarcodeScannedHandler(BarcodeScannedHandler, FiscalBarcodeHandlerPriority.RefundScreen);
        }

        /// <summary>
        /// Detaches exactly the handlers that StartCommand attached, in the same set.
        /// </summary>
        public void StopCommand()
        {
            _filteredData.Filtered -= FilteredDataOnFiltered;

            _userService.CurrentDepartmentChanged -= UserServiceOnCurrentDepartmentChanged;

            _fullSynchronizationByUserService.FullSyncByUserStarted -= FullSynchronizationByUserServiceOnFullSyncByUserStarted;

            _fullSynchronizationByUserService.FullSyncByUserFinished -= FullSynchronizationByUserServiceOnFullSyncByUserFinished;

            _refundRegistrationService.RefundRegistered -= RefundRegistrationServiceOnRefundRegistered;

            _refundRegistrationService.UnsendedRefunds.CollectionChanged -= RefundRegistrationServiceOnRefundsListChanged;

            _cydevelFiscalService.RemoveBarcodeScannedHandler(BarcodeScannedHandler);
        }

        private async void RefundRegistrationServiceOnRefundsListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Background changes reload without the blocking progress dialog.
            _withoutProgressBar = true;
            await ReloadListData();
        }

        /// <summary>
        /// Stores the chosen mode and dates as given, then reloads. ByDate and ByDateRange load
        /// with these dates as they are, while Week and Month replace them at load time.
        /// </summary>
        public async void DateRangeSelectedCommand(SalesRangeType rangeType, DateTime dateTimeBegin, DateTime dateTimeEnd)
        {
            _refundsScreenRangeType = rangeType;
            _refundsScreenStartDate = dateTimeBegin;
            _refundsScreenFinishDate = dateTimeEnd;

            await ReloadListData();
        }

        public void ShowRangeDialogCommand()
        {
            RangeTypeDialogRequested.OnNext();
        }

        /// <summary>
        /// Closes any open refund dialog first. The four preset types store only the mode and
        /// reload. Any other type opens the range dialog seeded with the current dates, and the
        /// choice arrives later in DateRangeSelectedCommand.
        /// </summary>
        public async void RangeTypeSelectedCommand(SalesRangeType type)
        {
            CloseRefundDialogRequested?.OnNext();
            switch (type)
            {
                case SalesRangeType.Today:
                case SalesRangeType.Yesterday:
                case SalesRangeType.Week:
                case SalesRangeType.Month:
                    _refundsScreenRangeType = type;
                    await ReloadListData();
                    break;

                default:
                    DateRangeDialogRequested.OnNext(new DateRangeDialogArgs(_refundsScreenStartDate, _refundsScreenFinishDate));
                    break;
            }
        }

        public bool IsSplitScreenMode => _appDeviceService.IsSplitScreenMode;

        /// <summary>
        /// By default no progress dialog is shown, and the bound Refreshing flag is the only
        /// indicator during the reload.
        /// </summary>
        public async void StartRefreshingCommand(bool withProgressBar = false)
        {
            _withoutProgressBar = !withProgressBar;

            Refreshing = true;

            await ReloadListData();

            Refreshing = false;
        }

        public void UcsReturnMoneyCommand()
        {
            BackMoneyDialogRequested.OnNext();
        }

        /// <summary>
        /// Input that does not parse as a number does nothing. The amount is sent in hundredths:
        /// the parsed value times 100, truncated toward zero by decimal.ToInt32. So "12.345"
        /// becomes 1234 and "12.5" becomes 1250. Parsing uses the current culture.
        /// </summary>
        public async Task BackMoneyEnteredCommand(string money)
        {
            if (decimal.TryParse(money, out decimal moneyAmount))
            {
                UcsResult<PaymentResult> opResult = await _ucsService.Value.Refund(
                decimal.ToInt32(decimal.Parse(money) * 100), async (s) =>
                {
                    Result<PrintCheckResult> result;
                    switch (_userService.ApplicationSettings.UcsSettings.PinpadChecksCount)
                    {
                        case UcsPinpadChecksCount.One:
                            // One slip with a copy: the text is printed twice, and the copy is
                            // made only if the first print returned Ok. Between the two prints
                            // there is a knife cut, a 2.5 second pause or nothing, according to
                            // WayToCutCheckCopy.
                            if (_userService.ApplicationSettings.UcsSettings.PrintBankCheckCopy)
                            {
                                result = await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);

                                if (result.Success && result.Value == PrintCheckResult.Ok)
                                {
                                    switch (_userService.ApplicationSettings.UcsSettings.WayToCutCheckCopy)
                                    {
                                        case UcsWayToCutCheckCopy.None:
                                            result = await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);
                                            break;
                                        case UcsWayToCutCheckCopy.Knife:
                                            await _cydevelFiscalService.CutCheck().ConfigureAwait(false);
                                            result = await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);
                                            break;
                                        case UcsWayToCutCheckCopy.Delay:
                                            await Task.Delay(2500);
                                            result = await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);
                                            break;
                                    }
                                }

                                // Success here reflects only the last print made: the copy if it
                                // ran, otherwise the first print.
                                return new CheckPrintingResult
                                {
                                    CheckPrintingSuccess = result.Success && result.Value == PrintCheckResult.Ok,
                                    CheckPrintingData = result
                                };
                            }
                            else
                            {
                                result = await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);
                                return new CheckPrintingResult
                                {
                                    CheckPrintingSuccess = result.Success && result.Value == PrintCheckResult.Ok,
                                    CheckPrintingData = result
                                };
                            }
                        case UcsPinpadChecksCount.Two:
                            // The text is split at half its length. For a 10-character s, the
                            // first part is characters 0–4, and the second starts at 5 with length
                            // 10 − 5 − 1 = 4, so it covers characters 5–8. The second part is
                            // printed only after the first returns Ok, with the same separator
                            // choices.
                            string firstCheck = s.Substring(0, s.Length / 2);
                            string secondCheck = s.Substring(s.Length / 2, s.Length - s.Length / 2 - 1);

                            result = await _cydevelFiscalService.PrintPaymentSlip(firstCheck).ConfigureAwait(false);

                            if (result.Success && result.Value == PrintCheckResult.Ok)
                            {
                                switch (_userService.ApplicationSettings.UcsSettings.WayToCutCheckCopy)
                                {
                                    case UcsWayToCutCheckCopy.None:
                                        result = await _cydevelFiscalService.PrintPaymentSlip(secondCheck).ConfigureAwait(false);
                                        break;
                                    case UcsWayToCutCheckCopy.Knife:
                                        await _cydevelFiscalService.CutCheck().ConfigureAwait(false);
                                        result = await _cydevelFiscalService.PrintPaymentSlip(secondCheck).ConfigureAwait(false);
                                        break;
                                    case UcsWayToCutCheckCopy.Delay:
                                        await Task.Delay(2500);
                                        result = await _cydevelFiscalService.PrintPaymentSlip(secondCheck).ConfigureAwait(false);
                                        break;
                                }
                            }

                            return new CheckPrintingResult
                            {
                                CheckPrintingSuccess = result.Success && result.Value == PrintCheckResult.Ok,
                                CheckPrintingData = result
                            };
                        // Any other pinpad check count prints nothing and reports failure.
                        default:
                            return new CheckPrintingResult
                            {
                                CheckPrintingSuccess = false,
                                CheckPrintingData = null
                            };
                    }
                }, string.Empty,
                decimal.ToInt32(decimal.Parse(money) * 100));
                // On success a confirmation dialog is shown. On failure the result's Data text is
                // shown, or a generic error when that text is blank.
                if (opResult.Success)
                {
                    ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs(tag: nameof(UcsReturnMoneyCommand), message: CommonResources.ucs_money_returned_to_client, cancelable: true));
                }
                else
                {
                    ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs(
                        tag: "cashlessOperationResult",
                        message: string.IsNullOrWhiteSpace(opResult.Data) ? CommonResources.common_error : opResult.Data,
                        cancelable: true
                        ));
                }
            }
        }

        public void ListItemClickedCommand(StatisticSale sale, int indexOfSaleItem)
        {
            // Clicks on already refunded items are ignored.
            if (sale.Items[indexOfSaleItem].IsRefunded) return;

            // Outside split screen, Inactive acts as a lock so that only one refund dialog opens
            // at a time. In split screen, clicks always pass through.
            if (!_appDeviceService.IsSplitScreenMode)
            {
                if (Inactive) return;

                Inactive = true;
            }

            RefundDialogRequested.OnNext(new RefundOpenEventArgs(sale, indexOfSaleItem));
        }

        /// <summary>
        /// Refunds a whole sale by one of three paths: the Evotor payback screen or refund-all
        /// dialog on a non-demo Evotor device, a marking-code scanning chain when marked items lack
        /// codes, or the refund-all dialog directly.
        /// </summary>
        public async void RefundAllClickedCommand(StatisticSale sale)
        {
            try
            {
                // The blocking progress dialog is cleared in the finally block on every return
                // path, including the early ones.
                ProgressBarInfo = new ProgressBarInfo(CommonResources.common_loading,
                    ProgressBarInfo.ProgressBarType.Dialog);

                var refundResult = await _refundService.GetRefundAll(sale);

                // A failed refund-all request shows the service's error message and stops here.
                if (refundResult.Failure)
                {
                    ConfirmDialogRequested.OnNext(
                        new ConfirmDialogRequestedArgs(_getRefundAllErrorTag, refundResult.Error));

                    return;
                }

                if (_appDeviceService.DeviceType == DeviceType.Evotor && !_accountContext.IsDemoMode)
                {
                    // Saved for CydevelRefundImpl, which runs after the payback screen returns in
                    // OpenEvotorPaybackRequestResult.
                    _refundAllData = new RefundAllData(refundResult.Value, sale);

                    // Six listed other-payment types skip the payback screen and go straight to
                    // the refund-all dialog. Every other payment opens the payback screen, whose
                    // result later prints and sends the refund from _refundAllData.
                    if (refundResult.Value.Payment.OtherPaymentType == OtherPaymentType.DeliveryClub ||
                        refundResult.Value.Payment.OtherPaymentType == OtherPaymentType.YandexEda ||
                        refundResult.Value.Payment.OtherPaymentType == OtherPaymentType.OkoloCheremushki ||
                        refundResult.Value.Payment.OtherPaymentType == OtherPaymentType.DD ||
                        refundResult.Value.Payment.OtherPaymentType == OtherPaymentType.Foodport ||
                        refundResult.Value.Payment.OtherPaymentType == OtherPaymentType.Megamarket)
                    {
                        RefundAllDialogRequested.OnNext(new RefundAllDialogArgs(sale, refundResult.Value));
                    }
                    else
                    {
                        OpenEvotorPaybackRequest?.OnNext(_refundService.GetRefundDomainSaleForFiscal(sale, refundResult.Value));
                    }


                    return;
                }

                // Marked items without a code and not skipped must be scanned one at a time before
                // the dialog appears; only the first such item is requested here. For example,
                // with two marked items missing codes, one scan is requested now and the next by
                // MarkingCodeScannedCommand, and only then does the dialog open.
                if (sale.Items.Any(t => t.IsMarked && !t.MarkingCodeSkipped && string.IsNullOrWhiteSpace(t.MarkingCode)))
                {
                    var item = sale.Items.FirstOrDefault(t =>
                        t.IsMarked && !t.MarkingCodeSkipped && string.IsNullOrWhiteSpace(t.MarkingCode));

                    var refundAllMarkingCodeScanningArgs = new RefundAllMarkingCodeScanningArgs
                    {
                        RefundAllDialogArgs = new RefundAllDialogArgs(sale, refundResult.Value),
                        SaleItemId = item.Id,
                    };

                    // The arguments go out as a JSON string together with the item title, since
                    // the chain continues only through the serialized form.
                    ScanMarkingCodeRequested.OnNext((item.Title,
                        JsonConvert.SerializeObject(refundAllMarkingCodeScanningArgs)));

                    return;
                }

                RefundAllDialogRequested.OnNext(new RefundAllDialogArgs(sale, refundResult.Value));
            }
            finally
            {
                ProgressBarInfo = null;
            }

        }

        /// <summary>
        /// Continues the scanning chain begun in RefundAllClickedCommand. A code that is not a
        /// DataMatrix code returns without raising any further request.
        /// </summary>
        public void MarkingCodeScannedCommand(string markingCode, string serializedArgs)
        {
            if (!BarcodeParser.IsDataMatrixCode(markingCode))
            {
                return;
            }

            var markingCodeScanningArgs = JsonConvert.DeserializeObject<RefundAllMarkingCodeScanningArgs>(serializedArgs);

            var sale = markingCodeScanningArgs.RefundAllDialogArgs.Sale;

            // Finds the item by Id in the deserialized sale. That sale carries every code gathered
            // so far, because each step re-serializes the updated sale.
            int saleItemIndex =
                Array.IndexOf(sale.Items, sale.Items.FirstOrDefault(t => t.Id == markingCodeScanningArgs.SaleItemId));

            var saleItems = sale.Items;

            // A blank code sets MarkingCodeSkipped, which drops the item out of the pending check
            // below.
            if (string.IsNullOrWhiteSpace(markingCode))
            {
                saleItems[saleItemIndex].MarkingCodeSkipped = true;
            }
            else
            {
                saleItems[saleItemIndex].MarkingCode = markingCode;
            }

            sale.Items = saleItems;

            // Uses the same pending test as RefundAllClickedCommand, so each call removes one
            // pending item and requests the next until none are left.
            if (sale.Items.Any(t => t.IsMarked && !t.MarkingCodeSkipped && string.IsNullOrWhiteSpace(t.MarkingCode)))
            {
                var item = sale.Items.FirstOrDefault(t =>
                    t.IsMarked && !t.MarkingCodeSkipped && string.IsNullOrWhiteSpace(t.MarkingCode));

                var refundAllMarkingCodeScanningArgs = new RefundAllMarkingCodeScanningArgs
                {
                    RefundAllDialogArgs = new RefundAllDialogArgs(sale, markingCodeScanningArgs.RefundAllDialogArgs.Refund),
                    SaleItemId = item.Id,
                };

                ScanMarkingCodeRequested.OnNext((item.Title,
                    JsonConvert.SerializeObject(refundAllMarkingCodeScanningArgs)));

                return;
            }

            // With no items left pending, the refund-all dialog opens with the updated sale and
            // the refund from the arguments.
            RefundAllDialogRequested.OnNext(new RefundAllDialogArgs(sale, markingCodeScanningArgs.RefundAllDialogArgs.Refund));

        }

        /// <summary>
        /// Payload serialized into ScanMarkingCodeRequested. The sale inside holds the codes and
        /// skip flags collected so far.
        /// </summary>
        public class RefundAllMarkingCodeScanningArgs
        {
            public RefundAllDialogArgs RefundAllDialogArgs { get; set; }

            public long SaleItemId { get; set; } 
        }

        public async void OpenEvotorPaybackRequestResult(Result result, bool canceled)
        {
            // A cancelled payback screen does nothing. A failure shows the error, and success
            // prints and sends the refund.
            if (canceled) return;

            if (result.Failure)
            {
                ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_evotorOpenSaleErrorDialogTag,
                    result.Error));
            }
            else
            {
                await CydevelRefund();
            }
        }

        /// <summary>
        /// Passes its own name as the repeat tag for any retry dialog. On success, the returned
        /// sale replaces its list entry through RefundItemResultCommand.
        /// </summary>
        private async Task CydevelRefund()
        {
            var result = await CydevelRefundImpl(nameof(CydevelRefund));

            if (result.Success)
            {
                RefundItemResultCommand(result.Value);
            }
        }
        /// <summary>
        /// Keeps the sale and its refund between RefundAllClickedCommand and CydevelRefundImpl. The
        /// JsonProperty on the constructor parameter maps the JSON property Refund to refundAll
        /// when Json.NET rebuilds the object.
        /// </summary>
        class RefundAllData
        {
            public RefundAllData([JsonProperty("Refund")] Api.Cydevel.Data.Refund refundAll, StatisticSale sale)
            {
                Refund = refundAll;
                Sale = sale;
            }

            public Api.Cydevel.Data.Refund Refund { get; }

            public StatisticSale Sale { get; }
        }

        RefundAllData _refundAllData;

        /// <summary>
        /// Range snapshot serialized by StoreRefundDataCommand. Its constructor parameter names
        /// match its property names so that Json.NET can rebuild it.
        /// </summary>
        private class RefundData
        {
            public RefundData(SalesRangeType refundsScreenRangeType, DateTime refundsScreenStartDate, DateTime refundsScreenFinishDate)
            {
                RefundsScreenRangeType = refundsScreenRangeType;
                RefundsScreenStartDate = refundsScreenStartDate;
                RefundsScreenFinishDate = refundsScreenFinishDate;
            }

            public SalesRangeType RefundsScreenRangeType { get; }
            public DateTime RefundsScreenStartDate { get; }
            public DateTime RefundsScreenFinishDate { get; }
        }

        /// <summary>
        /// The refund check is printed first when check printing is enabled, and only then is the
        /// refund sent to the server. A print failure or an over-session result returns early, so
        /// nothing reaches the server in those cases.
        /// </summary>
        private async Task<Result<StatisticSale>> CydevelRefundImpl(string repeatActionTag)
        {
            ProgressBarInfo = new ProgressBarInfo(CommonResources.refund_refund_in_process,
                ProgressBarInfo.ProgressBarType.Dialog);

            try
            {
                if (_cydevelFiscalService.CheckPrintingEnabled)
                {
                    var checkPrintingResult = await _cydevelFiscalService.PrintRefundCheck(
                        _refundService.GetRefundDomainSaleForFiscal(_refundAllData.Sale, _refundAllData.Refund),
                        _refundAllData.Sale.Number.ToString(),
                        true);

                    if (checkPrintingResult.Failure)
                    {
                        // The retry dialog carries the caller's tag, so a repeat confirmation can
                        // be matched to the action that failed.
                        ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(repeatActionTag,
                            string.Format(FiscalResources.CheckPrintingError, checkPrintingResult.Error),
                            confirmText: CommonResources.common_repeat, cancelText: CommonResources.common_cancel));

                        return checkPrintingResult.ChangeValue<StatisticSale>(null);
                    }
                    else if (checkPrintingResult.Value == PrintCheckResult.OverSession)
                    {
                        // An over-session result asks a yes or no question under its own tag
                        // instead of offering a retry.
                        ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_fiscalOverSessionDialodTag,
                            FiscalResources.OverSessionDialogText,
                            confirmText: CommonResources.common_yes_yes, cancelText: CommonResources.common_no_no));
                        return checkPrintingResult.ChangeValue<StatisticSale>(null);
                    }
                }

                // Sends the stored sale and refund to the server. The dialog shown after this
                // reports the server result only; the printed check has already succeeded at this
                // point.
                Result<StatisticSale> result = await _refundService.SendRefundAll(_refundAllData.Sale, _refundAllData.Refund);

                if (result.Failure)
                {
                    ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(
                        repeatActionTag, result.Error,
                        confirmText: CommonResources.common_repeat, cancelText: CommonResources.common_cancel));
                }
                else
                {
                    ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_refundRegisteredDialodTag, CommonResources.refund_registered));
                }



                // A server failure is returned to CydevelRefund, which then leaves the list as it
                // is.
                return result;
            }
            finally
            {
                ProgressBarInfo = null;
            }
        }

        public string StoreRefundAllDataCommand()
        {
            // Returns the JSON text null when no refund-all data is stored.
            return JsonConvert.SerializeObject(_refundAllData);
        }

        public void RestoreRefundAllDataCommand(string data)
        {
            _refundAllData = JsonConvert.DeserializeObject<RefundAllData>(data);
        }

        public void RefundItemResultCommand(Maybe<StatisticSale> refundSale)
        {
            // Cleared in every case, even when nothing was refunded, so the list accepts clicks
            // and barcodes again.
            Inactive = false;

            if (refundSale.HasNoValue)
            {
                return;
            }

            // Works on a copy and swaps the reference, so readers of the old list never see a
            // half-changed list. The refunded sale keeps its position: a sale at index 3 is
            // removed and reinserted at index 3.
            var copySales = _sales.ToList();
            var index = copySales.FindIndex(sale => sale.Id == refundSale.Value.Id);

            copySales.RemoveAt(index);
            copySales.Insert(index, refundSale.Value);

            _sales = copySales;

            // Reset makes the proxy, and through it the filtered list, re-read _sales.
            _listDataLoader.SourceChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }


        public void ConfigurationChangedCommand()
        {
            // One column normally and two in split-screen mode.
            ColumnCount = _appDeviceService.IsSplitScreenMode ? 2 : 1;
        }

        public async void ExplanatoryButtonClickedCommand(string tag)
        {
            // Bad-connection and no-items messages retry the load, and the empty-database message
            // asks the view to start a sync. Other tags, such as the null tag of the nothing-found
            // message, do nothing.
            switch (tag)
            {
                case _explanatoryBadConnection:
                    await ReloadListData();
                    break;
                case _explanatoryEmptyDatabase:
                    StartSyncRequested.OnNext();
                    break;
                case _explanatoryNoItems:
                    await ReloadListData();
                    break;
            }
        }

        public void ScannerButtonClickedCommand()
        {
            // The view fills the arguments while handling the request. A missing camera or
            // permission leads to an explanation dialog instead of the scanner.
            var checkPermissionRequestedArgs = new CheckPermissionRequestedArgs();

            CheckCameraPermissionRequested.OnNext(checkPermissionRequestedArgs);

            if (checkPermissionRequestedArgs.CameraAvailable)
            {
                ScannerRequested.OnNext();
            }
            else
            {
                ShowCameraPermissionDialogRequested.OnNext(
                    new ConfirmDialogRequestedArgs(_requestCameraPermissionRationalDialogTag,
                        PermissionCheckingResources.CameraPermissionRequestMessage, confirmText: CommonResources.common_ok, cancelable: false));
            }
        }

        /// <summary>
        /// Called with the user's permission answer. A denial shows the explanation again under a
        /// different tag.
        /// </summary>
        public void UserScannerPermissionResultCommand(bool isAllowed)
        {
            if (isAllowed)
            {
                ScannerRequested.OnNext();
            }
            else
            {
                ShowCameraPermissionDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_whenUserDenyCameraPermissinDialogTag, PermissionCheckingResources.CameraPermissionRequestMessage, confirmText: CommonResources.common_ok, cancelable: false));
            }
        }

        private async void FullSynchronizationByUserServiceOnFullSyncByUserFinished(object sender, ResultEventArgs resultEventArgs)
        {
            // Success clears the sync progress dialog set by the start handler and reloads.
            // Failure shows the error with a repeat button tagged as bad connection, so pressing
            // it reloads.
            if (resultEventArgs.Result.Success)
            {
                ProgressBarInfo = null;

                await ReloadListData();
            }
            else
            {
                ExplanatoryInfo = new ExplanatoryInfo(
                    CommonResources.request_error,
                    resultEventArgs.Result.Error,
                    CommonResources.common_repeat,
                    null,
                    _explanatoryBadConnection,
                    ExplanatoryMessageType.BadConnection
                 );
            }
        }

        private void FullSynchronizationByUserServiceOnFullSyncByUserStarted(object sender, EventArgs eventArgs)
        {
            // Clears any message and shows a blocking progress dialog while the sync runs.
            ExplanatoryInfo = null;
            ProgressBarInfo = new ProgressBarInfo(CommonResources.common_loading, ProgressBarInfo.ProgressBarType.Dialog);
        }

        private async void FirstStart()
        {
            // On later starts the filter is reset and the message recomputed. The Filtered handler
            // is attached only after this method returns, so it is called directly here.
            if (!_isFirstStart)
            {
                _filteredData.ResetFilteredList();
                FilteredDataOnFiltered(this, EventArgs.Empty);
                return;
            }

            _isFirstStart = false;

            Title = FromAndroidResources.refund_title;

            // Sets the column layout once on first start; ConfigurationChangedCommand updates it
            // later.
            ColumnCount = _appDeviceService.IsSplitScreenMode ? 2 : 1;

            // When offline, the first load is skipped and a bad-connection message with a retry
            // button is shown instead.
            if (!await _networkManager.IsConnected())
            {
                ExplanatoryInfo = new ExplanatoryInfo(
                    CommonResources.explanatory_bad_connection_title,
                    CommonResources.explanatory_bad_connection_refund_description,
                    CommonResources.explanatory_repeat_button,
                    null,
                    _explanatoryBadConnection,
                    ExplanatoryMessageType.BadConnection
                );

                return;
            }

            await ReloadListData();
        }

        private async void UserServiceOnCurrentDepartmentChanged(object sender, AccountContext e)
        {
            await ReloadListData();
        }

        private async void RefundRegistrationServiceOnRefundRegistered(object sender, EventArgs e)
        {
            _withoutProgressBar = true;
            await ReloadListData();
        }

        private void BarcodeScannedHandler(object sender, BarcodeArgs barcodeScannedArgs)
        {
            // Scans are ignored while a refund dialog holds Inactive, and also when another
            // handler has already marked them handled.
            if (Inactive) return;

            if (barcodeScannedArgs.Handled) return;

            barcodeScannedArgs.Handled = true;

            // A non-blank scanned value becomes the search query, which filters the list. A blank
            // value is still marked handled but changes nothing.
            if (!string.IsNullOrWhiteSpace(barcodeScannedArgs.Barcode.BarcodeValue.Value))
            {
                SearchQuery = barcodeScannedArgs.Barcode.BarcodeValue.Value;
            }
        }

        private void FilteredDataOnFiltered(object sender, EventArgs e)
        {
            // An empty filtered result shows a nothing-found message with no button tag. Any
            // non-empty result clears whatever message was shown, including one set by a load.
            ExplanatoryInfo = _filteredData.Count == 0
               ? new ExplanatoryInfo(
                   CommonResources.explanatory_nothing_found_title,
                      string.Empty, "", null,
                   null,
                   ExplanatoryMessageType.NothingFound)
               : null;
        }

        /// <summary>
        /// Filled by the view's handler for CheckCameraPermissionRequested.
        /// </summary>
        public sealed class CheckPermissionRequestedArgs
        {
            public bool CameraAvailable { get; set; }
        }

        private async Task ReloadListData()
        {
            await _reloadListDataCommonTask.StartOrGetTask();
        }

        private async Task ReloadListDataImpl()
        {
            // The progress dialog is shown unless a quiet reload was requested, and the one-shot
            // flag is then reset for the next reload.
            if (!_withoutProgressBar)
            {
                ProgressBarInfo = new ProgressBarInfo(FromAndroidResources.loading_sales_to_return, ProgressBarInfo.ProgressBarType.Dialog);
            }

            ExplanatoryInfo = null;

            _withoutProgressBar = false;

            // The snapshot is taken before the Week or Month bounds below are computed, so it
            // stores the earlier dates. Restoring those modes computes the bounds again at load
            // time.
            _refundData = new RefundData(_refundsScreenRangeType, _refundsScreenStartDate, _refundsScreenFinishDate);

            Result<List<StatisticSale>> refundResult;
            switch (_refundsScreenRangeType)
            {
                // Today and Yesterday compute their bounds inline and leave the stored dates
                // unchanged.
                case SalesRangeType.Today:
                    refundResult =
                        await _refundService.GetSalesForRefund(DateTime.Now.Date, DateTime.Now.Date.Add(new TimeSpan(23, 59, 59)));
                    break;
                case SalesRangeType.Yesterday:
                    refundResult =
                        await _refundService.GetSalesForRefund(DateTime.Now.AddDays(-1).Date, DateTime.Now.AddDays(-1).Date.Add(new TimeSpan(23, 59, 59)));
                    break;
                case SalesRangeType.Week:
                    // Computes Monday 00:00 through Sunday 23:59:59 of the current week.
                    // (DayOfWeek + 6) % 7 is the number of days since Monday, and Sunday counts as
                    // 6. On a Wednesday (3) that gives 2, so the week starts two days back.
                    _refundsScreenStartDate = DateTime.Now.AddDays(-(((int)DateTime.Now.DayOfWeek + 6) % 7)).Date;
                    _refundsScreenFinishDate = DateTime.Now.AddDays(-(((int)DateTime.Now.DayOfWeek + 6) % 7)).Date.AddDays(6).Date.Add(new TimeSpan(23, 59, 59));
                    refundResult =
                        await _refundService.GetSalesForRefund(_refundsScreenStartDate, _refundsScreenFinishDate);
                    break;
                case SalesRangeType.Month:
                    // Computes the first of the month through the last day at 23:59:59. On the
                    // 15th of a 30-day month, AddDays(-14) gives the 1st, and adding 29 days gives
                    // the 30th.
                    _refundsScreenStartDate = DateTime.Now.AddDays(-DateTime.Now.Day + 1).Date;
                    _refundsScreenFinishDate = DateTime.Now.AddDays(-DateTime.Now.Day + 1).Date.AddDays(DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month) - 1).Date.Add(new TimeSpan(23, 59, 59));
                    refundResult =
                        await _refundService.GetSalesForRefund(_refundsScreenStartDate, _refundsScreenFinishDate);
                    break;
                case SalesRangeType.ByDate:
                    refundResult =
                        await _refundService.GetSalesForRefund(_refundsScreenStartDate, _refundsScreenFinishDate);
                    break;
                case SalesRangeType.ByDateRange:
                    refundResult =
                        await _refundService.GetSalesForRefund(_refundsScreenStartDate, _refundsScreenFinishDate);
                    break;
                // The stored dates are neither used nor changed in this mode.
                case SalesRangeType.Unselected:
                    // Loads the default window, from the start of yesterday to 23:59:59 today.
                    refundResult = await _refundService.GetSalesForRefund();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("unknown SalesRangeType");
            }

            if (refundResult.Success)
            {
                // An empty success shows a no-sales message with a retry button, and the list is
                // still reset to empty below.
                if(refundResult.Value.Count == 0)
                {
                    ExplanatoryInfo = new ExplanatoryInfo(
                        CommonResources.explanatory_no_sales_title,
                        CommonResources.explanatory_no_sales_description,
                        CommonResources.explanatory_repeat_button,
                        null,
                        _explanatoryNoItems,
                        ExplanatoryMessageType.NothingFound);
                }

                _sales = refundResult.Value;

                _listDataLoader.SourceChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

                // After a successful load, pending unsent refunds are pushed. Changes to that
                // collection trigger another quiet reload through the handler attached in
                // StartCommand.
                if (_refundRegistrationService.UnsendedRefunds.Count > 0)
                {
                    _refundRegistrationService.ForceAllRefundsSending();
                }
            }
            else
            {
                // A failed load keeps the previous _sales and shows the error with a retry button.
                ExplanatoryInfo = new ExplanatoryInfo(
                    CommonResources.explanatory_bad_connection_title,
                    refundResult.Error,
                    CommonResources.explanatory_repeat_button,
                    null,
                    _explanatoryBadConnection,
                    ExplanatoryMessageType.BadConnection);
            }

            // The progress dialog is cleared after both success and failure.
            ProgressBarInfo = null;

            Title = FromAndroidResources.refund_title;

            switch (_refundsScreenRangeType)
            {
                case SalesRangeType.Today:
                    Subtitle = CommonResources.dialog_today;
                    break;
                case SalesRangeType.Yesterday:
                    Subtitle = CommonResources.dialog_yesterday;
                    break;
                case SalesRangeType.Week:
                    Subtitle = CommonResources.statistics_week;
                    break;
                case SalesRangeType.Month:
                    // The current month's name, title-cased with invariant culture rules so that
                    // its first letter is upper case.
                    Subtitle = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(DateTime.Now.ToMonthName());
                    break;
                case SalesRangeType.ByDate:
                    Subtitle = ValuesConverter.ConvertDateToString(_refundsScreenStartDate);
                    break;
                default:
                    // ByDateRange, Unselected and any other mode show both dates in the current
                    // culture's short date format.
                    Subtitle = _refundsScreenStartDate.ToString("d") + " - " + _refundsScreenFinishDate.ToString("d");
                    break;
            }

            // The search and scanner buttons appear only when the list has rows and no message is
            // shown. The scanner button also needs a camera, through its getter.
            SearchButtonVisibility = ScannerButtonVisibility = _listDataLoader?.Count > 0 && ExplanatoryInfo == null;
        }
    }
}
