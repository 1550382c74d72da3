/*
 * Drives the barcode scanning screen. A scanned code is parsed and looked up in the price list,
 * and after supplier and stock checks it becomes a request to the view: pick a product, pick a
 * unit, build a composite, or show the item for adding. The view model reaches the view only
 * through ViewRequest objects. Most dead ends toast a message and request that scanning resume.
 * StartCommand subscribes to sale changes and refreshes the item-count and total banner;
 * StopCommand unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Sale;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Tools;

namespace Cydevel.Core.Features.PriceList.ViewModels
{
	public sealed class PriceListScannerViewModel : NotifyObject
	{
		private readonly IPriceList _priceList;
		private readonly ICurrentSaleService _currentSaleService;
		private readonly IAnalyticsService _analyticsService;
		private readonly IUserService _userService;
		private readonly AccountContext _accountContext;
		private readonly TenantContext _tenantContext;
		private InfoViewData _infoViewData;
		/// <summary>
		/// Outgoing signals to the view; this class only raises them and never reads them back.
		/// </summary>
		public ViewRequest<ShowItemRequestArgs> ShowItemRequest { get; } = new ViewRequest<ShowItemRequestArgs>();
		public ViewRequest ShowAddedItemsRequest { get; } = new ViewRequest();
		public ViewRequest<ToastRequestedArgs> ToastRequest { get; } = new ViewRequest<ToastRequestedArgs>();
		public ViewRequest ResumeScanningRequest { get; } = new ViewRequest();
		public ViewRequest PauseScanningRequest { get; } = new ViewRequest();
		/// <summary>
		/// Carries the unit labels, the product and an optional weight amount.
		/// SelectUnitRequestResult takes the same product and amount plus an index into SaleUnits.
		/// </summary>
		public ViewRequest<Tuple<string[], Product, decimal?>> SelectUnitRequest { get; } = new ViewRequest<Tuple<string[], Product, decimal?>>();
		public ViewRequest<(Component[] components, Product product)> ShowCompositeCreationRequested { get; } = new ViewRequest<(Component[] components, Product product)>();
		public ViewRequest<(Product[] SmartBarcodeItems, Barcode SmartBarcodeArgs)> ProductsByBarcodeSelectionRequest { get; } = new ViewRequest<(Product[] SmartBarcodeItems, Barcode SmartBarcodeArgs)>();

		public PriceListScannerViewModel(IPriceList priceList, ICurrentSaleService currentSaleService, IAnalyticsService analyticsService, IUserService userService, AccountContext accountContext, TenantContext tenantContext)
		{
			_priceList = priceList ?? throw new ArgumentNullException(nameof(priceList));
			_currentSaleService = currentSaleService ?? throw new ArgumentNullException(nameof(currentSaleService));
			_analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
			_userService = userService ?? throw new ArgumentNullException(nameof(userService));
			_accountContext = accountContext ?? throw new ArgumentNullException(nameof(accountContext));
			_tenantContext = tenantContext ?? throw new ArgumentNullException(nameof(tenantContext));
		}

		public InfoViewData ViewData
		{
			get => _infoViewData;
			set => Set(ref _infoViewData, value);
		}

		public string Title => CommonResources.barcode_scanner_title;

		public void StartCommand()
		{
			_currentSaleService.SaleChanged += CurrentSaleServiceOnCurrentSaleChanged;
			ReloadSale();
		}

		public void StopCommand()
		{
			_currentSaleService.SaleChanged -= CurrentSaleServiceOnCurrentSaleChanged;
		}

		public void SelectUnitRequestResult(int selectedUnitIndex, Product priceListItem, decimal? amount)
		{
			// Amount still available for the product given the current sale, computed with the
			// default sale unit's ratio; only the composite check below uses it.
			var defaultAmount = priceListItem.AmountForAddingToSale(priceListItem.DefaultUnitForSale.BaseToUnitRatio, _currentSaleService.CurrentSale);

			// Composites with several components skip unit choice and open composite creation, so
			// selectedUnitIndex is ignored on this path.
			if (priceListItem.IsComposite && priceListItem.IsCompositeWithMultipleComponents())
			{
				// Composites need at least one whole unit available: 0.5 remaining is rejected
				// here, while ProductByBarcodeSelectedCommand rejects only zero or less.
				if (!_userService.CurrentDepartment.IsAllowSubzeroSalesForProduct(priceListItem) && defaultAmount < 1m)
				{
					ToastRequest.OnNext(new ToastRequestedArgs(CommonResources.subzero_sales_not_allowed));
					ResumeScanningRequest.OnNext();
					return;
				}

				ShowCompositeCreationRequested.OnNext((priceListItem.Components, priceListItem));

				return;
			}

			// The index follows the order of SaleUnits, the same order used to build the unit
			// labels; an index past the end throws.
			var productUnit = priceListItem.SaleUnits.ElementAt(selectedUnitIndex);

			// Components stay null here, since only composite creation supplies them.
			ShowItemRequest.OnNext(new ShowItemRequestArgs(priceListItem.Id, productUnit.Title, priceListItem.TryGetPriceForUnit(productUnit), productUnit.BaseToUnitRatio, amount, null));

			// A scan is logged as successful only after the item request has been raised.
			_analyticsService.ScanningPriceListItemBarcode(true);
		}

		public async Task ItemScannedCommand(string barcode)
		{
			// Parsing and lookup run as a separate task, so the requests below may be raised on a
			// thread other than the caller's.
			await Task.Factory.StartNew(() =>
			{
				// When the tenant has no entry, TryGetValue leaves the prefixes null, and
				// Barcode.Parse receives that null.
				Config.WeightBarcodePrefixes.TryGetValue(_accountContext.Account.AccountId.Tenant, out var weightBarcodePrefixes);

				var parsedBarcode = Barcode.Parse(barcode, weightBarcodePrefixes);

				var itemsByBarcode = _priceList.GetPriceListItemsByBarcode(parsedBarcode, false);

				// Only a null result is treated as not found; that path toasts, resumes scanning
				// and logs a failed scan.
				if (itemsByBarcode == null)
				{
					ToastRequest.OnNext(new ToastRequestedArgs(FromAndroidResources.item_not_found));
					ResumeScanningRequest.OnNext();

					_analyticsService.ScanningPriceListItemBarcode(false);

					return;
				}

				// Several products sharing the barcode go to the view for a choice, together with
				// the parsed barcode so that ProductByBarcodeSelectedCommand can still use any
				// weight. A single match continues directly.
				if (itemsByBarcode.Length > 1)
					ProductsByBarcodeSelectionRequest.OnNext((itemsByBarcode, parsedBarcode));
				else
					ProductByBarcodeSelectedCommand(itemsByBarcode.First(), parsedBarcode);
			}).ConfigureAwait(false);
		}

		/// <summary>
		/// Checks run in order: supplier validity, then stock, then unit choice. Each failed check
		/// toasts and requests that scanning resume.
		/// </summary>
		public void ProductByBarcodeSelectedCommand(Product priceListItem, Barcode barcode)
		{
			// This error resumes scanning, like the stock error below.
			if (!priceListItem.HasAllValidSuppliers())
			{
				ToastRequest.OnNext(new ToastRequestedArgs(CommonResources.error_composite_items_no_supplier));
				ResumeScanningRequest.OnNext();
				return;
			}

			// Rejects when the department forbids subzero sales for this product and the amount
			// still available is zero or below.
			if (!_userService.CurrentDepartment.IsAllowSubzeroSalesForProduct(priceListItem) && priceListItem.AmountForAddingToSale(priceListItem.DefaultUnitForSale.BaseToUnitRatio, _currentSaleService.CurrentSale) <= decimal.Zero)
			{
				ToastRequest.OnNext(new ToastRequestedArgs(CommonResources.subzero_sales_not_allowed));
				ResumeScanningRequest.OnNext();

				return;
			}

			// Only weight barcodes carry an amount; every other barcode kind yields null.
			var amount = (barcode as Barcode.Weight)?.Amount;

			// With a single sale unit the choice is skipped by passing index 0.
			if (priceListItem.SaleUnits.Length == 1)
				SelectUnitRequestResult(0, priceListItem, amount);
			else
				SelectUnitRequest.OnNext(Tuple.Create(priceListItem.SaleUnits.Select(t => t.GetLongestTitleWithAccountingUnitAndPrice(priceListItem)).ToArray(),
													  priceListItem,
													  amount));
		}

		/// <summary>
		/// A null list or null product is treated as no result: scanning resumes and no item is
		/// requested.
		/// </summary>
		public void CompositeCreationClosedCommand(List<SaleItemComponent> components, Product product)
		{
			if (components == null || product == null)
			{
				ResumeScanningRequest.OnNext();
				return;
			}

			// The item uses the accounting unit and no weight amount. For a composite containing
			// sub-composites, the list is rebuilt from ComponentsWithoutSubComposites, dropping
			// entries whose price-list product is itself composite. Otherwise the components
			// passed in are used unchanged.
			ShowItemRequest?.OnNext(new ShowItemRequestArgs(product.Id,
															product.AccountingUnit.Title,
															product.TryGetPriceForUnit(product.AccountingUnit),
															product.AccountingUnit.BaseToUnitRatio,
															null,
															product.IsComposite && product.ContainsSubComposites() ? product.ComponentsWithoutSubComposites().Where(t => !_priceList.GetPriceListItemByServerId(t.ProductId).IsComposite).ToList() : components));
		}

		public void ShowAddedItemsCommand()
		{
			// Scanning is paused before the added-items view is requested; DialogClosedCommand
			// later reloads the sale and resumes scanning.
			PauseScanningRequest.OnNext();
			ShowAddedItemsRequest.OnNext();
		}

		public void DialogClosedCommand()
		{
			// The sale is reloaded before scanning resumes, so the banner reflects changes made
			// while the dialog was open.
			ReloadSale();
			ResumeScanningRequest.OnNext();
		}

		private void ReloadSale()
		{
			var sale = _currentSaleService.CurrentSale;

			// Banner data is null for an empty sale. Otherwise it pairs the formatted item count
			// with the formatted total and the tenant's currency symbol.
			ViewData = sale.Items.Count > 0 ? new InfoViewData(ValuesConverter.GetFormatCount(sale.Items.Count), ValuesConverter.GetFormatPriceWithCurrency(sale.Payment.Total, _tenantContext.Tenant.GetCurrencySymbol()))
											: null;
		}

		private void CurrentSaleServiceOnCurrentSaleChanged(object sender, SaleChangedArgs currentSaleChangedArgs)
		{
			ReloadSale();
		}

		/// <summary>
		/// Immutable arguments for showing a product to add: its server id, the unit title, that
		/// unit's price if any, the unit's base ratio, an optional weight amount and optional
		/// composite components.
		/// </summary>
		public sealed class ShowItemRequestArgs
		{
			public ShowItemRequestArgs(Guid productServerId, string unitTitle, decimal? unitPrice, decimal baseToUnitRatio, decimal? amount, List<SaleItemComponent> components)
			{
				ProductServerId = productServerId;
				UnitTitle = unitTitle;
				UnitPrice = unitPrice;
				BaseToUnitRatio = baseToUnitRatio;
				Amount = amount;
				Components = components;
			}

			public Guid ProductServerId { get; }
			public string UnitTitle { get; }
			public decimal? UnitPrice { get; }
			public decimal BaseToUnitRatio { get; }
			public decimal? Amount { get; }
			public List<SaleItemComponent> Components { get; }
		}
	}
}
