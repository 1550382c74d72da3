/*
 * Drives the price list screen used while a store document is being edited. Init picks up the
 * searcher and the editing document, StartCommand subscribes to the price list, settings, fiscal
 * scanner and document events, and StopCommand removes those handlers, resets the stocktake
 * category and clears the search. The view model never touches the UI directly: it sets notifying
 * properties and raises ViewRequest objects that the view answers through the public *Command
 * methods. The Inactive flag keeps a second item or added-items dialog from opening until
 * ItemClosedCommand runs, and IsClosed is set to true whenever the screen should close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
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
using Cydevel.Core.Features.Stocktake;
using Cydevel.Core.Features.StoreDocuments.Models.Post;
using Cydevel.Core.Features.StoreDocuments.Services;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using JetBrains.Annotations;

namespace Cydevel.Core.Features.StoreDocuments.ViewModels
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public sealed class StoreDocumentPriceListViewModel: NotifyObject
    {
        #region data members

        /// <summary>
        /// Tags identify which dialog a result belongs to. They are passed out with a request and
        /// matched again in the result commands.
        /// </summary>
        private const string _cancelDocumentChangingConfirmDialogTag = "_cancelDocumentChangingConfirmDialogTag";
        private const string _stocktakingAlreadyCanceledDialogTag = "_stocktakingAlreadyCanceledDialogTag";
        private const string _whenUserDenyCameraPermissinDialogTag = "_whenUserDenyCameraPermissinDialogTag";
        private const string _sortSigleChoiseTag = "_sortSigleChoiseTag";

        private readonly AccountContext _accountContext;
        private readonly TenantContext _tenantContext;
        private readonly IStoreDocumentService _storeDocumentService;
        private readonly ITransformedPriceListService _transformedPriceListService;
        private readonly IPriceList _priceList;
        private readonly ICydevelFiscalService _cydevelFiscalService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IAppDeviceService _appDeviceService;
        private readonly IUserService _userService;

        /// <summary>
        /// Backing fields for the notifying properties below; each setter goes through Set so the
        /// view is told of changes.
        /// </summary>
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
        private PriceListView _priceListViewMode;
        private bool _upButtonVisibility;
        private string _categoryTitle;
        private bool _categoryTitleVisibility;
        private bool _isClosed;
        private bool _inactive;
        /// <summary>
        /// Filled by OrderButtonClickedCommand and indexed by SingleChoiseResultCommand, so the
        /// index the user picks maps back to the same list order that was shown. The order button
        /// must run before a sort result arrives.
        /// </summary>
        private List<RadioItem<StocktakePriceListSortMode>> _priceListSortModeRadioItems;
        /// <summary>
        /// Collects the observable subscriptions made in StartCommand so StopCommand can drop them
        /// all with one Dispose. Plain event handlers are removed one by one instead.
        /// </summary>
        private readonly Disposable _startDisposable = new Disposable();
        private Maybe<ExplanatoryInfo> _explanatory;
        private ISearcher _searcher;
        /// <summary>
        /// Editing copy of the document, looked up by id in Init; it stays null until Init runs.
        /// </summary>
        private StoreDocument _storeDocument;
        private IAppThemeService _themeService;
        #endregion

        #region custom events to UI

        /// <summary>
        /// Requests the view subscribes to; the view model calls OnNext and the view shows the
        /// toast, dialog, scanner or selection.
        /// </summary>
        public ViewRequest<ToastRequestedArgs> ToastRequested { get; } = new ViewRequest<ToastRequestedArgs>();
        public ViewRequest<SingleChoiseRequestedArgs> SingleChoiseRequested { get; } = new ViewRequest<SingleChoiseRequestedArgs>();
        public ViewRequest<ShowItemRequestedArgs> ShowItemRequested { get; } = new ViewRequest<ShowItemRequestedArgs>();
        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequested { get; } = new ViewRequest<ConfirmDialogRequestedArgs>();
        public ViewRequest<StoreDocument> ScannerRequested { get; } = new ViewRequest<StoreDocument>();
        public ViewRequest ShowAddedItemsRequested { get; } = new ViewRequest();
        public ViewRequest ShowCameraPermissionDialogRequested { get; } = new ViewRequest();
        /// <summary>
        /// OpenScannerCommand reads PermissionGranted right after OnNext, so a subscriber must fill
        /// the result in before it returns.
        /// </summary>
        public ViewRequest<CheckPermissionRequestedResult> CheckPermissionRequested { get; } = new ViewRequest<CheckPermissionRequestedResult>();
        public ViewRequest ScrollToTopRequest { get;} = new ViewRequest();
        public ViewRequest SelectDocumentClosingTypeDialogRequested { get; } = new ViewRequest();
        /// <summary>
        /// Raised when several addable products share one barcode; the view answers through
        /// ProductByBarcodeSelectedCommand.
        /// </summary>
        public ViewRequest<(Product[] Products, BarcodeArgs Barcode)> ProductsByBarcodeSelectionRequest { get; } = new ViewRequest<(Product[] Products, BarcodeArgs Barcode)>();
        #endregion

        public StoreDocumentPriceListViewModel(
            AccountContext accountContext,
            IStoreDocumentService storeDocumentService,
            ITransformedPriceListService transformedPriceListService,
            IPriceList priceList,
            ICydevelFiscalService cydevelFiscalService,
            IAnalyticsService analyticsService,
            IAppDeviceService appDeviceService,
            IUserService userService,
            IAppThemeService themeService,
            TenantContext tenantContext)
        {
            // Every dependency is required; a null argument throws at once rather than failing
            // later inside a handler.
            _storeDocumentService = storeDocumentService ?? throw new ArgumentNullException(nameof(storeDocumentService));
            _transformedPriceListService = transformedPriceListService ?? throw new ArgumentNullException(nameof(transformedPriceListService));
            _priceList = priceList ?? throw new ArgumentNullException(nameof(priceList));
            _cydevelFiscalService = cydevelFiscalService ?? throw new ArgumentNullException(nameof(cydevelFiscalService));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _appDeviceService = appDeviceService ?? throw new ArgumentNullException(nameof(appDeviceService));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _accountContext = accountContext ?? throw new ArgumentNullException(nameof(accountContext));
            _themeService = themeService ?? throw new ArgumentNullException(nameof(themeService));
            _tenantContext = tenantContext ?? throw new ArgumentNullException(nameof(tenantContext));

            SearchButtonText = CommonResources.price_menu_search;
            ScannerButtonText = CommonResources.price_menu_scanner;
            OrderButtonText = CommonResources.price_menu_sort;
            BarcodeScannerToogleText = CommonResources.price_menu_scanner;
            SearchButtonVisible = true;
            ScannerButtonVisible = true;
            OrderButtonVisible = true;
            ListViewModeButtonVisible = true;
            // Syncs the scanner toggle text and visibility with the fiscal service before any
            // change events are subscribed; StartCommand repeats this because the state may change
            // in between.
            ApplyBarcodeScannerEnabled();
            ApplyBarcodeScannerToggleVisible();
        }

        #region properties

        /// <summary>
        /// Reads through to the stocktaking tab on each access, so the view always gets the
        /// service's current search-filtered list.
        /// </summary>
        public IListData<IFolderElement> PriceListElements => _transformedPriceListService.StocktakingTab.ProductsFilteredBySearch;
        public string SearchQuery => _transformedPriceListService.StocktakingTab.SearchQuery;

        public IListData<IFolder> Categories
        {
            get
            {
                // While a search query is active, the category strip gets an empty list, so
                // folders are hidden and only matching products show.
                if (string.IsNullOrWhiteSpace(SearchQuery))
                {
                    return _transformedPriceListService.StocktakingTab.ProductsGroupBy.Folders;
                }

                return new NullListData<IFolder>();
            }
        }

        public ProductsViewMode ProductsViewMode => _userService.ApplicationSettings.ProductsViewMode;

        public string
            PrimaryColor => _themeService.SelectedTheme.PrimaryColor;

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

        /// <summary>
        /// Column count for the thumbnail grid. When the setting is not Auto, the enum value itself
        /// is the count.
        /// </summary>
        public int ThumbnailItemsCount
        {
            get
            {
                // Auto case. In split-screen landscape it gives 7 (Large width on BigTablet) or 5
                // (Large width elsewhere), and 5 (BigTablet) or 4 (elsewhere) otherwise. Outside
                // that, it gives 4 only for SmallTablet or PhoneSmallTablet in portrait and 3 for
                // every other case. Example: a SmallTablet in portrait, not split, gets 4.
                if (_userService.ApplicationSettings.ThumbnailItemsCount == Database.ApplicationDatabase.Entities.ThumbnailItemsCount.Auto)
                {
                    if (_appDeviceService.IsSplitScreenMode && _appDeviceService.IsLandscapeOrientation)
                    {
                        if (_userService.ApplicationSettings.PriceListAreaWidth == PriceListAreaWidth.Large)
                        {
                            if (_appDeviceService.DeviceSize != DeviceSize.BigTablet)
                            {
                                return 5;
                            }

                            return 7;
                        }

                        if (_appDeviceService.DeviceSize != DeviceSize.BigTablet)
                        {
                            return 4;
                        }

                        return 5;
                    }

                    if (_appDeviceService.DeviceSize != DeviceSize.BigTablet || !_appDeviceService.IsLandscapeOrientation)
                    {
                        if ((_appDeviceService.DeviceSize != DeviceSize.SmallTablet &&
                             _appDeviceService.DeviceSize != DeviceSize.PhoneSmallTablet) ||
                            _appDeviceService.IsLandscapeOrientation)
                        {
                            return 3;
                        }

                        return 4;
                    }

                    return 3;
                }

                return (int)_userService.ApplicationSettings.ThumbnailItemsCount;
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
            // The setter stores only the wish; the button is hidden on devices without a camera
            // regardless of it.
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

        /// <summary>
        /// Only ever set to true here: on dialog confirm, department change, or hide/delete of the
        /// document.
        /// </summary>
        public bool IsClosed
        {
            get => _isClosed;
            private set => Set(ref _isClosed, value);
        }

        /// <summary>
        /// Guard against opening a second dialog. It is set when an item or the added-items list is
        /// shown and cleared only by ItemClosedCommand.
        /// </summary>
        public bool Inactive
        {
            get => _inactive;
            private set => Set(ref _inactive, value); 
        }

        #endregion

        public enum PriceListDisplayMode
        {
            Tiles,
            Grid
        }

        /// <summary>
        /// Answer from the closing-type dialog; Unselected leaves the screen open.
        /// </summary>
        public enum DocumentClosingType
        {
            Unselected,
            Hide,
            Delete
        }

        /// <summary>
        /// Must be called before StartCommand. Each search writes the query into the stocktaking
        /// tab, then ApplyCategory refreshes the title, up button and explanatory message.
        /// </summary>
        public void Init(ISearcher searcher, Guid storeDocumentId)
        {
            _searcher = searcher;
            _searcher.SearchCalled += (sender, args) =>
            {
                _transformedPriceListService.StocktakingTab.SearchQuery = args.Query;
                ApplyCategory();
            };

            _storeDocument = _storeDocumentService.GetEditingStoreDocument(storeDocumentId);
        }

        private void PriceProductListFilteredBySearchOnFiltered(object sender, EventArgs e)
        {
            ApplyExplanatory();
        }

        /// <summary>
        /// Split-screen uses the tablet view setting and full screen the phone one, so each layout
        /// keeps its own list/thumbnail choice.
        /// </summary>
        private void ApplyPriceListView()
        {
            PriceListViewMode = _appDeviceService.IsSplitScreenMode ?
                _userService.ApplicationSettings.TabletModePriceListView :
                _userService.ApplicationSettings.PhoneModePriceListView;
        }

        /// <summary>
        /// async void: it runs until the scanner connection await and returns to the caller there.
        /// The scanner handler is registered with stocktaking priority in the fiscal service.
        /// </summary>
        public async void StartCommand()
        {
            InfoViewVisibility = !_appDeviceService.IsSplitScreenMode;
            ApplyInfoView();

            _transformedPriceListService.StocktakingTab.ProductsGroupBy.Folders.CollectionChanged += FoldersOnCollectionChanged;
            PriceListElements.CollectionChanged += PriceListElementsOnCollectionChanged;
            _userService.CurrentDepartmentChanged += UserServiceOnCurrentDepartmentChanged;
            _cydevelFiscalService.AddBarcodeScannedHandler(CydevelFiscalServiceOnBarcodeScanned, FiscalBarcodeHandlerPriority.Stocktaking);
            _cydevelFiscalService.BarcodeScannerEnabledChanged += CydevelFiscalServiceOnBarcodeScannerEnabledChanged;
            _cydevelFiscalService.CheckPrintingEnabledChanged += CydevelFiscalServiceOnCheckPrintingEnabledChanged;
            _userService.PhoneModePriceListViewChanged.Subscribe(UserServiceOnPriceListViewChanged).AttachTo(_startDisposable);
            _userService.TabletModePriceListViewChanged.Subscribe(UserServiceOnPriceListViewChanged).AttachTo(_startDisposable);
            _priceList.SynchronizeFinished += PriceListOnSynchronizeFinished;
            _transformedPriceListService.StocktakingTab.ProductsFilteredBySearchFiltered += PriceProductListFilteredBySearchOnFiltered;
            _storeDocumentService.StoreDocumentChanged.Subscribe(StoreDocumentChanged).AttachTo(_startDisposable);

            // The Apply calls come after the subscriptions, so a change that arrives during
            // startup is not missed.
            ApplyBarcodeScannerEnabled();
            ApplyBarcodeScannerToggleVisible();
            ApplyPriceListView();
            ApplyCategory();
            ApplyExplanatory();

            // Demo mode skips the scanner connection check. A failure becomes a toast with the
            // error text and does not stop the screen.
            if (_accountContext.IsDemoMode == false)
            {
                var result = await _cydevelFiscalService.UpdateScannerConnectionIfNeeded();
                if (result.Failure)
                {
                    ToastRequested.OnNext(new ToastRequestedArgs(string.Format(FiscalResources.PrinterConnectionError, result.Error)));
                }
            }
        }

        /// <summary>
        /// Sums PricePerUnit × Amount over the items of the editing document. Example: items of 3 ×
        /// 10 and 1.5 × 4 show count "2" and a total of 36 with the tenant currency.
        /// </summary>
        private void ApplyInfoView()
        {
            // Re-reads the document by id so the totals reflect the service's current copy, not
            // the one cached at Init. With no document the list is empty, giving "0" and a
            // formatted zero.
            var editingDocument = _storeDocument == null ? null : _storeDocumentService.GetEditingStoreDocument(_storeDocument.Id);
            var items = editingDocument?.ItemsList ?? new List<StoreDocumentItem>();

            var totalSum = items.Sum(k => k.PricePerUnit * k.Amount);
            InfoView = new InfoViewData(
                $"{items.Count}",
                ValuesConverter.GetFormatPriceWithCurrency(totalSum, _tenantContext.Tenant.GetCurrencySymbol()) ?? "");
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

        private void StoreDocumentChanged(object a)
        {
            ApplyInfoView();
        }

        /// <summary>
        /// Mirrors StartCommand: every handler added there is removed here.
        /// </summary>
        public async void StopCommand()
        {
            _startDisposable.Dispose();
            _transformedPriceListService.StocktakingTab.ProductsGroupBy.Folders.CollectionChanged -= FoldersOnCollectionChanged;
            PriceListElements.CollectionChanged -= PriceListElementsOnCollectionChanged;
            _userService.CurrentDepartmentChanged -= UserServiceOnCurrentDepartmentChanged;
            _cydevelFiscalService.RemoveBarcodeScannedHandler(CydevelFiscalServiceOnBarcodeScanned);
            _cydevelFiscalService.BarcodeScannerEnabledChanged -= CydevelFiscalServiceOnBarcodeScannerEnabledChanged;
            _cydevelFiscalService.CheckPrintingEnabledChanged -= CydevelFiscalServiceOnCheckPrintingEnabledChanged;
            _priceList.SynchronizeFinished -= PriceListOnSynchronizeFinished;
            _transformedPriceListService.StocktakingTab.ProductsFilteredBySearchFiltered -= PriceProductListFilteredBySearchOnFiltered;

            // Because of the await, the search query is cleared only after the category reset
            // completes when partner settings exist; without them it is cleared at once.
            if (_userService.PartnerSettings != null)
            {
                await _userService.SetStocktakeCategoryId(Category.RootCategoryId);
            }
            _transformedPriceListService.StocktakingTab.SearchQuery = string.Empty;
        }

        private void FoldersOnCollectionChanged(object sender, EventArgs e)
        {
            ApplyCategory();
        }

        /// <summary>
        /// Shared by hardware scans and PriceListItemScannedCommand. A result already marked
        /// Handled by another handler is ignored.
        /// </summary>
        private void CydevelFiscalServiceOnBarcodeScanned(object sender, BarcodeArgs barcodeScannedArgs)
        {
            if (barcodeScannedArgs.Handled) return;

            var productsByBarcode = _priceList.GetPriceListItemsByBarcode(barcodeScannedArgs.Barcode);
            // Services and composite products are dropped, since only plain goods can be added to
            // the document.
            var addableProducts = productsByBarcode?.Where(t => !t.IsService && !t.IsComposite).ToArray();

            _analyticsService.ScanningPriceListItemBarcode(addableProducts != null && addableProducts.Length > 0);

            // No match gives a toast, several matches let the user choose, and exactly one opens
            // the item straight away. The analytics call records whether anything addable was
            // found.
            if (addableProducts == null || addableProducts.Length == 0)
            {
                ToastRequested.OnNext(new ToastRequestedArgs(StocktakeResources.stocktaking_scanner_item_with_barcode_not_found));
            }
            else if (addableProducts.Length > 1)
            {
                ProductsByBarcodeSelectionRequest.OnNext((addableProducts, barcodeScannedArgs));
            }
            else
            {
                ProductByBarcodeSelectedCommand(addableProducts[0], barcodeScannedArgs);
            }
        }

        /// <summary>
        /// Opens the item in its accounting unit with that unit's price and ratio. A weight barcode
        /// passes its amount so the quantity is prefilled; any other barcode passes null. Unlike
        /// the click paths, it neither checks nor sets Inactive.
        /// </summary>
        public void ProductByBarcodeSelectedCommand(Product priceListItem, BarcodeArgs barcodeScannedArgs)
        {
            ShowItemRequested.OnNext(new ShowItemRequestedArgs(
                priceListItem.Id,
                priceListItem.AccountingUnit.Title,
                priceListItem.TryGetPriceForUnit(priceListItem.AccountingUnit),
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

        private void ApplyBarcodeScannerToggleVisible()
        {
            // The toggle follows CheckPrintingEnabled, while its text follows
            // BarcodeScannerEnabled.
            BarcodeScannerToogleVisible = _cydevelFiscalService.CheckPrintingEnabled;
        }

        private void ApplyBarcodeScannerEnabled()
        {
            BarcodeScannerToogleText = _cydevelFiscalService.BarcodeScannerEnabled ? FiscalResources.DisableBarcodeScanner : FiscalResources.EnableBarcodeScanner;
        }

        #region Dialog results

        /// <summary>
        /// Both known tags close the screen only on Confirm; any other tag or button does nothing.
        /// </summary>
        public async void ConfirmDialogResultCommand(string tag, ConfirmDialogButton confirmDialogButton)
        {
            switch (tag)
            {
                case _cancelDocumentChangingConfirmDialogTag:
                    if (confirmDialogButton != ConfirmDialogButton.Confirm) return;
                    IsClosed = true;
                    break;
                case _stocktakingAlreadyCanceledDialogTag:
                    if (confirmDialogButton == ConfirmDialogButton.Confirm)
                    {
                        IsClosed = true;
                    }

                    break;
            }
        }

        /// <summary>
        /// On Windows in split-screen a long click behaves like a normal click. Otherwise folders
        /// are ignored and only Product elements open, without checking that they are in the
        /// filtered list.
        /// </summary>
        public void PriceListItemLongClickCommand(PriceElementClickedEventArgs args)
        {
            if (_appDeviceService.Platform == Platform.Windows && _appDeviceService.IsSplitScreenMode)
            {
                PriceListItemClickCommand(args.FolderElement.Id);
                return;
            }
            if (Inactive) return;
            var item = args.FolderElement as Product;
            if (item != null)
            {
                Inactive = true;
                ShowItemRequested.OnNext(new ShowItemRequestedArgs(
                    args.FolderElement.Id,
                    item.AccountingUnit.Title,
                    item.TryGetPriceForUnit(item.AccountingUnit),
                    item.AccountingUnit.BaseToUnitRatio,
                    this._accountContext,
                    null));
            }
        }

        /// <summary>
        /// Typed barcodes are wrapped as Regular and go through the same lookup as hardware scans,
        /// so weight barcodes are not recognised here.
        /// </summary>
        public void PriceListItemScannedCommand(string barcode)
        {
            CydevelFiscalServiceOnBarcodeScanned(this, new BarcodeArgs(new Regular(barcode)));
        }

        /// <summary>
        /// Only products in the currently filtered list can open. An unknown id, a folder, or an
        /// already open dialog leaves the state unchanged.
        /// </summary>
        public void PriceListItemClickCommand(Guid id)
        {
            var product = PriceListElements.OfType<Product>().FirstOrDefault(t => t.Id == id);
            if (product == null) return;
            if (Inactive) return;
            Inactive = true;
            ShowItemRequested.OnNext(new ShowItemRequestedArgs(
                product.Id,
                product.AccountingUnit.Title,
                product.TryGetPriceForUnit(product.AccountingUnit),
                product.AccountingUnit.BaseToUnitRatio,
                this._accountContext,
                null));
        }

        public void ItemClosedCommand()
        {
            Inactive = false;
        }

        private void UserServiceOnCurrentDepartmentChanged(object sender, AccountContext eventArgs)
        {
            IsClosed = true;
        }

        /// <summary>
        /// Permission is checked synchronously through the view. If it is denied, the permission
        /// dialog is requested with a null argument.
        /// </summary>
        public void OpenScannerCommand()
        {
            var result = new CheckPermissionRequestedResult();
            CheckPermissionRequested?.OnNext(result);
            if (result.PermissionGranted)
            {
                ScannerRequested.OnNext(_storeDocument);
            }
            else
            {
                ShowCameraPermissionDialogRequested.OnNext(null);
            }
        }

        /// <summary>
        /// On denial it shows an explanation with its own tag, which ConfirmDialogResultCommand
        /// does not route, so pressing OK only dismisses it.
        /// </summary>
        public void UserScannerPermissionResultCommand(bool isAllowed)
        {
            if (isAllowed)
            {
                ScannerRequested.OnNext(_storeDocument);
            }
            else
            {
                ShowCameraPermissionDialogRequested.OnNext(new ConfirmDialogRequestedArgs(
                    _whenUserDenyCameraPermissinDialogTag,
                    PermissionCheckingResources.CameraPermissionRequestMessage,
                    null,
                    CommonResources.common_ok));
            }
        }
        public void InfoViewClickedCommand()
        {
            if (Inactive) return;
            Inactive = true;
            ShowAddedItemsRequested.OnNext(EventArgs.Empty);
        }

        /// <summary>
        /// Called after rotation or split-screen changes: the info bar is shown only outside
        /// split-screen, and the view setting is re-read for the new mode.
        /// </summary>
        public void ConfigurationChangedCommand()
        {
            InfoViewVisibility = !_appDeviceService.IsSplitScreenMode;
            ApplyPriceListView();
        }

        public void ScannerEnabledButtonCommand()
        {
            // Only flips the fiscal service state; the text updates through
            // BarcodeScannerEnabledChanged while the screen is started.
            _cydevelFiscalService.SetBarcodeScannerEnabled(!_cydevelFiscalService.BarcodeScannerEnabled);
        }

        public void OrderButtonClickedCommand()
        {
            var currentSortingMode = _transformedPriceListService.StocktakePriceListSortMode;

            _priceListSortModeRadioItems = StocktakePriceListSortModeExtensions.StocktakePriceListSortModeRadioItems;

            // FindIndex gives -1 when the current mode is not in the list, which is passed on as
            // the checked index.
            var checkedItem = _priceListSortModeRadioItems.FindIndex(t => t.Item == currentSortingMode);

            SingleChoiseRequested.OnNext(new SingleChoiseRequestedArgs(
                _sortSigleChoiseTag,
                _priceListSortModeRadioItems.Select(t => t.ItemTitle).ToArray(),
                checkedItem));
        }
        

        /// <summary>
        /// Any other tag throws. The new sort mode is assigned on a worker task, and which must
        /// index the list built by OrderButtonClickedCommand.
        /// </summary>
        public async void SingleChoiseResultCommand(string tag, int which)
        {
            if (tag != _sortSigleChoiseTag) throw new ArgumentOutOfRangeException(nameof(tag));
            await Task.Factory.StartNew(() => _transformedPriceListService.StocktakePriceListSortMode = _priceListSortModeRadioItems[which].Item);

        }

        public async void ConfirmDialogResultCommand(string tag, ConfirmDialogButton button, bool canceled)
        {
            _ = canceled;

        }

        public void ChangeDisplayModeClickedCommand()
        {
            // List switches to Thumbnail; any other mode switches to List.
            var displayMode = PriceListViewMode == PriceListView.List ? PriceListView.Thumbnail : PriceListView.List;

            // The choice is saved to the settings for the current layout; PriceListViewMode then
            // updates through the ...PriceListViewChanged subscription, not here.
            if (_appDeviceService.IsSplitScreenMode)
            {
                _userService.SetTabletModePriceListView(displayMode);
            }
            else
            {
                _userService.SetPhoneModePriceListView(displayMode);
            }
        }

        public void BackPressedCommand()
        {
            // Back does not close the screen directly; the user first chooses whether the document
            // is hidden or deleted.
            SelectDocumentClosingTypeDialogRequested.OnNext();
        }

        public void SelectDocumentClosingTypeDialogResultCommand(StoreDocumentPriceListViewModel.DocumentClosingType documentClosingType)
        {
            switch (documentClosingType)
            {
                case StoreDocumentPriceListViewModel.DocumentClosingType.Hide:
                    HideEditingDocument();
                    IsClosed = true;
                    break;
                case StoreDocumentPriceListViewModel.DocumentClosingType.Delete:
                    DeleteEditingDocument();
                    IsClosed = true;
                    break;
                case StoreDocumentPriceListViewModel.DocumentClosingType.Unselected:
                    break;
                default:
                    // A value outside the enum throws rather than leaving the screen half-closed.
                    throw new ArgumentOutOfRangeException(nameof(documentClosingType), documentClosingType, null);
            }
        }

        private void HideEditingDocument()
        {
            _storeDocumentService.HideEditingStoreDocument(_storeDocument);
        }

        private void DeleteEditingDocument()
        {
            _storeDocumentService.DeleteEditingStoreDocument(_storeDocument);
        }

        #endregion

        /// <summary>
        /// Re-applies the view mode once the options menu exists, so its list/thumbnail state
        /// matches the settings.
        /// </summary>
        public void OnOptionsCreatedCommand()
        {
            ApplyPriceListView();
        }

        /// <summary>
        /// Scrolls to the top first, then moves up one level and refreshes the title.
        /// </summary>
        public void CategoryUpCommand()
        {
            ScrollToTopRequest.OnNext();

            var productsGroupBy = _transformedPriceListService.StocktakingTab.ProductsGroupBy;

            // In unit grouping it jumps straight to the root unit. Otherwise it goes to the parent
            // of the current category; a top-level or unknown category leads to the root category.
            // Example: current C with parent B moves to B, and B with an empty parent moves to the
            // root.
            productsGroupBy.CurrentCriterion = _userService.PartnerSettings.ProductsGroupByMode == ProductsGroupByMode.ByUnit ?
                ProductUnit.RootUnitId :
                _priceList.Categories.FirstOrDefault(t => t.Id == _transformedPriceListService.StocktakingTab.ProductsGroupBy.CurrentCriterion)?.ParentId == Guid.Empty ?
                    Category.RootCategoryId :
                    _priceList.Categories.FirstOrDefault(t => t.Id == _transformedPriceListService.StocktakingTab.ProductsGroupBy.CurrentCriterion)?.ParentId ?? Category.RootCategoryId;

            ApplyCategory();
        }

        public void CategoryRootCommand()
        {
            ScrollToTopRequest.OnNext();
            _transformedPriceListService.StocktakingTab.ProductsGroupBy.CurrentCriterion = Category.RootCategoryId;
            ApplyCategory();
        }

        /// <summary>
        /// Uses the partner settings' stocktake category as the selection, with root when settings
        /// are missing.
        /// </summary>
        private void ApplyCategory()
        {
            var selectedCategoryId = GetSelectedCategoryId();
            // At the root with criteria available, title and up button are hidden. Root with no
            // criteria falls through and shows the up button.
            if (selectedCategoryId == Category.RootCategoryId && _transformedPriceListService.StocktakingTab.ProductsGroupBy.AllCriteria.Count > 0)
            {
                CategoryTitleVisibility = false;
                UpButtonVisibilty = false;
            }
            else
            {
                UpButtonVisibilty = true;
                var selectedFolder = _transformedPriceListService
                    .StocktakingTab
                    .ProductsGroupBy
                    .AllCriteria
                    .FirstOrDefault(t => t.Id == selectedCategoryId);

                if (selectedFolder == null)
                {
                    CategoryTitleVisibility = false;
                }
                else
                {
                    // A top-level folder shows its own title and a nested one shows its full path.
                    // The ?? "" covers a folder missing from the price list categories, as may
                    // happen when grouping by unit.
                    CategoryTitle = (selectedFolder.ParentId.Equals(Guid.Empty) ? selectedFolder.Title : GetAllParentCategories(selectedFolder.Id)) ?? "";
                    CategoryTitleVisibility = true;
                }
            }

            // Runs last so the explanatory message uses the title just set.
            ApplyExplanatory();
        }

        /// <summary>
        /// Builds the path recursively from the top down. Example: A → B → C gives "A \ B \ C". If
        /// a parent is missing, the recursion returns null and the concatenation treats it as
        /// empty, giving " \ C".
        /// </summary>
        private string GetAllParentCategories(Guid categoryId)
        {
            var category = _priceList.Categories.FirstOrDefault(t => t.Id == categoryId);

            if (category == null)
            {
                return null;
            }

            if (category?.ParentId != Guid.Empty)
            {
                return GetAllParentCategories(_priceList.Categories.FirstOrDefault(t => t.Id == categoryId)?.ParentId ?? Guid.Empty) + " \\ " + category?.Title;
            }

            return category.Title;
        }

        /// <summary>
        /// An empty current folder takes precedence over empty search results. With an empty price
        /// list neither message shows, and the explanatory is cleared.
        /// </summary>
        private void ApplyExplanatory()
        {
            if (!_transformedPriceListService.StocktakingTab.ProductsGroupBy.CurrentFolderElements.Any() && _priceList.Count > 0)
            {
                Explanatory = new ExplanatoryInfo(
                    string.Format(CommonResources.NoProductsFromCategoryExplanatory, CategoryTitle),
                    "",
                    "",
                    null,
                    null,
                    ExplanatoryMessageType.NothingFound);
            }
            else if (_transformedPriceListService.StocktakingTab.ProductsFilteredBySearch.Count == 0 && _priceList.Count > 0)
            {
                Explanatory = new ExplanatoryInfo(
                    CommonResources.explanatory_nothing_found_title,
                    "",
                    "",
                    null,
                    null,
                    ExplanatoryMessageType.NothingFound);
            }
            else
            {
                Explanatory = null;
            }
        }

        private Guid GetSelectedCategoryId()
        {
            return _userService.PartnerSettings?.StocktakeCategoryId ?? Category.RootCategoryId;
        }

        /// <summary>
        /// Sets the chosen folder as the current criterion and refreshes title, up button and
        /// explanatory.
        /// </summary>
        public void CategorySelectedCommand(Guid id)
        {
            ScrollToTopRequest.OnNext();

            _transformedPriceListService.StocktakingTab.ProductsGroupBy.CurrentCriterion = id;
            ApplyCategory();
        }
    }
}
