/*
 * Runs a stocktaking screen. It shows the price list narrowed by search and category, and it adds
 * counted products to the current stocktake from taps, long presses or hardware barcode scans. It
 * can also cancel the stocktake or close the screen. The view calls the public *Command methods,
 * and it listens to the ViewRequest properties, which carry toasts, dialogs, item editors and
 * scanner launches back to it. StartCommand attaches handlers to the stocktake, user, fiscal and
 * price list services, and StopCommand detaches them, so the two are meant to be called as a pair.
 * Init must run before any search text reaches the tab's query. Most events end in a small set of
 * Apply methods that recompute bound properties from the services, and the Inactive flag stops a
 * second item dialog or added-items list from opening until ItemClosedCommand clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Database.TenantDatabase.Entities;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Fiscal;
using static Cydevel.Core.Features.Fiscal.Barcode;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.PriceList.ViewModels;
using Cydevel.Core.Features.PriceList.ViewModels.Common;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

namespace  Cydevel.Core.Features.Stocktake
{
    public sealed class StocktakeStoreViewModel : NotifyObject
    {
        /// <summary>
        /// These tags tell the result commands which dialog an answer belongs to. Both
        /// ConfirmDialogResultCommand overloads switch on the cancel and already-canceled tags, and
        /// SingleChoiseResultCommand accepts only the sort tag, so each tag must stay distinct.
        /// </summary>
        private const string _cancelStocktakeConfirmDialogTag = "_cancelStocktakeConfirmDialogTag";
        private const string _stocktakingAlreadyCanceledDialogTag = "_stocktakingAlreadyCanceledDialogTag";
        private const string _whenUserDenyCameraPermissinDialogTag = "_whenUserDenyCameraPermissinDialogTag";
        private const string _sortSigleChoiseTag = "_sortSigleChoiseTag";

        public enum PriceListDisplayMode
        {
            Tiles = 0,
            Grid = 1
        }

        /// <summary>
        /// These requests go outward to the view. The view subscribes to them, and calling OnNext
        /// here is how this class asks for a toast, a dialog or another screen.
        /// </summary>
        public ViewRequest<ToastRequestedArgs> ToastRequested { get; } = new ViewRequest<ToastRequestedArgs>();
        public ViewRequest<SingleChoiseRequestedArgs> SingleChoiseRequested { get; } =
            new ViewRequest<SingleChoiseRequestedArgs>();
        public ViewRequest<ShowItemRequestedArgs> ShowItemRequested { get; } =
            new ViewRequest<ShowItemRequestedArgs>();
        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequested { get; } =
            new ViewRequest<ConfirmDialogRequestedArgs>();
        /// <summary>
        /// Carries the current stocktake, so the scanner screen receives the stocktake it adds to.
        /// </summary>
        public ViewRequest<Api.Cydevel.Data.Stocktake> ScannerRequested { get; } = new ViewRequest<Api.Cydevel.Data.Stocktake>();
        public ViewRequest ShowAddedItemsRequested { get; } = new ViewRequest();
        public ViewRequest ShowCameraPermissionDialogRequested { get; } = new ViewRequest();
        public ViewRequest<CheckPermissionRequestedResult> CheckPermissionRequested { get; } =
            new ViewRequest<CheckPermissionRequestedResult>();
        public ViewRequest ScrollToTopRequest { get; } = new ViewRequest();
        /// <summary>
        /// Raised when one scanned barcode matches several countable products. The view lets the
        /// user pick one and then calls ProductByBarcodeSelectedCommand with that product and the
        /// original barcode args.
        /// </summary>
        public ViewRequest<(Product[] Products, BarcodeArgs BarcodeArgs)> ProductsByBarcodeSelectionRequest { get; } =
            new ViewRequest<(Product[] Products, BarcodeArgs BarcodeArgs)>();

        private readonly IBeepService _beepService;
        private readonly Login.AccountContext _accountContext;
        private readonly IStocktakeService _stocktakeService;
        private readonly ITransformedPriceListService _transformedPriceListService;
        private readonly IPriceList _priceList;
        private readonly ICydevelFiscalService _cydevelFiscalService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IAppDeviceService _appDeviceService;
        private readonly IUserService _userService;
        private Maybe<ProgressBarInfo> _progressBar;
        private bool _searchButtonVisible;
        private bool _scannerButtonVisible;
        private bool _orderButtonVisible;
        private bool _listViewModeButtonVisible;
        private bool _barcodeScannerToogleVisible;
        private Maybe<InfoViewData> _infoView;
        private bool _infoViewVisibility;
        private string _barcodeScannerToogleText;
        private string _scannerButtonText;
        private string _searchButtonText;
        private string _orderButtonText;
        private ISearcher _searcher;
        private PriceListView _priceListViewMode;
        private bool _upButtonVisibility;
        private string _categoryTitle;
        private bool _categoryTitleVisibility;
        private bool _isClosed;
        private bool _inactive;
        /// <summary>
        /// Holds the two observable subscriptions made in StartCommand, so that StopCommand can end
        /// both with a single Dispose call.
        /// </summary>
        private readonly Disposable _startDisposable = new Disposable();
        private ProductsViewMode _productsViewMode;
        /// <summary>
        /// OrderButtonClickedCommand fills this list and SingleChoiseResultCommand reads it. The
        /// chosen index is mapped back to a sort mode through this same list, so the two must see
        /// the same contents.
        /// </summary>
        private List<RadioItem<StocktakePriceListSortMode>> _priceListSortModeRadioItems;
        private Maybe<ExplanatoryInfo> _explanatory;
        private IAppThemeService _themeService;

        public StocktakeStoreViewModel(Login.AccountContext accountContext,
            IStocktakeService stocktakeService,
            ITransformedPriceListService transformedPriceListService,
            IPriceList priceList,
            ICydevelFiscalService cydevelFiscalService,
            IAnalyticsService analyticsService,
            IAppDeviceService appDeviceService,
            IUserService userService,
            IBeepService beepService,
            IAppThemeService themeService)
        {
            _stocktakeService = stocktakeService ?? throw new ArgumentNullException(nameof(stocktakeService));
            _transformedPriceListService = transformedPriceListService ??
                throw new ArgumentNullException(nameof(transformedPriceListService));
            _priceList = priceList ?? throw new ArgumentNullException(nameof(priceList));
            _cydevelFiscalService = cydevelFiscalService ?? throw new ArgumentNullException(nameof(cydevelFiscalService));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _appDeviceService = appDeviceService ?? throw new ArgumentNullException(nameof(appDeviceService));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _accountContext = accountContext ??
                throw new ArgumentNullException(nameof(accountContext));
            _themeService = themeService ?? throw new ArgumentNullException(nameof(themeService));
            _beepService = beepService;
            // Sets the default captions and visibility. The scanner toggle caption and its
            // visibility come from the fiscal service's current state, and StartCommand recomputes
            // both once its event handlers are attached.
            SearchButtonText = CommonResources.price_menu_search;
            ScannerButtonText = CommonResources.price_menu_scanner;
            OrderButtonText = CommonResources.price_menu_sort;
            BarcodeScannerToogleText = CommonResources.price_menu_scanner;
            SearchButtonVisible = true;
            ScannerButtonVisible = true;
            OrderButtonVisible = true;
            ListViewModeButtonVisible = true;
            ApplyBarcodeScannerEnabled();
            ApplyBarcodeScannerToggleVisible();
        }

        /// <summary>
        /// This is the live list the view binds to. It comes from the stocktaking tab and is
        /// already narrowed by the tab's search query.
        /// </summary>
        public IListData<IFolderElement> PriceListElements => _transformedPriceListService
            .StocktakingTab.ProductsFilteredBySearch;

        public string SearchQuery => _transformedPriceListService.StocktakingTab.SearchQuery;

        /// <summary>
        /// Folders are offered only while the search query is null, empty or whitespace. During a
        /// search an empty list is returned, so only the matching products are shown.
        /// </summary>
        public IListData<IFolder> Categories => string.IsNullOrWhiteSpace(SearchQuery)
            ? _transformedPriceListService.StocktakingTab.ProductsGroupBy.Folders
            : new NullListData<IFolder>();

        public ProductsViewMode ProductsViewMode
        {
            get => _productsViewMode;
            private set => Set(ref _productsViewMode, value);
        }

        public string PrimaryColor => _themeService.SelectedTheme.PrimaryColor;
        public string PrimaryColorDark => _themeService.SelectedTheme.PrimaryColorDark;

        public Maybe<ExplanatoryInfo> Explanatory
        {
            get => _explanatory;
            private set => Set(ref _explanatory, value);
        }

        public bool CategoryTitleVisibility
        {
            get => _categoryTitleVisibility;
            set => Set(ref _categoryTitleVisibility, value);
        }

        public string CategoryTitle
        {
            get => _categoryTitle;
            set => Set(ref _categoryTitle, value);
        }

        public bool UpButtonVisibilty
        {
            get => _upButtonVisibility;
            set => Set(ref _upButtonVisibility, value);
        }

        public PriceListView PriceListViewMode
        {
            get => _priceListViewMode;
            private set => Set(ref _priceListViewMode, value);
        }

        public int ThumbnailItemsCount
        {
            get
            {
                // An explicit user setting wins and is returned as the enum's numeric value. Only
                // Auto falls through to the device-based choice below.
                if (_userService.ApplicationSettings.ThumbnailItemsCount != Database.ApplicationDatabase.Entities.ThumbnailItemsCount.Auto)
                    return (int)_userService.ApplicationSettings.ThumbnailItemsCount;

                // In split-screen landscape, a big tablet gets 7 columns when the area width is
                // not Medium and 5 when it is Medium. Other devices in the same case get 5 and 4.
                if (_appDeviceService.IsSplitScreenMode && _appDeviceService.IsLandscapeOrientation)
                {
                    if (_userService.ApplicationSettings.PriceListAreaWidth != PriceListAreaWidth.Medium)
                    {
                        return _appDeviceService.DeviceSize != DeviceSize.BigTablet
                            ? 5
                            : 7;
                    }

                    return _appDeviceService.DeviceSize != DeviceSize.BigTablet
                        ? 4
                        : 5;
                }

                // Outside split-screen landscape, big tablets in portrait use 3 columns and small
                // or phone-small tablets in portrait use 4. Every other case, including any
                // landscape layout, falls back to 3.
                if (_appDeviceService.DeviceSize == DeviceSize.BigTablet && !_appDeviceService.IsLandscapeOrientation)
                    return 3;

                if ((_appDeviceService.DeviceSize == DeviceSize.SmallTablet ||
                    _appDeviceService.DeviceSize == DeviceSize.PhoneSmallTablet) &&
                    !_appDeviceService.IsLandscapeOrientation)
                {
                    return 4;
                }

                return 3;
            }
        }

        public bool InfoViewVisibility
        {
            get => _infoViewVisibility;
            set => Set(ref _infoViewVisibility, value);
        }

        public Maybe<ProgressBarInfo> ProgressBar
        {
            get => _progressBar;
            private set => Set(ref _progressBar, value);
        }

        public bool SearchButtonVisible
        {
            get => _searchButtonVisible;
            private set => Set(ref _searchButtonVisible, value);
        }

        public bool ScannerButtonVisible
        {
            // The stored flag is combined with the camera check each time it is read, so the
            // button stays hidden on a device without a camera whatever value was set.
            get => _scannerButtonVisible && _appDeviceService.HasCamera;
            private set => Set(ref _scannerButtonVisible, value);
        }

        public bool OrderButtonVisible
        {
            get => _orderButtonVisible;
            private set => Set(ref _orderButtonVisible, value);
        }

        public bool ListViewModeButtonVisible
        {
            get => _listViewModeButtonVisible;
            private set => Set(ref _listViewModeButtonVisible, value);
        }

        public bool BarcodeScannerToogleVisible
        {
            get => _barcodeScannerToogleVisible;
            private set => Set(ref _barcodeScannerToogleVisible, value);
        }

        public string BarcodeScannerToogleText
        {
            get => _barcodeScannerToogleText;
            private set => Set(ref _barcodeScannerToogleText, value);
        }

        public string ScannerButtonText
        {
            get => _scannerButtonText;
            private set => Set(ref _scannerButtonText, value);
        }

        public string SearchButtonText
        {
            get => _searchButtonText;
            private set => Set(ref _searchButtonText, value);
        }

        public string OrderButtonText
        {
            get => _orderButtonText;
            private set => Set(ref _orderButtonText, value);
        }

        public Maybe<InfoViewData> InfoView
        {
            get => _infoView;
            private set => Set(ref _infoView, value);
        }

        public bool IsClosed
        {
            get => _isClosed;
            private set => Set(ref _isClosed, value);
        }

        public bool Inactive
        {
            get => _inactive;
            private set => Set(ref _inactive, value);
        }

        /// <summary>
        /// Stores the searcher and links its search event to the stocktaking tab's query. The
        /// handler is attached here rather than in StartCommand, so StopCommand does not remove it.
        /// After a search the category and view mode are reapplied, because a non-empty query hides
        /// the folders and on Windows can switch the view to the plain list.
        /// </summary>
        public void Init(ISearcher searcher)
        {
            _searcher = searcher;
            _searcher.SearchCalled += (sender, args) =>
            {
                _transformedPriceListService.StocktakingTab.SearchQuery = args.Query;
                ApplyCategory();
                ApplyPriceListView();
            };
        }

        private void PriceProductListFilteredBySearchOnFiltered(object sender, EventArgs e)
        {
            ApplyExplanatory();
        }

        /// <summary>
        /// On Windows, with text search toggled on and a non-empty query, results are forced into a
        /// list without images. Otherwise the view mode comes from the settings: split screen reads
        /// the tablet setting and a single pane reads the phone setting.
        /// </summary>
        private void ApplyPriceListView()
        {
            if (_appDeviceService.Platform == Platform.Windows &&
                _userService.ApplicationSettings.ToggleTextSearchOn &&
                SearchQuery != null && SearchQuery.Any())
            {
                PriceListViewMode = PriceListView.List;
                ProductsViewMode = ProductsViewMode.WithoutImages;
            }
            else
            {
                PriceListViewMode = _appDeviceService.IsSplitScreenMode
                    ? _userService.ApplicationSettings.TabletModePriceListView
                    : _userService.ApplicationSettings.PhoneModePriceListView;

                ProductsViewMode = _userService.ApplicationSettings.ProductsViewMode;
            }
        }

        /// <summary>
        /// All handlers are attached first and the Apply calls run after them, so the state shown
        /// is read once the events are already wired. Each handler attached here has a matching
        /// removal in StopCommand.
        /// </summary>
        public async void StartCommand()
        {
            // The item-count badge is shown only when the screen is not in split-screen mode.
            InfoViewVisibility = !_appDeviceService.IsSplitScreenMode;
            ApplyInfoView();
            _transformedPriceListService.StocktakingTab.ProductsGroupBy.Folders.CollectionChanged +=
                FoldersOnCollectionChanged;
            PriceListElements.CollectionChanged += PriceListElementsOnCollectionChanged;
            _stocktakeService.StocktakeChanged += StocktakeServiceOnStocktakeChanged;
            _userService.CurrentDepartmentChanged += UserServiceOnCurrentDepartmentChanged;
            // The barcode handler is registered with the stocktaking priority. The handler itself
            // skips any scan whose args are already marked Handled.
            _cydevelFiscalService.AddBarcodeScannedHandler(
                CydevelFiscalServiceOnBarcodeScanned,
                FiscalBarcodeHandlerPriority.Stocktaking);

            _cydevelFiscalService.BarcodeScannerEnabledChanged +=
                CydevelFiscalServiceOnBarcodeScannerEnabledChanged;

            _cydevelFiscalService.CheckPrintingEnabledChanged +=
                CydevelFiscalServiceOnCheckPrintingEnabledChanged;

            _userService.PhoneModePriceListViewChanged
                .Subscribe(UserServiceOnPriceListViewChanged).AttachTo(_startDisposable);

            _userService.TabletModePriceListViewChanged
                .Subscribe(UserServiceOnPriceListViewChanged).AttachTo(_startDisposable);

            _priceList.SynchronizeFinished += PriceListOnSynchronizeFinished;

            _transformedPriceListService.StocktakingTab.ProductsFilteredBySearchFiltered +=
                PriceProductListFilteredBySearchOnFiltered;

            ApplyBarcodeScannerEnabled();
            ApplyBarcodeScannerToggleVisible();
            ApplyPriceListView();
            ApplyCategory();
            ApplyExplanatory();

            // In demo mode no scanner connection is attempted. Otherwise a failed connection
            // produces only a toast with the error text, and the screen stays usable.
            if (!_accountContext.IsDemoMode)
            {
                Result fiscalConnectionResult = await _cydevelFiscalService.UpdateScannerConnectionIfNeeded();

                if (fiscalConnectionResult.Failure)
                {
                    ToastRequested.OnNext(new ToastRequestedArgs(
                        string.Format(
                            FiscalResources.PrinterConnectionError,
                            fiscalConnectionResult.Error)));
                }
            }
        }

        private void ApplyInfoView()
        {
            // The badge text is the number of items in the current stocktake, for example "12" for
            // twelve entries. It is refreshed on every StocktakeChanged event.
            IReadOnlyList<StocktakeItem> stocktakeItems = _stocktakeService.CurrentStocktakeItems.GetList();

            InfoView = new InfoViewData(string.Format("{0}", stocktakeItems.Count), null);
        }

        private void PriceListElementsOnCollectionChanged(object sender, EventArgs e)
        {
            ApplyExplanatory();
        }

        private void PriceListOnSynchronizeFinished(object sender, ResultEventArgs e)
        {
            ApplyExplanatory();
        }

        private void UserServiceOnPriceListViewChanged(object a)
        {
            ApplyPriceListView();
        }

        /// <summary>
        /// Undoes StartCommand's subscriptions, then clears the search query so that the next visit
        /// starts unfiltered.
        /// </summary>
        public void StopCommand()
        {
            _startDisposable.Dispose();
            _transformedPriceListService.StocktakingTab.ProductsGroupBy.Folders.CollectionChanged -=
                FoldersOnCollectionChanged;
            PriceListElements.CollectionChanged -= PriceListElementsOnCollectionChanged;
            _stocktakeService.StocktakeChanged -= StocktakeServiceOnStocktakeChanged;
            _userService.CurrentDepartmentChanged -= UserServiceOnCurrentDepartmentChanged;

            _cydevelFiscalService.RemoveBarcodeScannedHandler(CydevelFiscalServiceOnBarcodeScanned);

            _cydevelFiscalService.BarcodeScannerEnabledChanged -=
                CydevelFiscalServiceOnBarcodeScannerEnabledChanged;

            _cydevelFiscalService.CheckPrintingEnabledChanged -=
                CydevelFiscalServiceOnCheckPrintingEnabledChanged;

            _priceList.SynchronizeFinished -= PriceListOnSynchronizeFinished;

            _transformedPriceListService.StocktakingTab.ProductsFilteredBySearchFiltered -=
                PriceProductListFilteredBySearchOnFiltered;

            _transformedPriceListService.StocktakingTab.SearchQuery = string.Empty;
        }

        private void FoldersOnCollectionChanged(object sender, EventArgs e)
        {
            ApplyCategory();
        }

        /// <summary>
        /// Handles a hardware scan. It looks the barcode up in the price list, keeps only countable
        /// products, then shows a toast, asks the user to choose, or adds the product, depending on
        /// how many products match.
        /// </summary>
        private void CydevelFiscalServiceOnBarcodeScanned(object sender, BarcodeArgs barcodeScannedArgs)
        {

            if (barcodeScannedArgs.Handled)
                return;

            Product[] productsFilteredByBarcode = _priceList.GetPriceListItemsByBarcode(barcodeScannedArgs.Barcode, false);

            // Services and composite products are filtered out, so a barcode that matches only
            // those counts as not found. The null-conditional keeps a null lookup result from
            // throwing.
            Product[] products = productsFilteredByBarcode?
                .Where(t => !t.IsService && !t.IsComposite)
                .ToArray();

            // Analytics records whether the scan matched at least one countable product.
            _analyticsService.ScanningPriceListItemBarcode(products != null && products.Length > 0);

            if (products == null || products.Length == 0)
            {
                ToastRequested.OnNext(new ToastRequestedArgs(StocktakeResources.stocktaking_scanner_item_with_barcode_not_found));

                return;
            }

            // Several matches go to the view so the user can choose. Exactly one match goes
            // straight to ProductByBarcodeSelectedCommand.
            if (products.Length > 1)
            {
                ProductsByBarcodeSelectionRequest.OnNext((products, barcodeScannedArgs));

                return;
            }

            ProductByBarcodeSelectedCommand(products[0], barcodeScannedArgs);
        }

        /// <summary>
        /// Reached from a scan with a single match, or from the view after the user picks from
        /// several matches.
        /// </summary>
        public void ProductByBarcodeSelectedCommand(Product priceListItem, BarcodeArgs barcodeScannedArgs)
        {
            decimal? priceListItemPriceForAccountingUnit = priceListItem.TryGetPriceForUnit(priceListItem.AccountingUnit);

            // The product is added at once only when it is not weighted or the scale is off, and
            // also the screen is in split-screen mode or fast phone adding is on. In every other
            // case the item dialog opens.
            if (!priceListItem.IsWeighted || !_userService.ApplicationSettings.ScaleOn)
            {
                if (_appDeviceService.IsSplitScreenMode || _userService.ApplicationSettings.FastPhoneItemAdding)
                {
                    if (_userService.ApplicationSettings.ItemAddedAlertOn)
                    {
                        _beepService.ItemAddedBeep(false);
                    }

                    // A weight barcode supplies the quantity, so a scanned weight of 0.350 adds
                    // 0.350. Any other barcode adds one unit.
                    _stocktakeService.AddStocktakeItem(priceListItem.Id, (barcodeScannedArgs.Barcode as Weight)?.Amount ?? decimal.One);
                    ToastRequested.OnNext(new ToastRequestedArgs(StocktakeResources.stocktaking_item_added));

                    return;
                }
            }

            // This opening of the item dialog neither checks nor sets Inactive. The weight from a
            // weight barcode, or null for other barcodes, is passed to the dialog.
            ShowItemRequested.OnNext(
                new ShowItemRequestedArgs(
                    priceListItem.Id,
                    priceListItem.AccountingUnit.Title,
                    priceListItemPriceForAccountingUnit,
                    priceListItem.AccountingUnit.BaseToUnitRatio,
                    _accountContext,
                    (barcodeScannedArgs.Barcode as Weight)?.Amount));
        }

        private void CydevelFiscalServiceOnCheckPrintingEnabledChanged(object sender, EventArgs eventArgs)
        {
            ApplyBarcodeScannerToggleVisible();
        }

        private void CydevelFiscalServiceOnBarcodeScannerEnabledChanged(object sender, EventArgs eventArgs)
        {
            ApplyBarcodeScannerEnabled();
        }

        /// <summary>
        /// The toggle is visible only while check printing is enabled. Its caption is set
        /// separately, from the scanner-enabled state, in ApplyBarcodeScannerEnabled.
        /// </summary>
        private void ApplyBarcodeScannerToggleVisible()
        {
            BarcodeScannerToogleVisible = _cydevelFiscalService.CheckPrintingEnabled;
        }

        private void ApplyBarcodeScannerEnabled()
        {
            BarcodeScannerToogleText = _cydevelFiscalService.BarcodeScannerEnabled
                ? FiscalResources.DisableBarcodeScanner
                : FiscalResources.EnableBarcodeScanner;
        }

        /// <summary>
        /// In this overload, a Negative answer to the cancel question only closes the screen, and
        /// any other button cancels the stocktake. For the failed-cancel dialog, only Negative
        /// closes the screen, and any other answer leaves it open.
        /// </summary>
        public async void ConfirmDialogResultCommand(string tag, ConfirmDialogButton confirmDialogButton)
        {
            switch (tag)
            {
                // The guarded case must come before the bare tag case, because the bare case
                // matches every answer to the cancel question.
                case _cancelStocktakeConfirmDialogTag
                    when confirmDialogButton == ConfirmDialogButton.Negative:
                    IsClosed = true;
                    break;

                case _cancelStocktakeConfirmDialogTag:
                    await CancelStocktake();
                    break;

                case _stocktakingAlreadyCanceledDialogTag:
                    if (confirmDialogButton == ConfirmDialogButton.Negative)
                        IsClosed = true;
                    break;
            }
        }

        public void PriceListItemLongClickCommand(PriceElementClickedEventArgs args)
        {
            // On Windows in split-screen mode a long press behaves like a normal click, which may
            // add the product at once.
            if (_appDeviceService.Platform == Platform.Windows && _appDeviceService.IsSplitScreenMode)
            {
                PriceListItemClickCommand(args.FolderElement.Id);
                return;
            }

            if (Inactive)
                return;

            // Elements that are not products are ignored.
            if (args.FolderElement is not Product priceListItem)
                return;

            // Inactive is set only when the item dialog opens, so ItemClosedCommand clears it.
            Inactive = true;

            // A long press always opens the item dialog with no preset quantity and never adds the
            // product directly, whatever the settings.
            ShowItemRequested.OnNext(
                new ShowItemRequestedArgs(
                    args.FolderElement.Id,
                    priceListItem.AccountingUnit.Title,
                    priceListItem.TryGetPriceForUnit(priceListItem.AccountingUnit),
                    priceListItem.AccountingUnit.BaseToUnitRatio,
                    _accountContext,
                    null));
        }

        public void PriceListItemClickCommand(Guid id)
        {
            // The product is looked up by id among the currently listed elements only. An id that
            // is not in the filtered list does nothing.
            Product? priceListItem = PriceListElements.OfType<Product>().FirstOrDefault(t => t.Id == id);

            if (priceListItem == null)
                return;

            decimal? priceListItemPriceForAccountingUnit = priceListItem
                .TryGetPriceForUnit(priceListItem.AccountingUnit);

            // Only a non-weighted product can be added at once, with a quantity of one. A weighted
            // product always goes to the item dialog on this path, and the scale setting is not
            // consulted here.
            if (!priceListItem.IsWeighted)
            {
                if (_appDeviceService.IsSplitScreenMode || _userService.ApplicationSettings.FastPhoneItemAdding)
                {
                    if (_userService.ApplicationSettings.ItemAddedAlertOn)
                    {
                        _beepService.ItemAddedBeep(false);
                    }

                    _stocktakeService.AddStocktakeItem(priceListItem.Id, decimal.One);
                    ToastRequested.OnNext(new ToastRequestedArgs(StocktakeResources.stocktaking_item_added));

                    return;
                }
            }

            // The Inactive guard comes after the direct-add branch, so fast adding still works
            // while a dialog is open. Only a second dialog is blocked.
            if (Inactive)
                return;

            Inactive = true;
            ShowItemRequested.OnNext(
                new ShowItemRequestedArgs(
                    priceListItem.Id,
                    priceListItem.AccountingUnit.Title,
                    priceListItemPriceForAccountingUnit,
                    priceListItem.AccountingUnit.BaseToUnitRatio,
                    _accountContext,
                    null));
        }

        /// <summary>
        /// The view calls this when the item dialog or the added-items list closes. It re-enables
        /// the click, long-press and info-view paths that check Inactive.
        /// </summary>
        public void ItemClosedCommand()
        {
            Inactive = false;
        }

        /// <summary>
        /// An empty stocktake is cancelled without asking. When it has items, the confirmation
        /// dialog is shown and its answer comes back through ConfirmDialogResultCommand.
        /// </summary>
        public async void CancelStocktakeCommand()
        {
            if (_stocktakeService.CurrentStocktakeItems.Count == 0)
            {
                await CancelStocktake();
                return;
            }

            ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(
                _cancelStocktakeConfirmDialogTag,
                StocktakeResources.stocktaking_exit_question,
                cancelText: CommonResources.common_yes_yes,
                confirmText: CommonResources.common_remove,
                isPositiveButtonDangerous: true));
        }

        private void StocktakeServiceOnStocktakeChanged(object sender, StocktakeChangedArgs stocktakeChangedArgs)
        {
            ApplyInfoView();
        }

        private void UserServiceOnCurrentDepartmentChanged(object sender, AccountContext eventArgs)
        {
            // Any change of the current department closes the screen.
            IsClosed = true;
        }

        /// <summary>
        /// Makes the same decision as CancelStocktakeCommand, but is reached through
        /// BackPressedCommand.
        /// </summary>
        private async void HandleCancelStocktaking()
        {
            if (_stocktakeService.CurrentStocktakeItems.Count == 0)
            {
                await CancelStocktake();

                return;
            }

            ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(
                _cancelStocktakeConfirmDialogTag,
                StocktakeResources.stocktaking_exit_question,
                cancelText: CommonResources.common_yes_yes,
                confirmText: CommonResources.common_remove,
                isPositiveButtonDangerous: true));
        }

        private async Task CancelStocktake()
        {
            // A blocking progress dialog is shown, and the search and scanner buttons are hidden,
            // while the service call runs. The progress bar is cleared whether the call succeeds
            // or fails.
            ProgressBar = new ProgressBarInfo(
                StocktakeResources.stocktaking_awaiting_cancel,
                ProgressBarInfo.ProgressBarType.Dialog);

            SearchButtonVisible = false;
            ScannerButtonVisible = false;

            // The stocktake is read before the cancel call, and its Id is what analytics logs
            // after a successful cancel.
            Api.Cydevel.Data.Stocktake stocktake = _stocktakeService.CurrentStocktaking;

            Result<StocktakeStateChangeResult> stocktakeCancelResult = await _stocktakeService.CancelStocktake();

            ProgressBar = null;

            // On failure the service's error text is shown in a dialog carrying the
            // already-canceled tag. A Negative answer to that dialog closes the screen.
            if (stocktakeCancelResult.Failure)
            {
                ConfirmDialogRequested.OnNext(
                    new ConfirmDialogRequestedArgs(
                        _stocktakingAlreadyCanceledDialogTag, stocktakeCancelResult.Error,
                        cancelText: CommonResources.common_repeat,
                        confirmText: CommonResources.common_cancel,
                        isPositiveButtonDangerous: true));
            }
            else
            {
                // After a successful cancel, the saved stocktake category is reset to the root
                // category.
                await _userService.SetStocktakeCategoryId(Category.RootCategoryId);
                _analyticsService.StocktakeCanceled(stocktake.Id);
            }
        }

        /// <summary>
        /// The view's handler must set PermissionGranted synchronously inside OnNext, because the
        /// flag is read right after that call. If permission is not granted, the permission dialog
        /// request is raised with null args.
        /// </summary>
        public void OpenScannerCommand()
        {
            var args = new CheckPermissionRequestedResult();
            CheckPermissionRequested?.OnNext(args);

            if (args.PermissionGranted)
                ScannerRequested.OnNext(_stocktakeService.CurrentStocktaking);
            else
                ShowCameraPermissionDialogRequested.OnNext(null);
        }

        /// <summary>
        /// Handles the answer to the permission prompt. Allowed opens the scanner on the current
        /// stocktake. Denied raises the permission dialog request with an explanation dialog tagged
        /// with the camera-denied tag.
        /// </summary>
        public void UserScannerPermissionResultCommand(bool isAllowed)
        {
            if (isAllowed)
            {
                ScannerRequested.OnNext(_stocktakeService.CurrentStocktaking);
            }
            else
            {
                ShowCameraPermissionDialogRequested.OnNext(
                    new ConfirmDialogRequestedArgs(
                        _whenUserDenyCameraPermissinDialogTag,
                        PermissionCheckingResources.CameraPermissionRequestMessage,
                        cancelText: CommonResources.common_ok,
                        isPositiveButtonDangerous: false));
            }
        }

        /// <summary>
        /// Opens the added-items list only when no dialog is active. It stays blocked until
        /// ItemClosedCommand runs.
        /// </summary>
        public void InfoViewClickedCommand()
        {
            if (Inactive)
                return;

            Inactive = true;
            ShowAddedItemsRequested.OnNext(EventArgs.Empty);
        }

        public void ConfigurationChangedCommand()
        {
            // Both the badge visibility and the view mode depend on split-screen state, so both
            // are recomputed here.
            InfoViewVisibility = !_appDeviceService.IsSplitScreenMode;
            ApplyPriceListView();
        }

        /// <summary>
        /// Flips the scanner-enabled state in the fiscal service. The caption is updated later, by
        /// the BarcodeScannerEnabledChanged handler, not in this method.
        /// </summary>
        public void ScannerEnabledButtonCommand()
        {
            _cydevelFiscalService.SetBarcodeScannerEnabled(
                !_cydevelFiscalService.BarcodeScannerEnabled);
        }

        /// <summary>
        /// Builds the sort dialog from the shared radio item list, with the current mode
        /// preselected. FindIndex returns -1 when the current mode is not in the list.
        /// </summary>
        public void OrderButtonClickedCommand()
        {
            StocktakePriceListSortMode currentSortingMode =
                _transformedPriceListService.StocktakePriceListSortMode;

            _priceListSortModeRadioItems = StocktakePriceListSortModeExtensions.StocktakePriceListSortModeRadioItems;

            int sortedStocktakePriceModeIndex = _priceListSortModeRadioItems.FindIndex(
                t => t.Item == currentSortingMode);

            SingleChoiseRequested.OnNext(
                new SingleChoiseRequestedArgs(
                    _sortSigleChoiseTag,
                    _priceListSortModeRadioItems.Select(t => t.ItemTitle).ToArray(),
                    sortedStocktakePriceModeIndex));
        }

        /// <summary>
        /// Any other tag throws. which indexes the list stored by OrderButtonClickedCommand, so
        /// that command must have run first, and which must lie within the list.
        /// </summary>
        public async void SingleChoiseResultCommand(string tag, int which)
        {
            if (tag != _sortSigleChoiseTag)
                throw new ArgumentOutOfRangeException(nameof(tag));

            // The sort mode setter runs on a task started with Task.Factory.StartNew, and this
            // method continues only after that task completes.
            await Task.Factory.StartNew(
                () => _transformedPriceListService.StocktakePriceListSortMode =
                    _priceListSortModeRadioItems[which].Item);
        }

        /// <summary>
        /// In this overload a Negative answer to the cancel question saves the count and closes the
        /// screen. Only the Positive (remove) button actually cancels the stocktake.
        /// </summary>
        public async void ConfirmDialogResultCommand(
            string tag, ConfirmDialogButton button, bool canceled)
        {
            // A dismissed dialog, where canceled is true, is ignored entirely, whichever tag it
            // carries.
            if (canceled)
                return;

            switch (tag)
            {
                case _cancelStocktakeConfirmDialogTag when button == ConfirmDialogButton.Negative:
                    IsClosed = true;
                    _stocktakeService.SaveCurrentStocktake();
                    break;

                case _cancelStocktakeConfirmDialogTag:
                    if (button == ConfirmDialogButton.Positive)
                        await CancelStocktake();
                    break;

                // For the failed-cancel dialog, Negative closes the screen and any other answer
                // leaves it open.
                case _stocktakingAlreadyCanceledDialogTag:
                    if (button == ConfirmDialogButton.Negative)
                        IsClosed = true;
                    break;
            }
        }

        public void ChangeDisplayModeClickedCommand()
        {
            // The view toggles between modes: List becomes Thumbnail, and anything else becomes
            // List. The setting is saved for the current layout, tablet or phone, and the change
            // comes back through the PriceListViewChanged subscriptions.
            var displayMode = PriceListViewMode == PriceListView.List ? PriceListView.Thumbnail : PriceListView.List;

            if (_appDeviceService.IsSplitScreenMode)
                _userService.SetTabletModePriceListView(displayMode);
            else
                _userService.SetPhoneModePriceListView(displayMode);
        }

        /// <summary>
        /// Back goes through the same cancel decision: an immediate cancel when the stocktake is
        /// empty, and the confirmation dialog otherwise.
        /// </summary>
        public void BackPressedCommand()
        {
            HandleCancelStocktaking();
        }

        public void OnOptionsCreatedCommand()
        {
            // The view mode is applied again each time the options menu has been created.
            ApplyPriceListView();
        }

        /// <summary>
        /// Moves one level up the grouping, scrolls to the top, and refreshes the category title
        /// and the explanatory message.
        /// </summary>
        public void CategoryUpCommand()
        {
            ScrollToTopRequest.OnNext(null);
            IProductsGroupBy productsGroupBy = _transformedPriceListService.StocktakingTab.ProductsGroupBy;

            // In by-unit grouping the target is always the root unit. Otherwise the target is the
            // current category's parent, or the root category when that parent is Guid.Empty. If
            // the current id is not among the categories, the first lookup yields a null ParentId,
            // which does not equal Guid.Empty. The second lookup is then also null, so the result
            // falls back to the root category as well.
            Guid parentId =
                _userService.PartnerSettings.ProductsGroupByMode != ProductsGroupByMode.ByUnit
                    ? _priceList.Categories.FirstOrDefault(t =>
                          t.Id == _transformedPriceListService.StocktakingTab.ProductsGroupBy.CurrentCriterion)?
                      .ParentId ==
                      Guid.Empty
                          ? Category.RootCategoryId
                          : _priceList.Categories.FirstOrDefault(t =>
                                  t.Id == _transformedPriceListService.StocktakingTab.ProductsGroupBy
                                      .CurrentCriterion)?
                              .ParentId ??
                              Category.RootCategoryId
                    : ProductUnit.RootUnitId;

            productsGroupBy.CurrentCriterion = parentId;

            ApplyCategory();
        }

        /// <summary>
        /// Jumps straight to the root category, after scrolling to the top.
        /// </summary>
        public void CategoryRootCommand()
        {
            ScrollToTopRequest.OnNext(null);

            _transformedPriceListService.StocktakingTab.ProductsGroupBy.CurrentCriterion =
                Category.RootCategoryId;

            ApplyCategory();
        }

        private void ApplyCategory()
        {
            // The selected id comes from the partner settings' stocktake category, not from the
            // grouping's CurrentCriterion. The folder is then searched among all criteria.
            Guid selectedCategoryId = GetSelectedCategoryId();
            IFolder selectedFolder = _transformedPriceListService.StocktakingTab.ProductsGroupBy.AllCriteria.FirstOrDefault(
                    t => t.Id == selectedCategoryId);

            // At the root with at least one criterion, both the title and the up button are
            // hidden. Root with no criteria falls into the other branch.
            if (selectedCategoryId == Category.RootCategoryId &&
                _transformedPriceListService.StocktakingTab.ProductsGroupBy.AllCriteria.Count > 0)
            {
                CategoryTitleVisibility = false;
                UpButtonVisibilty = false;
            }
            else
            {
                UpButtonVisibilty = true;

                if (selectedFolder == null)
                {
                    CategoryTitleVisibility = false;
                }
                else
                {
                    // A top-level folder shows only its own title. A nested one shows the full
                    // path built by GetAllParentCategories, for example "Drinks \ Juice".
                    CategoryTitle = selectedFolder.ParentId == Guid.Empty
                        ? selectedFolder.Title
                        : $"{GetAllParentCategories(selectedFolder.Id)}";

                    CategoryTitleVisibility = true;
                }
            }

            // This call comes last because the category explanatory message formats CategoryTitle.
            ApplyExplanatory();
        }

        /// <summary>
        /// Builds the path from the top category down to the given one by recursing on ParentId,
        /// joined with " \ ". For example, A at the top, B under A and C under B gives "A \ B \ C".
        /// It returns null when the id is not found, and recursion stops at a category whose parent
        /// is Guid.Empty or an id that is missing.
        /// </summary>
        private string GetAllParentCategories(Guid categoryId)
        {
            Category? category = _priceList.Categories.FirstOrDefault(t => t.Id == categoryId);

            return category != null && category.ParentId != Guid.Empty
                ? $"{GetAllParentCategories(_priceList.Categories.FirstOrDefault(t => t.Id == categoryId)?.ParentId ?? Guid.Empty)} \\ {category?.Title}"
                : category?.Title;
        }

        private void ApplyExplanatory()
        {
            // The checks run in order. An empty current folder gives the category message. An
            // empty search result gives the nothing-found message. Both checks apply only while
            // the price list has at least one entry, so an empty price list shows no message at
            // all.
            if (!_transformedPriceListService.StocktakingTab.ProductsGroupBy.CurrentFolderElements.Any() && _priceList.Count != 0)
            {
                Explanatory = new ExplanatoryInfo(string.Format(
                    CommonResources.NoProductsFromCategoryExplanatory,
                    CategoryTitle), ExplanatoryMessageType.NothingFound);

                return;
            }

            if (_transformedPriceListService.StocktakingTab.ProductsFilteredBySearch.Count == 0 && _priceList.Count != 0)
            {
                Explanatory = new ExplanatoryInfo(
                    CommonResources.explanatory_nothing_found_title, ExplanatoryMessageType.NothingFound);

                return;
            }

            Explanatory = null;
        }

        private Guid GetSelectedCategoryId()
        {
            // Null partner settings or a null stored id both give the root category.
            return _userService.PartnerSettings?.StocktakeCategoryId ?? Category.RootCategoryId;
        }

        public void CategorySelectedCommand(Guid id)
        {
            // Scrolls to the top, makes the chosen id the grouping's current criterion, and
            // refreshes the title and the explanatory message.
            ScrollToTopRequest.OnNext(null);
            _transformedPriceListService.StocktakingTab.ProductsGroupBy.CurrentCriterion = id;
            ApplyCategory();
        }
    }
}
