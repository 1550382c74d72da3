/*
 * Backs the price-list tab hub. It turns the price-list synchronization state into a window title,
 * progress bar and explanatory panel. It looks up scanned barcodes and either adds a sale item
 * directly or asks the view to show the item, pick a unit or build a composite. It also drives
 * check printing and Z reports through the fiscal service. The view listens to the ViewRequest
 * properties and answers through the command methods, with dialog results matched by string tags.
 * StartCommand subscribes to the service events and StopCommand removes them; UpdateState
 * recomputes SyncProgress, Explanatory, ProgressBar and ActionBarMenuVisible from the shared sync
 * and stocktaking flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.PriceList.ViewModels.Common;
using Cydevel.Core.Features.Sale;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Newtonsoft.Json;
using Tools;
using ProductUnit = Cydevel.Core.Api.Cydevel.Data.ProductUnit;

namespace Cydevel.Core.Features.PriceList.ViewModels
{
    /// <summary>
    /// Each setter here returns early when the value is unchanged, so the frequent UpdateState
    /// calls during synchronization raise change notifications only for properties that actually
    /// changed.
    /// </summary>
    internal sealed class PriceListTabHubViewModel : NotifyObject, IPriceListTabHubViewModel
    {
        private readonly IAnalyticsService _analyticsService;
        private readonly AccountContext _accountContext;
        private readonly TenantContext _tenantContext;
        private readonly ISynchronizationTimeRepository _synchronizationTimeRepository;
        private readonly ITransformedPriceListService _transformedPriceListService;
        private readonly ITimeConverter _timeConverter;
        private readonly IPriceList _priceList;
        private readonly IFullSynchronizationByUserService _fullSynchronizationByUserService;
        private readonly ICurrentSaleService _currentSaleService;
        private readonly ICydevelFiscalService _cydevelFiscalService;
        private readonly IBeepService _beepService;
        private readonly IUserService _userService;
        private readonly IAppDeviceService _appDeviceService;
        private readonly ILogger _logger;

        /// <summary>
        /// Holds the observable subscriptions made in StartCommand; StopCommand disposes it.
        /// Handlers attached with += are not part of it and are removed one by one in StopCommand.
        /// </summary>
        private readonly Disposable _startDisposable = new Disposable();

        private Maybe<ProgressBarInfo> _progressBar;
        private Maybe<ExplanatoryInfo> _explanatory;
        /// <summary>
        /// True only between the two UpdateState calls in RefreshStocktakingState; while set,
        /// UpdateState shows the stocktaking progress bar instead of the awaiting-acceptance panel.
        /// </summary>
        private bool _updatingStocktakingStateNow;
        private bool _inactive;
        /// <summary>
        /// Panel for a stocktake awaiting acceptance; its button runs RefreshStocktakingState.
        /// </summary>
        private readonly ExplanatoryInfo _awaitingtocktakingExplanatory;
        private readonly ProgressBarInfo _updatingStocktakingStateProgressBarInfo;

        /// <summary>
        /// Panel for an unsynchronized local base; its button starts a full synchronization by
        /// user, whose progress and outcome come back through the FullSyncByUserStarted and
        /// FullSyncByUserFinished handlers.
        /// </summary>
        private readonly ExplanatoryInfo _emptyPriceExplanatory;

        private readonly ProgressBarInfo _syncPriceProgressBarInfo;

        private Maybe<InfoViewData> _infoView;
        private string _windowTitle;
        private string _windowSubTitle;
        /// <summary>
        /// Read by UpdateTitle and UpdateState. With its value false, the stocktake title and the
        /// awaiting-acceptance panel are never chosen.
        /// </summary>
        private static readonly bool _awaitingStocktakingMode = false;
        /// <summary>
        /// These tags route dialog answers in OnConfirmDialogResult and OnSingleChoiseResult. They
        /// must stay distinct from each other and from the literal tags used further down
        /// ("Evotor", "result", "dateResult", "CheckPrintingEnabled", "_cydevelFiscalService"),
        /// which fall through the switch with no action.
        /// </summary>
        private const string _byUserSyncErrorRepeatActionDialogTag = "_byUserSyncErrorRepeatActionDialogTag";
        private const string _fiscalOverSessionDialogTag = "_fiscalOverSessionDialogTag";
        private const string _scannerEmptyPriceMessageDialogTag = "_scannerEmptyPriceMessageDialogTag";
        private const string _printZReportDialogTag = "_printZReportDialogTag";
        private const string _sortSigleChoiseTag = "_sortSigleChoiseTag";
        /// <summary>
        /// The position of an entry in this shared list is the index exchanged with the view:
        /// OnSortClick sends the checked index and OnSingleChoiseResult receives the chosen one.
        /// Reordering the list shifts both consistently.
        /// </summary>
        private static readonly List<RadioItem<PriceListSortMode>> _priceListSortModeRadioItems = PriceListSortModeExtensions.PriceListSortModeRadioItems;
        private bool _actionBarMenuVisible;
        private IAppThemeService _themeService;
        /// <summary>
        /// View mode saved before category ordering forces List view;
        /// CancelCategoriesOrderModeCommand restores it. SaveData and RestoreData carry it across
        /// view recreation. If ordering mode was never entered, it holds the enum's default value.
        /// </summary>
        private PriceListView _savedMode;
        /// <summary>
        /// Total is 100 when real progress is shown and 0 in the empty or loading branches;
        /// percentageString is null when no percentage should be displayed.
        /// </summary>
        private (bool inProgress, int progress, int total, string percentageString) _syncProgress;

        /// <summary>
        /// Every ViewRequest is a one-way signal to the view: the view model calls OnNext with
        /// arguments and the view reacts, often answering through a matching command method.
        /// </summary>
        public ViewRequest<ToastRequestedArgs> ToastRequested { get; } = new ViewRequest<ToastRequestedArgs>();
        public ViewRequest<SingleChoiseRequestedArgs> SingleChoiseRequested { get; } = new ViewRequest<SingleChoiseRequestedArgs>();

        public ViewRequest<ShowItemRequestedArgs> ShowItemRequested { get; } = new ViewRequest<ShowItemRequestedArgs>();

        /// <summary>
        /// Carries sale-unit titles in SaleUnits order. The view answers with
        /// UnitIndexSelectedCommand, passing an index into that same order.
        /// </summary>
        public ViewRequest<Tuple<string[], Product, BarcodeArgs>> SelectUnitRequest { get; }
            = new ViewRequest<Tuple<string[], Product, BarcodeArgs>>();

        public ViewRequest<SaleOpenningRequestedArgs> SaleOpeningRequested { get; } =
            new ViewRequest<SaleOpenningRequestedArgs>();

        public ViewRequest<RepeatActionDialogRequestedArgs> RepeatActionDialogRequested { get; } =
            new ViewRequest<RepeatActionDialogRequestedArgs>();

        public ViewRequest ClearSearchRequest { get; } = new ViewRequest();

        public ViewRequest<AccountContext> ScannerRequested { get; } =
            new ViewRequest<AccountContext>();

        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequested { get; } =
            new ViewRequest<ConfirmDialogRequestedArgs>();

        /// <summary>
        /// Carries the product's components and its id; the view answers with
        /// CompositeCreationClosedCommand.
        /// </summary>
        public ViewRequest<Tuple<Component[], Guid>> ShowCompositeCreationRequested { get; }
            = new ViewRequest<Tuple<Component[], Guid>>();

        public ViewRequest<bool> SelectionModeEnabledRequest { get; } = new ViewRequest<bool>();

        public ViewRequest HideSelectedElementsRequest { get; } = new ViewRequest();

        public ViewRequest ShowSelectedElementsRequest { get; } = new ViewRequest();

        public ViewRequest<bool> CategoriesOrderModeEnabledRequest { get; } = new ViewRequest<bool>();

        /// <summary>
        /// Raised when a barcode matches several products; the view answers with
        /// ProductByBarcodeSelectedCommand for the chosen one.
        /// </summary>
        public ViewRequest<(Product[] priceListItems, BarcodeArgs barcodeArgs)>
            ProductsByBarcodeSelectionRequest { get; } =
            new ViewRequest<(Product[] priceListItems, BarcodeArgs barcodeArgs)>();

        /// <summary>
        /// Carries the item title and the JSON of a SaleItem still lacking a marking code. The view
        /// returns the JSON unchanged, together with the scanned code, to
        /// MarkingCodeScannedCommand.
        /// </summary>
        public ViewRequest<(string title, string serializedSaleItem)> ScanMarkingCodeRequest { get; } =
            new ViewRequest<(string title, string serializedSaleItem)>();

        /// <summary>
        /// The constructor only stores dependencies and builds the reusable panel and progress-bar
        /// objects. It subscribes to nothing; event wiring happens in StartCommand.
        /// </summary>
        public PriceListTabHubViewModel(
            IAnalyticsService analyticsService, AccountContext accountContext,
            ISynchronizationTimeRepository synchronizationTimeRepository,
            ITransformedPriceListService transformedPriceListService,
            ITimeConverter timeConverter, IPriceList priceList,
            IFullSynchronizationByUserService fullSynchronizationByUserService,
            ICurrentSaleService currentSaleService, ICydevelFiscalService cydevelFiscalService,
            IUserService userService, IAppDeviceService appDeviceService, IBeepService beepService,
            IAppThemeService themeService, ILogger logger, TenantContext tenantContext)
        {
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _accountContext = accountContext ?? throw new ArgumentNullException(nameof(accountContext));
            _synchronizationTimeRepository = synchronizationTimeRepository ??
                                             throw new ArgumentNullException(nameof(synchronizationTimeRepository));
            _transformedPriceListService = transformedPriceListService ??
                                           throw new ArgumentNullException(nameof(transformedPriceListService));
            _timeConverter = timeConverter ?? throw new ArgumentNullException(nameof(timeConverter));
            _priceList = priceList ?? throw new ArgumentNullException(nameof(priceList));
            _fullSynchronizationByUserService = fullSynchronizationByUserService ??
                                                throw new ArgumentNullException(
                                                    nameof(fullSynchronizationByUserService));
            _currentSaleService = currentSaleService ?? throw new ArgumentNullException(nameof(currentSaleService));
            _cydevelFiscalService = cydevelFiscalService;
            _beepService = beepService ?? throw new ArgumentNullException(nameof(beepService));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _appDeviceService = appDeviceService ?? throw new ArgumentNullException(nameof(appDeviceService));
            _themeService = themeService ?? throw new ArgumentNullException(nameof(themeService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _tenantContext = tenantContext ?? throw new ArgumentNullException(nameof(tenantContext));

            // Built once so that UpdateState assigns the same instances on every call, letting the
            // equality checks in the setters skip repeated notifications.
            _awaitingtocktakingExplanatory = new ExplanatoryInfo(
                CommonResources.explanatory_stocktake_awaiting_acceptance_title,
                CommonResources.explanatory_stocktake_awaiting_acceptance_description,
                CommonResources.explanatory_refresh_button,
                RefreshStocktakingState,
                null);

            _emptyPriceExplanatory = new ExplanatoryInfo(
                CommonResources.explanatory_empty_base_title,
                CommonResources.explanatory_empty_base_description,
                CommonResources.explanatory_load_button,
                async () => { await _fullSynchronizationByUserService.FullSynchronizationByUser(); },
                null);

            _syncPriceProgressBarInfo =
                new ProgressBarInfo(CommonResources.common_loading, ProgressBarInfo.ProgressBarType.Dialog);

            _updatingStocktakingStateProgressBarInfo =
                new ProgressBarInfo(CommonResources.common_updating_stocktaking_status,
                                    ProgressBarInfo.ProgressBarType.Dialog);
        }

        public string PrimaryColor => _themeService.SelectedTheme.PrimaryColor;

        public string PrimaryColorDark => _themeService.SelectedTheme.PrimaryColorDark;

        /// <summary>
        /// A new array is created on each read; the order is store, favourites, all.
        /// </summary>
        public string[] TabNames => new[]
            {
                CommonResources.pricelist_store_tab_title,
                CommonResources.pricelist_favor_tab_title,
                CommonResources.pricelist_all_tab_title
            };

        /// <summary>
        /// Set by OnSaleBarClick so the sale cannot be opened twice; SaleDialogClose clears it.
        /// </summary>
        public bool Inactive
        {
            get => _inactive;
            set => Set(ref _inactive, value);
        }

        public Maybe<ProgressBarInfo> ProgressBar
        {
            get => _progressBar;
            private set
            {
                if (_progressBar == value) return;
                _progressBar = value;
                OnPropertyChanged(nameof(ProgressBar));
            }
        }

        /// <summary>
        /// Stored in the user's application settings rather than in this object, so the value
        /// outlives this view model.
        /// </summary>
        public int LastPriceWindowTabNumber
        {
            get => _userService.ApplicationSettings.LastPriceWindowTabNumber;
            set => _userService.SetLastPriceWindowTabNumber(value);
        }

        /// <summary>
        /// Change notification for this property is raised by
        /// CydevelFiscalServiceOnCheckPrintingEnabledChanged.
        /// </summary>
        public bool BarcodeScannerToggleVisible => _cydevelFiscalService.CheckPrintingEnabled;

        public Maybe<ExplanatoryInfo> Explanatory
        {
            get => _explanatory;
            private set
            {
                if (_explanatory == value) return;
                _explanatory = value;
                OnPropertyChanged(nameof(Explanatory));
            }
        }

        public bool ActionBarMenuVisible
        {
            get => _actionBarMenuVisible;
            private set
            {
                if (_actionBarMenuVisible == value) return;
                _actionBarMenuVisible = value;
                OnPropertyChanged(nameof(ActionBarMenuVisible));
            }
        }

        public (bool inProgress, int progress, int total, string percentageString) SyncProgress
        {
            get => _syncProgress;
            private set => Set(ref _syncProgress, value);
        }

        /// <summary>
        /// Barcode lookup goes through _priceList, so scanning is refused until it is synchronized.
        /// The confirm dialog's tag is accepted by OnConfirmDialogResult with no further action.
        /// </summary>
        public void OnScannerClick()
        {
            if (!_priceList.IsSynchronized)
            {
                ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_scannerEmptyPriceMessageDialogTag, CommonResources.pricelist_for_barcode_scanning_need_load_price_list));
                return;
            }

            ScannerRequested.OnNext(_accountContext);
        }

        /// <summary>
        /// The setter raises no notification itself; the fiscal service's
        /// BarcodeScannerEnabledChanged event does, and its handler also shows a toast and
        /// reconnects the scanner.
        /// </summary>
        public bool BarcodeScannerEnabled
        {
            get => _cydevelFiscalService.BarcodeScannerEnabled;
            set => _cydevelFiscalService.SetBarcodeScannerEnabled(value);
        }

        /// <summary>
        /// Both UpdateState calls run synchronously with nothing awaited between them. The
        /// stocktaking progress bar is assigned and then replaced before control returns to the
        /// caller.
        /// </summary>
        private void RefreshStocktakingState()
        {
            _updatingStocktakingStateNow = true;
            UpdateState();

            _updatingStocktakingStateNow = false;
            UpdateState();
        }

        /// <summary>
        /// The subtitle shows the last synchronization time converted to local time, for example
        /// the subtitle prefix, a space, the converted date string, ", " and the short time. It
        /// stays empty when no synchronization time is stored.
        /// </summary>
        private void UpdateTitle()
        {
            if (_awaitingStocktakingMode)
            {
                WindowTitle = CommonResources.common_stocktake_title;
                WindowSubTitle = string.Empty;
                return;
            }

            string subTitle = string.Empty;
            string title = CommonResources.common_price_list_title;
            DateTime? dateTime = _synchronizationTimeRepository.GetLastSynchronizationTime();
            if (dateTime.HasValue)
            {
                var dt = _timeConverter.ToLocalTime(dateTime.Value);
                subTitle = CommonResources.common_price_list_subtitle + " " + ValuesConverter.ConvertDateToString(dt) + ", " + dt.ToShortTimeString();
            }

            WindowTitle = title;
            WindowSubTitle = subTitle;
        }

        public bool ScannerButtonVisible => _appDeviceService.HasCamera;

        private void OnRepeatActionDialogRequested(RepeatActionDialogRequestedArgs e)
        {
            this.RepeatActionDialogRequested.OnNext(e);
        }

        private void OnSingleChoiseRequested(SingleChoiseRequestedArgs e)
        {
            this.SingleChoiseRequested.OnNext(e);
        }

        private void OnToastRequested(string message)
        {
            ToastRequested.OnNext(new ToastRequestedArgs(message));
        }

        public string WindowTitle
        {
            get => _windowTitle;
            private set
            {
                if (_windowTitle == value) return;
                _windowTitle = value;
                OnPropertyChanged(nameof(WindowTitle));
            }
        }

        public string WindowSubTitle
        {
            get => _windowSubTitle;
            private set
            {
                if (_windowSubTitle == value) return;
                _windowSubTitle = value;
                OnPropertyChanged(nameof(WindowSubTitle));
            }
        }

        /// <summary>
        /// Branches are checked in order and the first match wins: (1) no sync running and the list
        /// not synchronized gives the empty-base panel; (2) a sync running over an empty list gives
        /// the loading dialog at "0%"; (3) and (4) cover stocktaking; (5) otherwise the list is
        /// usable. A sync running over a partly filled list skips (2) and reaches (5), so progress
        /// shows over visible data.
        /// </summary>
        private void UpdateState()
        {
            UpdateTitle();

            if (!_fullSynchronizationByUserService.FullSynchronizationByUserInProgress && !_priceList.IsSynchronized)
            {
                SyncProgress = (false, 0, 0, null);
                Explanatory = Maybe.Create(_emptyPriceExplanatory);
                ProgressBar = null;
                ActionBarMenuVisible = false;
                return;
            }

            // Example: a first sync has started and no item is stored yet, so SyncProgress becomes
            // (true, 0, 0, "0%") and the dialog progress bar covers the empty screen.
            if (_fullSynchronizationByUserService.FullSynchronizationByUserInProgress && _priceList.Count == 0)
            {
                const int zeroPercent = 0;
                SyncProgress = (true, 0, 0, $"{zeroPercent}%");
                ProgressBar = _syncPriceProgressBarInfo.AsMaybe();
                Explanatory = null;
                ActionBarMenuVisible = false;
                return;
            }

            if (_awaitingStocktakingMode && !_updatingStocktakingStateNow)
            {
                SyncProgress = (false, 0, 0, null);
                Explanatory = _awaitingtocktakingExplanatory.AsMaybe();
                ProgressBar = null;
                ActionBarMenuVisible = false;
                return;
            }

            if (_updatingStocktakingStateNow)
            {
                SyncProgress = (false, 0, 0, null);
                ProgressBar = _updatingStocktakingStateProgressBarInfo.AsMaybe();
                Explanatory = null;
                ActionBarMenuVisible = false;
                return;
            }

            // Item2 of Synchronization is read as a percentage with the total fixed at 100. For
            // example, 42 gives (inProgress, 42, 100, "42%"), and inProgress turns false once the
            // user sync is no longer running.
            int progress = _priceList.Synchronization.Item2;
            SyncProgress = (inProgress: _fullSynchronizationByUserService.FullSynchronizationByUserInProgress,
                progress,
                total: 100,
                percentageString: $"{progress}%");
            ActionBarMenuVisible = true;

            Explanatory = null;
            ProgressBar = null;
        }

        /// <summary>
        /// Adapts UpdateState to the EventHandler signature so it can be attached to
        /// FullSyncByUserStarted and PartSynchronized and removed again in StopCommand.
        /// </summary>
        private void OnUpdateState(object sender, EventArgs eventArgs)
        {
            UpdateState();
        }

        public Maybe<InfoViewData> InfoView
        {
            get => _infoView;
            private set
            {
                if (_infoView == value) return;
                _infoView = value;
                OnPropertyChanged(nameof(InfoView));
            }
        }

        /// <summary>
        /// A completed sale clears the search field before the sale info bar is recomputed.
        /// </summary>
        private void CurrentSaleServiceOnCurrentSaleChanged(object sender, SaleChangedArgs eventArgs)
        {
            if (eventArgs.Sale.IsCompleted)
                ClearSearchRequest.OnNext(null);

            ReloadSale();
        }

        /// <summary>
        /// Split-screen mode never shows the info bar. Otherwise the bar is shown only for an
        /// uncompleted sale holding at least one item, and InfoViewData is built from that sale and
        /// the tenant context.
        /// </summary>
        private void ReloadSale()
        {
            if (_appDeviceService.IsSplitScreenMode)
            {
                InfoView = null;
                return;
            }

            Sale.Domain.Sale sale = _currentSaleService.CurrentSale;
            InfoView = sale.Items.Count > 0 && !sale.IsCompleted
                ? InfoViewData.FromSale(sale, _tenantContext)
                : null;
        }

        public void CreateCommand()
        {
        }

        public void SaleDialogClose()
        {
            Inactive = false;
        }

        private void CydevelFiscalServiceOnCheckPrintingEnabledChanged(object sender, EventArgs eventArgs)
        {
            OnPropertyChanged(nameof(BarcodeScannerToggleVisible));
        }

        /// <summary>
        /// The new state is read before the notification so the toast matches it. The scanner
        /// connection is refreshed only when the scanner was turned on.
        /// </summary>
        private async void CydevelFiscalServiceOnBarcodeScannerEnabledChanged(object sender, EventArgs eventArgs)
        {
            bool isEnabled = _cydevelFiscalService.BarcodeScannerEnabled;
            OnPropertyChanged(nameof(BarcodeScannerEnabled));
            OnToastRequested(isEnabled ? FiscalResources.BarcodeScannerEnabled : FiscalResources.BarcodeScannerDisabled);
            if (isEnabled) await UpdateScannerConnectionIfNeeded();
        }

        /// <summary>
        /// Scans already marked Handled by another registered handler are skipped. No match gives a
        /// toast and a failed-scan analytics event, several matches go to the view for a choice,
        /// and exactly one goes straight to ProductByBarcodeSelectedCommand.
        /// </summary>
        private void CydevelFiscalServiceOnBarcodeScanned(object sender, BarcodeArgs barcodeScannedArgs)
        {
            if (barcodeScannedArgs.Handled) return;
            var priceListItems = _priceList.GetPriceListItemsByBarcode(barcodeScannedArgs.Barcode, true);
            if (barcodeScannedArgs.Barcode is Barcode.DataMatrix)
                priceListItems = priceListItems?.Where(t => t.IsMarked).ToArray();
            if (priceListItems == null || priceListItems.Length == 0)
            {
                OnToastRequested(FiscalResources.ScannerProductNotFount);
                _analyticsService.ScanningPriceListItemBarcode(false);
                return;
            }

            if (priceListItems.Length > 1)
            {
                ProductsByBarcodeSelectionRequest.OnNext((priceListItems, barcodeScannedArgs));
                return;
            }

            ProductByBarcodeSelectedCommand(priceListItems[0], barcodeScannedArgs);
        }

        /// <summary>
        /// Вызывается при выборе товара при сканировании из вьюшки выбора вариантов.
        /// </summary>
        public void ProductByBarcodeSelectedCommand(Product priceListItem, BarcodeArgs barcodeScannedArgs)
        {
            // Unit resolution order: a single sale unit is used directly; otherwise the unit the
            // scanned barcode is registered for is used; otherwise the user is asked.
            if (priceListItem.SaleUnits.Length == 1)
            {
                SelectUnitRequestResult(priceListItem.SaleUnits[0], priceListItem, barcodeScannedArgs);
                return;
            }
            else
            {
                // AreSame matches the product's stored barcode against the scanned one. Its UnitId
                // is then looked up in Units, which may include units outside SaleUnits.
                var productBarcode = priceListItem.Barcodes.FirstOrDefault(barcodeScannedArgs.Barcode.AreSame);
                Guid? unitId = productBarcode?.UnitId;

                if (unitId.HasValue)
                {
                    var unit = priceListItem.Units.FirstOrDefault(t => t.Id == unitId);
                    if (unit != null)
                    {
                        SelectUnitRequestResult(unit, priceListItem, barcodeScannedArgs);
                        return;
                    }
                }

                // Each title includes the accounting unit and price for that sale unit. The user's
                // choice comes back as an index via UnitIndexSelectedCommand.
                var itemNames = priceListItem.SaleUnits.Select(t => (t.GetLongestTitleWithAccountingUnitAndPrice(priceListItem))).ToArray();
                SelectUnitRequest.OnNext(Tuple.Create(itemNames, priceListItem, barcodeScannedArgs));
            }

            // Reached only after the unit picker is requested; both direct paths above return
            // before this call.
            _analyticsService.ScanningPriceListItemBarcode(true);
        }

        /// <summary>
        /// Вызывается при сканировании кода маркировки указанного при ScanMarkingCodeRequest товара.
        /// </summary>
        public async void MarkingCodeScannedCommand(string serializedSaleItem, string markingCode)
        {
            // Blank input is ignored without feedback.
            if (string.IsNullOrWhiteSpace(markingCode) || string.IsNullOrWhiteSpace(serializedSaleItem))
                return;

            // Check if the sale already has a product with identical marking code
            if (_currentSaleService.CurrentSale.Items.Any(t => t.IsMarked && t.MarkingCode == markingCode))
            {
                ToastRequested?.OnNext(new ToastRequestedArgs(CommonResources.marking_code_already_in_sale));
                return;
            }
            // Check if this is a marking code (DataMatrix)
            if (!BarcodeParser.IsDataMatrixCode(markingCode))
            {
                ToastRequested?.OnNext(new ToastRequestedArgs(CommonResources.marking_code_invalid_format));
                return;
            }
            // Rebuilds the SaleItem serialized by SelectUnitRequestResult when the marking code
            // was missing, attaches the validated code, then follows the same beep-and-add steps
            // as a direct add.
            var saleItem = JsonConvert.DeserializeObject<SaleItem>(serializedSaleItem);
            saleItem.SetMarkingCode(markingCode);
            if (_userService.ApplicationSettings.ItemAddedAlertOn)
            {
                _beepService.ItemAddedBeep(false);
            }
            // The add is started, the toast is sent without waiting for it, and the task is
            // awaited last so the feedback is immediate.
            var saleTask = _currentSaleService.AddItemToSale(_currentSaleService.CurrentSale, saleItem);
            ToastRequested.OnNext(new ToastRequestedArgs(CommonResources.element_added_to_report));

            await saleTask;
        }

        /// <summary>
        /// The index must be valid for priceListItem.SaleUnits, otherwise the indexer throws.
        /// </summary>
        public void UnitIndexSelectedCommand(int index, Product priceListItem, BarcodeArgs barcodeArgs = null)
        {
            SelectUnitRequestResult(priceListItem.SaleUnits[index], priceListItem, barcodeArgs);
        }

        /// <summary>
        /// Order of checks: duplicate marking code, valid suppliers, then multi-component
        /// composites, which go to the composite builder. The remaining cases either open the item
        /// screen or build a SaleItem and add it to the current sale directly.
        /// </summary>
        public async void SelectUnitRequestResult(ProductUnit selectedUnit, Product priceListItem,
            BarcodeArgs barcodeArgs = null)
        {
            // Check if the sale already has a product with identical marking code
            if (_currentSaleService.CurrentSale.Items.Any(t => t.IsMarked && t.MarkingCode == barcodeArgs?.Barcode?.BarcodeValue?.Value))
            {
                ToastRequested?.OnNext(new ToastRequestedArgs(CommonResources.marking_code_already_in_sale));
                return;
            }
            // Set only for weight barcodes; it becomes the initial amount offered on the item
            // screen.
            var weightInBarcode = (barcodeArgs?.Barcode as Barcode.Weight)?.Amount;
            // The amount of the product still available in its default sale unit, taking the
            // current sale into account; it drives the stock checks below.
            var defaultAmountToSale = priceListItem.AmountForAddingToSale(priceListItem.DefaultUnitForSale.BaseToUnitRatio, _currentSaleService.CurrentSale);

            if (!priceListItem.HasAllValidSuppliers())
            {
                ToastRequested.OnNext(
                       new ToastRequestedArgs(CommonResources.error_composite_items_no_supplier));
                return;
            }

            if (priceListItem.IsComposite && priceListItem.IsCompositeWithMultipleComponents())
            {
                // Without subzero sales for this product, a composite needs at least one unit
                // available in its default sale unit before the builder opens.
                if (!_userService.CurrentDepartment.IsAllowSubzeroSalesForProduct(priceListItem) && defaultAmountToSale < 1)
                {
                    ToastRequested.OnNext(
                        new ToastRequestedArgs(CommonResources.subzero_sales_not_allowed));
                    return;
                }

                ShowCompositeCreationRequested.OnNext(Tuple.Create(priceListItem.Components, priceListItem.Id));
                return;
            }

            // Null when the product has no price for the selected unit, which sends the flow to
            // the item screen.
            var priceForUnit = priceListItem.TryGetPriceForUnit(selectedUnit);

            // && binds tighter than ||, so the first term means "not split-screen and fast adding
            // off". Any one true term opens the item screen. Example: in split-screen with a
            // price, no marked components, not the base unit of a weighted product and subzero
            // sales allowed, the item is added directly.
            if (!_appDeviceService.IsSplitScreenMode &&
                _userService.ApplicationSettings.FastPhoneItemAdding == false ||
                priceListItem.IsComposite && priceListItem.Components != null &&
                priceListItem.Components.Any(t =>
                    _priceList.GetPriceListItemByServerId(t.ProductId).IsMarked) ||
                priceForUnit == null ||
                selectedUnit.IsBaseUnit() && priceListItem.IsWeighted ||
                (
                    !_userService.CurrentDepartment.IsAllowSubzeroSalesForProduct(priceListItem) &&
                    (defaultAmountToSale <= 0 || priceForUnit == null
                        || selectedUnit.BaseToUnitRatio != 1 && priceListItem.AmountForAddingToSale(selectedUnit.BaseToUnitRatio, _currentSaleService.CurrentSale) < 1)
                ))
            {
                // Initial amount: the barcode weight if present, else 1 when subzero sales are
                // allowed and the product is not weighted, else null. A components list is passed
                // only for composites containing sub-composites, with the composite entries
                // removed.
                ShowItemRequested.OnNext(
                    new ShowItemRequestedArgs(priceListItem.Id,
                        selectedUnit.Title,
                        priceForUnit,
                        selectedUnit.BaseToUnitRatio, _accountContext,
                        weightInBarcode ?? (_userService.CurrentDepartment.IsAllowSubzeroSalesForProduct(priceListItem) && !priceListItem.IsWeighted ? 1 : (decimal?)null),
                        priceListItem.IsComposite && priceListItem.ContainsSubComposites() ? priceListItem.ComponentsWithoutSubComposites().Where(t => !_priceList.GetPriceListItemByServerId(t.ProductId).IsComposite).ToList() : null));

            }
            else
            {
                // Price is used for both price arguments, with an absolute discount of zero.
                // Amount: the available amount is kept when it lies strictly between 0 and 1 and
                // the unit ratio is 1, otherwise 1. For example, 0.4 left in the base unit gives
                // 0.4, while 5 gives 1. Each component gets its unit title and ratio from the
                // component product's matching unit, falling back to that product's unit title and
                // ratio 1.
                var saleItem = new SaleItem(
                    Guid.NewGuid(),
                    priceListItem.Id,
                    priceListItem.Title,
                    priceForUnit.Value,
                    priceForUnit.Value,
                    DiscountType.Absolute,
                    0,
                    priceListItem.Amount(selectedUnit.BaseToUnitRatio).Let(a => a > 0 && a < 1 && selectedUnit.BaseToUnitRatio == 1 ? a : 1),
                    selectedUnit.Title,
                    selectedUnit.BaseToUnitRatio,
                    priceListItem.IsComposite && priceListItem.ContainsSubComposites() ? priceListItem.ComponentsWithoutSubComposites().Where(t => !_priceList.GetPriceListItemByServerId(t.ProductId).IsComposite).ToArray() : priceListItem.Components.Select(c => new { c, p = _priceList.GetPriceListItemByServerId(c.ProductId) })
                        .Select(t => new SaleItemComponent
                        {
                            ProductId = t.c.ProductId,
                            Amount = t.c.Amount,
                            UnitTitle = t.p?.Units.FirstOrDefault(u => u.Id == t.c.Unit.Id)?.Title ?? t.p.UnitTitle,
                            BaseToUnitRatio = t.p?.Units.FirstOrDefault(u => u.Id == t.c.Unit.Id)?.BaseToUnitRatio ?? 1,
                            IsMarked = t.p.IsMarked,
                            IsExcisable = t.p.IsExcisable
                        }).ToArray(),
                    priceListItem.Barcodes,
                    priceListItem.Article,
                    false,
                    priceListItem.IsMarked,
                    priceListItem.IsExcisable);
                
                // A marked product needs a marking code before it is added. A scanned DataMatrix
                // code supplies it; otherwise the serialized item is parked with the view, and
                // adding resumes in MarkingCodeScannedCommand.
                if(priceListItem.IsMarked)
                {
                    if (barcodeArgs?.Barcode is Barcode.DataMatrix)
                    {
                        saleItem.SetMarkingCode(barcodeArgs.Barcode.BarcodeValue.Value);
                    }

                    if (string.IsNullOrEmpty(saleItem.MarkingCode))
                    {
                        ScanMarkingCodeRequest.OnNext((saleItem.Title, JsonConvert.SerializeObject(saleItem)));
                        return;
                    }
                }

                // The beep is played before the add is started, as in MarkingCodeScannedCommand.
                if (_userService.ApplicationSettings.ItemAddedAlertOn)
                {
                    _beepService.ItemAddedBeep(false);
                }

                var saleTask = _currentSaleService.AddItemToSale(_currentSaleService.CurrentSale, saleItem);
                ToastRequested.OnNext(new ToastRequestedArgs(CommonResources.element_added_to_report));

                await saleTask;
            }
        }

        /// <summary>
        /// Null arguments are ignored. Nested composites are dropped from the components, and the
        /// rest are added directly only when a price exists, no ingredient is marked and
        /// split-screen or fast adding is on; any other case opens the item screen.
        /// </summary>
        public async void CompositeCreationClosedCommand(List<SaleItemComponent> components, Product product)
        {
            if (components == null || product == null) return;

            // Each component's product is looked up twice: once to collect the non-composite
            // ingredients for the marked check, and once to filter the components list itself.
            var ingredients = components.Select(t => _priceList.GetPriceListItemByServerId(t.ProductId)).Where(p => !p.IsComposite).ToList();
            components = components.Where(t => !_priceList.GetPriceListItemByServerId(t.ProductId).IsComposite).ToList();

            var priceForUnit = product.TryGetPriceForUnit(product.AccountingUnit);
            if (priceForUnit != null && !ingredients.Any(t => t.IsMarked))
            {
                if (_appDeviceService.IsSplitScreenMode || 
                    _userService.ApplicationSettings.FastPhoneItemAdding)
                {
                    // This check uses the department-wide AllowSubzeroSales flag with the
                    // components just chosen, not the per-product rule used in
                    // SelectUnitRequestResult.
                    if (!_userService.CurrentDepartment.AllowSubzeroSales 
                        && product.AmountForAddingToSale(product.AccountingUnit.BaseToUnitRatio, _currentSaleService.CurrentSale, components) < 1)
                    {
                        ToastRequested.OnNext(
                            new ToastRequestedArgs(CommonResources.subzero_sales_not_allowed));
                        return;
                    }
                    if (_userService.ApplicationSettings.ItemAddedAlertOn)
                    {
                        _beepService.ItemAddedBeep(false);
                    }

                    // Amount is the available amount when it lies strictly between 0 and 1,
                    // otherwise 1; for example, 0.5 gives 0.5 and 3 gives 1. The last two flags
                    // (marked, excisable) are false, which the marked-ingredient check above makes
                    // consistent.
                    var saleItem = new SaleItem(
                        Guid.NewGuid(),
                        product.Id,
                        product.Title,
                        priceForUnit.Value,
                        priceForUnit.Value,
                        DiscountType.Absolute,
                        0,
                        product.AmountForAddingToSale(product.AccountingUnit.BaseToUnitRatio, _currentSaleService.CurrentSale, components).Let(a => a > 0 && a < 1 ? a : 1),
                        product.AccountingUnit.Title,
                        product.AccountingUnit.BaseToUnitRatio,
                        components.ToArray(),
                        product.Barcodes,
                        product.Article,
                        false,
                        false,
                        false);

                    var saleTask = _currentSaleService.AddItemToSale(_currentSaleService.CurrentSale, saleItem);
                    ToastRequested.OnNext(new ToastRequestedArgs(CommonResources.element_added_to_report));

                    await saleTask;
                    return;
                }
            }

            // Reached when there is no price, an ingredient is marked, quick adding is off, or the
            // direct branch was skipped; priceForUnit may be null here.
            ShowItemRequested?.OnNext(new ShowItemRequestedArgs(product.Id,
                                product.AccountingUnit.Title, priceForUnit, product.AccountingUnit.BaseToUnitRatio, _accountContext,
                                null, components));
        }

        /// <summary>
        /// Observable subscriptions go into _startDisposable, while += handlers must mirror the -=
        /// list in StopCommand. The barcode handler is registered only after sorting, any initial
        /// sync and the first UpdateState and ReloadSale, so scans are processed against a prepared
        /// state. Being async void, callers cannot await its completion.
        /// </summary>
        public async void StartCommand()
        {
            _accountContext.LoggedIn.Subscribe(
                _ => { ClearSearchRequest.OnNext(EventArgs.Empty); }).AttachTo(_startDisposable);
            _fullSynchronizationByUserService.FullSyncByUserStarted += OnUpdateState;
            _fullSynchronizationByUserService.FullSyncByUserFinished += OnFullSyncByUserFinished;
            _priceList.PartSynchronized += OnUpdateState;
            _userService.CurrentDepartmentChanged += UserServiceOnCurrentDepartmentChanged;
            _currentSaleService.SaleChanged += CurrentSaleServiceOnCurrentSaleChanged;
            _userService.PhoneModePriceListViewChanged.Subscribe(
                UserServiceOnPriceListViewChanged).AttachTo(_startDisposable);
            _userService.TabletModePriceListViewChanged.Subscribe(UserServiceOnPriceListViewChanged).AttachTo(_startDisposable);
            _priceList.LocalBaseCleaned += PriceListOnLocalBaseCleaned;
            _priceList.SynchronizeFinished += PriceListOnSynchronizeFinished;
            _cydevelFiscalService.BarcodeScannerEnabledChanged += CydevelFiscalServiceOnBarcodeScannerEnabledChanged;
            _cydevelFiscalService.CheckPrintingEnabledChanged += CydevelFiscalServiceOnCheckPrintingEnabledChanged;
            _priceList.SynchronizationChanged.Subscribe(_ =>
            {
                UpdateState();
            }).AttachTo(_startDisposable);

            if (_transformedPriceListService.PriceListSortMode != _userService.ApplicationSettings.PriceListSortMode)
            {
                // The sort-mode setter runs on a pool thread via StartNew; awaiting it keeps the
                // later steps after the re-sort.
                await Task.Factory.StartNew(() => _transformedPriceListService.PriceListSortMode = _userService.ApplicationSettings.PriceListSortMode);
            }

            // The sync events subscribed above fire during this await, so the screen updates while
            // the first load runs.
            if (!_fullSynchronizationByUserService.FullSynchronizationByUserInProgress && !_priceList.IsSynchronized)
                await _fullSynchronizationByUserService.FullSynchronizationByUser();

            UpdateState();
            ReloadSale();

            // The priority orders this handler among the fiscal service's barcode handlers; the
            // Handled flag checked in the handler reflects that order.
            _cydevelFiscalService.AddBarcodeScannedHandler(CydevelFiscalServiceOnBarcodeScanned, FiscalBarcodeHandlerPriority.PriceList);
            await UpdatePrinterConnectionIfNeeded();
        }

        private void UserServiceOnPriceListViewChanged(object a)
        {
            OnPropertyChanged(nameof(PriceListViewMode));
        }

        /// <summary>
        /// Split-screen reads the tablet view setting, otherwise the phone one. Changes arrive
        /// through the two observables subscribed in StartCommand.
        /// </summary>
        public PriceListView PriceListViewMode
        {
            get
            {
                if (_appDeviceService.IsSplitScreenMode)
                {
                    return _userService.ApplicationSettings.TabletModePriceListView;
                }

                return _userService.ApplicationSettings.PhoneModePriceListView;
            }
        }

        /// <summary>
        /// Orientation can change split-screen mode, on which both the info bar and the view mode
        /// depend.
        /// </summary>
        public void ScreenOrientationChangedCommand()
        {
            ReloadSale();
            OnPropertyChanged(nameof(PriceListViewMode));
        }

        /// <summary>
        /// Not awaited; completion and errors are reported through OnFullSyncByUserFinished.
        /// </summary>
        public void RefreshCommand()
        {
            _fullSynchronizationByUserService.FullSynchronizationByUser();
        }

        /// <summary>
        /// Calls the fiscal service's UpdateScannerConnectionIfNeeded and reports a failure as a
        /// toast built from PrinterConnectionError and the error text.
        /// </summary>
        private async Task UpdatePrinterConnectionIfNeeded()
        {
            var result = await _cydevelFiscalService.UpdateScannerConnectionIfNeeded();
            if (result.Failure)
            {
                OnToastRequested(string.Format(FiscalResources.PrinterConnectionError, result.Error));
            }
        }

        /// <summary>
        /// Identical in body to UpdatePrinterConnectionIfNeeded; it is used when the scanner is
        /// switched on.
        /// </summary>
        private async Task UpdateScannerConnectionIfNeeded()
        {
            var result = await _cydevelFiscalService.UpdateScannerConnectionIfNeeded();
            if (result.Failure)
            {
                OnToastRequested(string.Format(FiscalResources.PrinterConnectionError, result.Error));
            }
        }

        /// <summary>
        /// Observable subscriptions are disposed first, then the search is cleared, then the
        /// barcode handler and every += handler from StartCommand are removed.
        /// </summary>
        public void StopCommand()
        {
            _startDisposable.Dispose();
            // не сдвигать
            ClearSearchRequest.OnNext(null);
            _cydevelFiscalService.RemoveBarcodeScannedHandler(CydevelFiscalServiceOnBarcodeScanned);
            _fullSynchronizationByUserService.FullSyncByUserStarted -= OnUpdateState;
            _fullSynchronizationByUserService.FullSyncByUserFinished -= OnFullSyncByUserFinished;
            _priceList.PartSynchronized -= OnUpdateState;
            _userService.CurrentDepartmentChanged -= UserServiceOnCurrentDepartmentChanged;
            _currentSaleService.SaleChanged -= CurrentSaleServiceOnCurrentSaleChanged;
            _priceList.LocalBaseCleaned -= PriceListOnLocalBaseCleaned;
            _priceList.SynchronizeFinished -= PriceListOnSynchronizeFinished;
            _cydevelFiscalService.BarcodeScannerEnabledChanged -= CydevelFiscalServiceOnBarcodeScannerEnabledChanged;
            _cydevelFiscalService.CheckPrintingEnabledChanged -= CydevelFiscalServiceOnCheckPrintingEnabledChanged;
        }

        /// <summary>
        /// Finishing a sync changes only the last synchronization time here, so only the title is
        /// refreshed.
        /// </summary>
        private void PriceListOnSynchronizeFinished(
            object sender, ResultEventArgs operationStatusArgs)
        {
            UpdateTitle();
        }

        private void PriceListOnLocalBaseCleaned(object sender, EventArgs eventArgs)
        {
            UpdateState();
        }

        /// <summary>
        /// State is recomputed before the toast or dialog, so the loading UI is gone when the
        /// result appears. A failure offers a repeat dialog whose tag makes OnConfirmDialogResult
        /// restart the sync on Confirm.
        /// </summary>
        private void OnFullSyncByUserFinished(object sender, ResultEventArgs operationStatusArgs)
        {
            UpdateState();

            if (operationStatusArgs.Result.Success)
            {
                OnToastRequested(CommonResources.toast_sync_completed);
            }
            else
            {
                OnRepeatActionDialogRequested(new RepeatActionDialogRequestedArgs(_byUserSyncErrorRepeatActionDialogTag,
                                              operationStatusArgs.Result.Error, true));
            }
        }

        /// <summary>
        /// Dispatches on the dialog tag; tags not listed fall through with no action. The Z-report
        /// branches show a dialog progress bar and clear it after the call, whatever the result,
        /// and report failures in a new confirm dialog.
        /// </summary>
        public async void OnConfirmDialogResult(string tag, ConfirmDialogButton confirmDialogButton)
        {
            switch (tag)
            {
                case _byUserSyncErrorRepeatActionDialogTag:
                    if (confirmDialogButton == ConfirmDialogButton.Confirm)
                    {
                        await _fullSynchronizationByUserService.FullSynchronizationByUser();
                    }
                    break;
                case _printZReportDialogTag:
                    ProgressBar = new ProgressBarInfo(FiscalResources.ReportZPrinting,
                                        ProgressBarInfo.ProgressBarType.Dialog);

                    // Confirm passes true and any other button passes false; the Z report is
                    // requested in both cases.
                    var closeShiftResult =
                        await _cydevelFiscalService.ReportZ(confirmDialogButton ==
                                                        ConfirmDialogButton.Confirm);
                    _logger.Log("Report-Z from PriceListTabHubViewModel");
                    if (closeShiftResult.Failure)
                    {
                        _logger.Log("Report-Z from PriceListTabHubViewModel FAILED");
                        ConfirmDialogRequested.OnNext(
                            new ConfirmDialogRequestedArgs(
                                "_cydevelFiscalService", closeShiftResult.Error));
                    }
                    else
                    {
                        _logger.Log("Report-Z from PriceListTabHubViewModel SUCCESS");
                    }

                    ProgressBar = null;
                    break;
                case _fiscalOverSessionDialogTag:
                    if (confirmDialogButton == ConfirmDialogButton.Confirm)
                    {
                        // When receipts print only on request, the user is first asked whether to
                        // print the Z receipt; that answer returns under _printZReportDialogTag.
                        // Otherwise the report is printed at once.
                        if (_userService.IsPrintingByRequest())
                        {
                            ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_printZReportDialogTag, CommonResources.need_print_z_receipt, null,
                                                                                         CommonResources.need_print_receipt_yes,
                                                                                         CommonResources.need_print_receipt_no));
                        }
                        else
                        {
                            ProgressBar = new ProgressBarInfo(FiscalResources.ReportZPrinting,
                                                ProgressBarInfo.ProgressBarType.Dialog);

                            var reportZResult =
                                await _cydevelFiscalService.ReportZ(true);
                            _logger.Log("Report-Z from PriceListTabHubViewModel");
                            if (reportZResult.Failure)
                            {
                                _logger.Log("Report-Z from PriceListTabHubViewModel FAILED");
                                ConfirmDialogRequested.OnNext(
                                    new ConfirmDialogRequestedArgs(
                                        "_cydevelFiscalService", reportZResult.Error));
                            }
                            else
                            {
                                _logger.Log("Report-Z from PriceListTabHubViewModel SUCCESS");
                            }

                            ProgressBar = null;
                        }
                    }
                    break;
                case _scannerEmptyPriceMessageDialogTag:
                    break;
            }
        }

        /// <summary>
        /// FindIndex returns -1 when the saved mode is not in the list, in which case no entry is
        /// pre-checked in the dialog.
        /// </summary>
        public void OnSortClick()
        {
            var priceListSortMode = _userService.ApplicationSettings.PriceListSortMode;
            var checkedItem = _priceListSortModeRadioItems
                .FindIndex(t => t.Item == priceListSortMode);

            OnSingleChoiseRequested(new SingleChoiseRequestedArgs(_sortSigleChoiseTag, _priceListSortModeRadioItems.Select(t => t.ItemTitle).ToArray(), checkedItem));
        }

        /// <summary>
        /// The finally block clears the progress bar on every return path. The awaits use
        /// ConfigureAwait(false), so later OnNext calls and the finally block may run on a pool
        /// thread.
        /// </summary>
        public async void OnPrintClick()
        {
            try
            {
                ProgressBar = new ProgressBarInfo(FiscalResources.CheckPrinting,
                    ProgressBarInfo.ProgressBarType.Dialog);

                // Evotor devices are refused before any printing starts.
                if (_appDeviceService.DeviceType == DeviceType.Evotor)
                {
                    ConfirmDialogRequested.OnNext(
                        new ConfirmDialogRequestedArgs("Evotor", FiscalResources.NotAvailableOnEvotor));
                    return;
                }

                if (_cydevelFiscalService.CheckPrintingEnabled)
                {
                    //исключаем из печати пустые позиции и услуги
                    var allProducts = new ListDataWrapper<Product>(_priceList)
                        .Where(t => t.Amount(t.UnitForPriceListScreen.BaseToUnitRatio) != 0 && !t.IsService && !t.IsComposite).ToList();

                    //сортируем вначале положительные, а потом отрицательные.
                    var positiveProductList = allProducts
                        .Where(t => t.Amount(1) > 0).OrderBy(x => x.Title);

                    // Sorting uses the sign of the amount in the base unit (ratio 1), while the
                    // filter above uses the price-list screen unit.
                    var negativeProductList = allProducts
                        .Where(t => t.Amount(1) < 0).OrderBy(x => x.Title);

                    var products = new List<Product>(positiveProductList);
                    products.AddRange(negativeProductList);

                    // Only the first printed product's result is checked for an over-session
                    // state, since one over-long session affects every later print.
                    bool overSessionChecked = false;
                    foreach (var product in products)
                    {
                        var result = await _cydevelFiscalService.PrintProductInfo(product).ConfigureAwait(false);
                        if (!result.Success)
                        {
                            ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs("result", result.Error));
                            return;
                        }

                        if (!overSessionChecked)
                        {
                            overSessionChecked = true;
                            if (result.Value == PrintCheckResult.OverSession)
                            {
                                ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(
                                                                  _fiscalOverSessionDialogTag,
                                                                  FiscalResources.OverSessionDialogText, null, CommonResources.common_yes_yes,
                                                                  CommonResources.common_no_no));
                                return;
                            }
                        }
                    }

                    // "G" formats the current local time as a general date and long time in the
                    // current culture.
                    var dateResult = await _cydevelFiscalService.PrintParameterWithValue(CommonResources.time, $"{DateTime.Now:G}")
                        .ConfigureAwait(false);

                    if (!dateResult.Success)
                    {
                        ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs("dateResult", dateResult.Error));
                        return;
                    }

                    // This repeats the over-session check for the time line, which is the first
                    // print when the product list is empty and the loop printed nothing.
                    if (dateResult.Value == PrintCheckResult.OverSession)
                    {
                        ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(
                                                          _fiscalOverSessionDialogTag,
                                                          FiscalResources.OverSessionDialogText, null, CommonResources.common_yes_yes,
                                                          CommonResources.common_no_no));
                        return;
                    }

                    // Five line breaks are sent as slip text before the cut; the results of these
                    // two calls are not checked.
                    await _cydevelFiscalService.PrintPaymentSlip("\n\n\n\n\n").ConfigureAwait(false);
                    await _cydevelFiscalService.CutCheck().ConfigureAwait(false);
                }
                else
                {
                    ConfirmDialogRequested.OnNext(
                        new ConfirmDialogRequestedArgs("CheckPrintingEnabled",
                                                       FiscalResources.printing_disabled_error));
                }
            }
            finally
            {
                ProgressBar = null;
            }
        }

        public void HideSelectedElementsCommand()
        {
            HideSelectedElementsRequest.OnNext(null);
        }

        public void UnHideSelectedElementsCommand()
        {
            ShowSelectedElementsRequest.OnNext(null);
        }

        public void CancelSelectionCommand()
        {
            SelectionModeEnabledRequest.OnNext(false);
        }

        /// <summary>
        /// Restores the mode saved by OnCategoriesOrderModeClick into the tablet or phone setting,
        /// chosen by the current split-screen state.
        /// </summary>
        public void CancelCategoriesOrderModeCommand()
        {
            CategoriesOrderModeEnabledRequest.OnNext(false);

            if (_appDeviceService.IsSplitScreenMode)
            {
                _userService.SetTabletModePriceListView(_savedMode);
            }
            else
            {
                _userService.SetPhoneModePriceListView(_savedMode);
            }
        }

        public void OnSelectionModeClick()
        {
            SelectionModeEnabledRequest.OnNext(true);
        }

        /// <summary>
        /// Serializes only _savedMode; RestoreData ignores blank input and keeps the current value.
        /// </summary>
        public string SaveData()
        {
            return _savedMode.JsonSerialize();
        }

        public void RestoreData(string data)
        {
            if (string.IsNullOrWhiteSpace(data))
                return;

            _savedMode = data.JsonDeserialize<PriceListView>();
        }

        public void OnCategoriesOrderModeClick()
        {
            // Category ordering requires grouping by category.
            if (_userService.PartnerSettings.ProductsGroupByMode != Database.TenantDatabase.Entities.ProductsGroupByMode.ByCategory)
            {
                ToastRequested.OnNext(
                    new ToastRequestedArgs(CommonResources.error_enable_categories_mode));
                return;
            }

            // Saved before List view is forced, so CancelCategoriesOrderModeCommand can restore
            // the user's previous view.
            _savedMode = PriceListViewMode;

            if (PriceListViewMode != PriceListView.List)
            {
                if (_appDeviceService.IsSplitScreenMode)
                {
                    _userService.SetTabletModePriceListView(PriceListView.List);
                }
                else
                {
                    _userService.SetPhoneModePriceListView(PriceListView.List);
                }
            }

            CategoriesOrderModeEnabledRequest.OnNext(true);
        }

        /// <summary>
        /// which indexes _priceListSortModeRadioItems; an out-of-range value throws. The re-sort
        /// runs on a pool thread before the setting is stored. Any other tag throws, and in an
        /// async void method that exception does not reach the caller.
        /// </summary>
        public async void OnSingleChoiseResult(string tag, int which)
        {
            if (tag == _sortSigleChoiseTag)
            {
                await Task.Factory.StartNew(() => _transformedPriceListService.PriceListSortMode = _priceListSortModeRadioItems[which].Item);
                _userService.SetPriceListSortMode(_priceListSortModeRadioItems[which].Item);
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(tag));
            }
        }

        /// <summary>
        /// A department change can alter subzero-sale rules and the synchronized data, so both the
        /// screen state and the sale info bar are recomputed.
        /// </summary>
        private void UserServiceOnCurrentDepartmentChanged(object sender, AccountContext eventArgs)
        {
            UpdateState();
            ReloadSale();
        }

        /// <summary>
        /// Ignores taps while the sale dialog is already open; Inactive is set before the request
        /// and reset by SaleDialogClose.
        /// </summary>
        public void OnSaleBarClick()
        {
            if (Inactive)
            {
                return;
            }

            Inactive = true;
            Sale.Domain.Sale currentSale = _currentSaleService.CurrentSale;
            SaleOpeningRequested.OnNext(new SaleOpenningRequestedArgs(currentSale, _accountContext));
        }
    }
}
