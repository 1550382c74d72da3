/*
 * A view model for a barcode-scanning stocktake screen that shows the current stocktake item count
 * in ViewData. Between StartCommand and StopCommand it listens for stocktake service changes: it
 * refreshes the count, or closes the screen when the stocktake is finished or cancelled. A scan
 * flows from ItemScannedCommand, which parses the barcode and looks up matching price list
 * products, either to a selection request when several match or straight to
 * ProductByBarcodeSelectedCommand, which adds the item. The view is driven only through
 * ViewRequest signals. In the scan and add paths, failures are reported to analytics, shown in a
 * dialog, and scanning is resumed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Helpers;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.Stocktake
{
    public sealed class StocktakeScannerViewModel : NotifyObject
    {
        private readonly IGlobalAlertDialogService _globalAlertDialogService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IStocktakeService _stocktakeService;
        private readonly AccountContext _accountContext;
        private InfoViewData _infoViewData;

        public ViewRequest<ToastRequestedArgs> ToastRequested { get; } = new ViewRequest<ToastRequestedArgs>();
        public ViewRequest PauseScanningRequested { get; } = new ViewRequest();
        public ViewRequest ResumeScanningRequested { get; } = new ViewRequest();
        public ViewRequest<StocktakeItem> ShowStocktakeItemRequested { get; } = new ViewRequest<StocktakeItem>();
        public ViewRequest CloseRequested { get; } = new ViewRequest();
        public ViewRequest<StocktakeItem> RemoveItemRequested { get; } = new ViewRequest<StocktakeItem>();
        public ViewRequest RemoveLastItemRequested { get; } = new ViewRequest();
        public ViewRequest ShowAddedItemsRequested { get; } = new ViewRequest();
        public ViewRequest<(Product[] products, Barcode barcode)> ProductsByBarcodeSelectionRequest { get; } = new ViewRequest<(Product[], Barcode)>();

        public StocktakeScannerViewModel(
            IAnalyticsService analyticsService,
            IPriceList priceList,
            IImageService imageService,
            IStocktakeService stocktakeService,
            AccountContext accountContext,
            IGlobalAlertDialogService globalAlertDialogService)
        {
            // Both services are used by the error handlers below, so construction fails early
            // without them.
            _globalAlertDialogService = globalAlertDialogService ?? throw new ArgumentNullException(nameof(globalAlertDialogService));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            PriceList = priceList;
            ImageService = imageService;
            _stocktakeService = stocktakeService;
            _accountContext = accountContext;
        }

        /// <summary>
        /// Reports an exception passed in through a MethodBoundaryAspect.Fody argument and shows it
        /// in a dialog. The empty catch keeps a failure while reporting from skipping the finally,
        /// so the screen always closes.
        /// </summary>
        public void OnSafeInvokeException(MethodBoundaryAspect.Fody.Attributes.MethodExecutionArgs args)
        {
            try
            {
                _analyticsService.Error(args.Exception, false);
                _globalAlertDialogService.ShowDialog(args.Exception?.ToString());
            }
            catch { }
            finally
            {
                CloseRequested.OnNext();
            }
        }

        public InfoViewData ViewData
        {
            get => _infoViewData;
            set => Set(ref _infoViewData, value);
        }
        public IPriceList PriceList { get; }
        public IImageService ImageService { get; }

        public string Title => CommonResources.barcode_scanner_title;

        /// <summary>
        /// Pair each call with StopCommand, because a second subscription without an unsubscribe
        /// would handle every change twice. The count is seeded here so the panel is right before
        /// any change event arrives.
        /// </summary>
        public void StartCommand()
        {
            _stocktakeService.StocktakeChanged += StocktakeServiceOnStocktakeChanged;
            ViewData = new InfoViewData($"{_stocktakeService.CurrentStocktakeItems.Count}");
        }

        private void StocktakeServiceOnStocktakeChanged(object sender, StocktakeChangedArgs e)
        {
            // Finished and Cancelled end the screen, and any other change just refreshes the
            // count.
            if (e is StocktakeChangedArgs.Finished || e is StocktakeChangedArgs.Cancelled)
            {
                CloseRequested?.OnNext();
            }
            else
            {
                ViewData = new InfoViewData($"{_stocktakeService.CurrentStocktakeItems.Count}");
            }
        }

        public void StopCommand()
        {
            _stocktakeService.StocktakeChanged -= StocktakeServiceOnStocktakeChanged;
        }

        /// <summary>
        /// An exception thrown inside the StartNew delegate surfaces at the await, where the catch
        /// reports it and resumes scanning.
        /// </summary>
        public async Task ItemScannedCommand(string barcodeString)
        {
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    // Weight barcode prefixes are looked up per tenant of the current account, and
                    // a tenant with no entry passes null to Barcode.Parse.
                    var weightPrefixes = Config.WeightBarcodePrefixes.TryGetValue(_accountContext.Account.AccountId.Tenant, out var prefixes) ? prefixes : null;
                    var barcode = Barcode.Parse(barcodeString, weightPrefixes);
                    // Service and composite items are filtered out, so a barcode that only matches
                    // those is handled as not found.
                    var priceListItems = PriceList.GetPriceListItemsByBarcode(barcode)?.Where(t => t.IsService == false && t.IsComposite == false).ToArray();
                    _analyticsService.ScanningPriceListItemBarcode(priceListItems != null && priceListItems.Length > 0);
                    // No dialog follows a miss, so scanning has to be resumed here right after the
                    // toast.
                    if (priceListItems is null || priceListItems.Length == 0)
                    {
                        ToastRequested?.OnNext(new ToastRequestedArgs(StocktakeResources.stocktaking_scanner_item_with_barcode_not_found));
                        ResumeScanningRequested?.OnNext();
                        return;
                    }

                    // With several matches the view is asked to choose, passing the parsed barcode
                    // so a weight amount is kept for the chosen product.
                    if (priceListItems.Length > 1)
                    {
                        ProductsByBarcodeSelectionRequest.OnNext((priceListItems, barcode));
                    }
                    else
                    {
                        ProductByBarcodeSelectedCommand(priceListItems[0], barcode);
                    }
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _analyticsService.Error(ex);
                _globalAlertDialogService.ShowDialog(ex.ToString());
                ResumeScanningRequested?.OnNext();
            }
        }

        public void ProductByBarcodeSelectedCommand(Product priceListItem, Barcode barcode)
        {
            try
            {
                // A weight barcode adds its encoded Amount, and any other barcode adds 1.
                _stocktakeService.AddStocktakeItem(priceListItem.Id, (barcode as Barcode.Weight)?.Amount ?? 1);
                ViewData = new InfoViewData($"{_stocktakeService.CurrentStocktakeItems.Count}");
                // First throws if the service holds no item for this product id, and that
                // exception goes to the catch below like any add failure.
                var item = _stocktakeService.CurrentStocktakeItems.First(t => t.ProductId == priceListItem.Id);
                ShowStocktakeItemRequested?.OnNext(item);
            }
            catch (Exception ex)
            {
                _analyticsService.Error(ex);
                _globalAlertDialogService.ShowDialog(ex.ToString());
                ResumeScanningRequested?.OnNext();
            }
        }

        /// <summary>
        /// The add path never resumes scanning after showing an item, so scanning restarts here
        /// once the dialog closes.
        /// </summary>
        public void DialogClosedCommand()
        {
            ResumeScanningRequested?.OnNext();
        }

        public async Task ItemDismissedCommand(StocktakeItem item)
        {
            try
            {
                // An item no longer in the current stocktake is ignored, and no removal is
                // signalled.
                var stocktakeItem = _stocktakeService.CurrentStocktakeItems.FirstOrDefault(t => t.ProductId == item.ProductId);
                if (stocktakeItem == null) return;
                RemoveItemRequested?.OnNext(stocktakeItem);
                await Task.Factory.StartNew(() =>
                {
                    // Only a quantity of 1 is removed for that product id, after the view has
                    // already been told to remove the item.
                    _stocktakeService.RemoveStocktakeItem(item.ProductId, 1);
                    ViewData = new InfoViewData($"{_stocktakeService.CurrentStocktakeItems.Count} {CommonResources.common_sku}");
                });
            }
            catch
            {
                throw;
            }
        }

        public void InfoPanelClickCommand()
        {
            // The remove-last-item signal is raised before the added items are shown.
            RemoveLastItemRequested?.OnNext();
            ShowAddedItemsRequested?.OnNext();
        }
    }
}
