/*
 * Backs the dialog that adds one price-list product to the current sale. The two static Create
 * factories find the product, either by a parsed barcode or by server id, and pick a starting
 * quantity. They then call the private constructor, which sets Adding mode and a right-button
 * title that follows UnitPrice. RightButtonClickedCommand runs a chain of guards; each failing
 * guard raises a dialog request or toast and returns. Only when every guard passes does it build a
 * SaleItem and pass it to the current-sale service, and state such as Amount, Components and
 * UnitPrice lives in the ItemViewModel base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Scale1CConnector;
using Tools;

namespace Cydevel.Core.Features.Sale.ViewModels.Item
{
    [SafeInvoke]
    internal sealed class AddItemViewModel : ItemViewModel, IAddItemViewModel
    {
        #region Instance Fields
        private readonly ReactiveProperty<string> _rightButtonTitle;

        /// <summary>
        /// Tags the confirm dialog raised when subzero sales are refused; nameof makes its value
        /// the field's own name.
        /// </summary>
        private const string _subzeroSalesNotAllowedDialogTag = nameof(_subzeroSalesNotAllowedDialogTag);
        #endregion

        #region Static Methods and Operators

        /// <summary>
        /// Requires non-null currentSaleService and priceList and a non-blank barcode, while
        /// accountContext is dereferenced unchecked; the first barcode match, product[0], becomes
        /// the item.
        /// </summary>
        public static AddItemViewModel Create(AccountContext accountContext, ICydevelFiscalService cydevelFiscalService, ICurrentSaleService currentSaleService, IUserService userService, IPriceList priceList, string unitTitle, decimal? unitPrice, decimal baseToUnitRatio, string productBarcode, List<SaleItemComponent> components, IScale1CService scaleService, IGlobalAlertDialogService globalAlertDialogService, IAnalyticsService analyticsService, TenantContext tenantContext)
        {
            if (currentSaleService is null)
                throw new ArgumentNullException(nameof(currentSaleService));

            if (priceList is null)
                throw new ArgumentNullException(nameof(priceList));

            if (string.IsNullOrWhiteSpace(productBarcode))
                throw new ArgumentException(nameof(productBarcode));

            // Weight-barcode prefixes are looked up per tenant; when the tenant has no entry,
            // TryGetValue leaves weightPrefixes null and Barcode.Parse receives null.
            Config.WeightBarcodePrefixes.TryGetValue(accountContext.Account.AccountId.Tenant, out int[]? weightPrefixes);
            var barcode = Barcode.Parse(productBarcode, weightPrefixes);
            
            var product = priceList.GetPriceListItemsByBarcode(barcode, false);

            // Starting amount rules, in order: scale on and weighted gives 0, so the scale
            // supplies it; a negative or at least 1 gives 1; a ratio other than 1 with a below 1
            // gives 0; a marked product or any marked component gives 1; otherwise a. For example,
            // a = 0.4 with ratio 1 and nothing marked stays 0.4, a = 3 becomes 1, and a = 0.4 with
            // ratio 1000 becomes 0.
            return new AddItemViewModel(
                priceList,
                cydevelFiscalService,
                currentSaleService,
                userService,
                product[0],
                amount: product[0]
                    .Amount(baseToUnitRatio)
                    .Let(a => userService.ApplicationSettings.ScaleOn && product[0].IsWeighted
                        ? 0
                        : a is < 0 or >= 1
                            ? 1
                            : baseToUnitRatio != 1 && a < 1
                                ? 0
                                : product[0].IsMarked || product[0].Components.Any(t => priceList.GetPriceListItemByServerId(t.ProductId).IsMarked)
                                    ? 1
                                    : a),
                discountType: DiscountType.Absolute,
                discount: 0,
                unitPrice: unitPrice,
                unitTitle: unitTitle,
                baseToUnitRatio: baseToUnitRatio,
                components: components,
                scaleService: scaleService,
                globalAlertDialogService: globalAlertDialogService,
                analyticsService,
                tenantContext);
        }

        public static AddItemViewModel Create(ICydevelFiscalService cydevelFiscalService, ICurrentSaleService currentSaleService, IUserService userService, IPriceList priceList, string unitTitle, decimal? unitPrice, decimal baseToUnitRatio, Guid productServerId, List<SaleItemComponent> components, IScale1CService scaleService, IGlobalAlertDialogService globalAlertDialogService, IAnalyticsService analyticsService, TenantContext tenantContext)
        {
            if (currentSaleService is null)
                throw new ArgumentNullException(nameof(currentSaleService));

            if (priceList is null)
                throw new ArgumentNullException(nameof(priceList));

            var product = priceList.GetPriceListItemByServerId(productServerId);

            // Same rules as the barcode factory, except that the amount comes from
            // AmountForAddingToSale using the current sale and components. Also, the scale rule
            // skips marked products, so a marked weighted product falls through to the later rules
            // and gets 1 or less.
            return new AddItemViewModel(
                priceList,
                cydevelFiscalService,
                currentSaleService,
                userService,                
                product,
                amount: product.AmountForAddingToSale(baseToUnitRatio, currentSaleService.CurrentSale, components).Let(a => userService.ApplicationSettings.ScaleOn && product.IsWeighted && !product.IsMarked
                    ? 0
                    : a is < 0 or >= 1
                        ? 1
                        : baseToUnitRatio != 1 && a < 1
                            ? 0
                            : product.IsMarked || product.Components.Any(t => priceList.GetPriceListItemByServerId(t.ProductId).IsMarked)
                                ? 1
                                : a),
                discountType: DiscountType.Absolute,
                discount: 0,
                unitPrice: unitPrice,
                unitTitle: unitTitle,
                baseToUnitRatio: baseToUnitRatio,
                components: components,
                scaleService: scaleService,
                globalAlertDialogService: globalAlertDialogService,
                analyticsService,
                tenantContext);
        }
        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// unitPrice is passed for two base constructor arguments in a row.
        /// </summary>
        AddItemViewModel(IPriceList priceList, ICydevelFiscalService cydevelFiscalService, ICurrentSaleService currentSaleService, IUserService userService, Product priceListItem, decimal amount, DiscountType discountType, decimal discount, decimal? unitPrice, string unitTitle, decimal baseToUnitRatio, List<SaleItemComponent> components, IScale1CService scaleService, IGlobalAlertDialogService globalAlertDialogService, IAnalyticsService analyticsService, TenantContext tenantContext)
            : base(priceList, cydevelFiscalService, currentSaleService, userService, priceListItem, amount, discountType, discount, unitPrice, unitPrice, unitTitle, baseToUnitRatio, components, scaleService, globalAlertDialogService, analyticsService, tenantContext)
        {
            // Recomputed whenever UnitPrice changes. With a price the button reads ADD; without
            // one it offers a custom price, matching RightButtonClickedCommand, which opens the
            // custom-price flow while UnitPrice is null.
            _rightButtonTitle = CreateReactiveProperty(nameof(RightButtonTitle), () =>
            {
                if (UnitPrice is not null)
                {
                    return CommonResources.common_ADD_CAPS;
                }

                return CommonResources.custom_price.ToUpper();
            }, nameof(UnitPrice));

            ItemViewModelMode = ItemViewModelMode.Adding;
        }
        #endregion
        #region Properties
        public override string LeftButtonTitle => CommonResources.common_cancel.ToUpper();

        public override string RightButtonTitle => _rightButtonTitle.Value;
        #endregion

        #region Explicit Interface Properties
        #endregion

        #region Methods

        public override void CreateCommand(decimal? amount)
        {
            base.CreateCommand(amount);
            // Same condition as the subzero guard in RightButtonClickedCommand: the department
            // forbids subzero sales for this product and the quantity still available, after what
            // the current sale holds, is zero or less.
            NoProductAmountVisible = !UserService.CurrentDepartment.IsAllowSubzeroSalesForProduct(PriceListItem) && PriceListItem.AmountForAddingToSale(BaseToUnitRatio, CurrentSaleService.CurrentSale, Components) <= 0;
        }

        /// <summary>
        /// The left button only closes the dialog; nothing is awaited.
        /// </summary>
        public override async Task LeftButtonClickedCommand() => CloseCommand();
        public override async Task RightButtonClickedCommand()
        {
            // Inactive is set just before the item is built and is not cleared in this class, so
            // repeated clicks after a successful add do nothing.
            if (Inactive)
            {
                return;
            }

            if (UnitPrice is null)
            {
                // A missing price diverts to custom-price entry instead of adding.
                CustomPriceButtonClickedCommand();
                return;
            }

            if (Amount == 0)
            {
                ToastRequested?.OnNext(new ToastRequestedArgs(CommonResources.error_zero_amount));
                return;
            }

            // A composite product with no components yet gets them from its price-list definition.
            // Each component takes the title and ratio of the matching unit, falling back to the
            // product's own unit title and a ratio of 1. This must happen before the subzero check
            // and the component marking checks, because both read Components.
            if (PriceListItem.IsComposite && Components is null)
            {
                Components ??= PriceListItem.Components.Select(c => new { c, product = PriceList.GetPriceListItemByServerId(c.ProductId) }).Select(a => new SaleItemComponent
                {
                    ProductId = a.c.ProductId,
                    Amount = a.c.Amount,
                    UnitTitle = a.product.Units.FirstOrDefault(u => u.Id == a.c.Unit.Id)?.Title ?? a.product.UnitTitle,
                    BaseToUnitRatio = a.product.Units.FirstOrDefault(u => u.Id == a.c.Unit.Id)?.BaseToUnitRatio ?? 1,
                    IsMarked = a.product.IsMarked,
                    IsExcisable = a.product.IsExcisable
                }).ToList();
            }
            
            if (!UserService.CurrentDepartment.IsAllowSubzeroSalesForProduct(PriceListItem) && PriceListItem.AmountForAddingToSale(BaseToUnitRatio, CurrentSaleService.CurrentSale, Components) <= 0)
            {
                // The cancelable confirm dialog carries the tag so its reply can be matched, and
                // the item is not added on this pass.
                ConfirmDialogRequest.OnNext(new ConfirmDialogRequestedArgs(_subzeroSalesNotAllowedDialogTag, CommonResources.subzero_sales_not_allowed, cancelable: true));
                return;
            }

            // A marked product cannot be added until CurrentSaleItemMarkingCode is non-blank, so a
            // scan is requested first.
            if (PriceListItem.IsMarked && string.IsNullOrWhiteSpace(CurrentSaleItemMarkingCode))
            {
                ShowMarkedCodeScanningDialogRequest.OnNext(PriceListItem.Title!);
                return;
            }

            if (PriceListItem.IsComposite && Components.Any(t => PriceList.GetPriceListItemByServerId(t.ProductId).IsMarked))
            {
                // Refreshes each component's IsMarked from the price list before counting scanned
                // codes.
                Components = Components
                    .Do(t => t.IsMarked = PriceList.GetPriceListItemByServerId(t.ProductId).IsMarked).ToList();

                // A marked component needs floor(Amount) codes when its ratio is 1, otherwise one
                // code. Amount 2.7 at ratio 1 needs 2 codes, while any amount at ratio 0.5 needs
                // 1. The first short component triggers a scan request for that count.
                var unscannedComponent = Components.FirstOrDefault(t => t.IsMarked && (t.MarkingCodes is null || t.MarkingCodes!.Count < (t.BaseToUnitRatio == 1 ? Math.Floor(t.Amount) : 1)));
                if (unscannedComponent is not null)
                {
                    ShowComponentMarkedCodeScanningDialogRequest.OnNext(new ComponentMarkingCodesRequest().Apply(t =>
                    {
                        t.Title = PriceList.GetPriceListItemByServerId(unscannedComponent.ProductId).Title!;
                        t.Amount = unscannedComponent.BaseToUnitRatio == 1 ? (int)Math.Floor(unscannedComponent.Amount) : 1;
                    }));
                    return;
                }

                // Collects every code already scanned for marked components, so duplicates can be
                // checked against the sale.
                var allCurrentComponentsCodes = new List<string>();
                for (var i = 0; i < Components.Count; i++)
                {
                    if (Components[i].IsMarked && Components[i].MarkingCodes is not null)
                    {
                        allCurrentComponentsCodes.AddRange(Components[i].MarkingCodes!);
                    }
                }

                // Refuses the add when a marked sale item already holds this item's code or any of
                // the component codes.
                if (CurrentSaleService.CurrentSale.Items.Any(t => t.IsMarked && (t.MarkingCode == CurrentSaleItemMarkingCode || allCurrentComponentsCodes.Contains(t.MarkingCode!))))
                {
                    ToastRequested?.OnNext(new ToastRequestedArgs(CommonResources.marking_code_already_in_sale));
                    return;
                }

                for (var i = 0; i < allCurrentComponentsCodes.Count; i++)
                {
                    // A component code already used inside a component of an existing sale item
                    // clears the codes on every component, not only the clashing one, so all of
                    // them must be scanned again.
                    if (CurrentSaleService.CurrentSale.Items.Any(t => t.Components is not null && t.Components!.Count() > 0 && t.Components!.Any(c => c.IsMarked && c.MarkingCodes is not null && c.MarkingCodes!.Contains(allCurrentComponentsCodes[i]))))
                    {
                        Components = Components
                            .Do(t => t.MarkingCodes = new List<string>()).ToList();
                            
                        ToastRequested?.OnNext(new ToastRequestedArgs(CommonResources.marking_code_already_in_sale_components));
                        return;
                    }
                }
            }

            // Set before building the item, so a click during the await below is ignored.
            Inactive = true;
            
            // UnitPrice is non-null here because of the earlier check. A missing InitialUnitPrice
            // becomes 0, and when Components is still null the components are rebuilt from the
            // price list the same way as above.
            var saleItem = new SaleItem(Guid.NewGuid(), PriceListItem.Id, PriceListItem.Title!, UnitPrice.Value, InitialUnitPrice ?? default, DiscountType, InternalDiscount,
                Amount,
                UnitTitle,
                BaseToUnitRatio,
                Components?.ToArray() ?? PriceListItem.Components.Select(c => new { c, product = PriceList.GetPriceListItemByServerId(c.ProductId) }).Select(a => new SaleItemComponent
                {
                    ProductId = a.c.ProductId,
                    Amount = a.c.Amount,
                    UnitTitle = a.product.Units.FirstOrDefault(u => u.Id == a.c.Unit.Id)?.Title ?? a.product.UnitTitle,
                    BaseToUnitRatio = a.product.Units.FirstOrDefault(u => u.Id == a.c.Unit.Id)?.BaseToUnitRatio ?? 1,
                    IsMarked = a.product.IsMarked,
                    IsExcisable = a.product.IsExcisable
                }).ToArray(),
                barcodes: PriceListItem.Barcodes,
                article: PriceListItem.Article,
                isPriceSetManually: IsPriceSetManually,
                isMarked: PriceListItem.IsMarked,
                isExcisable: PriceListItem.IsExcisable,
                markingCode: CurrentSaleItemMarkingCode
            );

            // Cleared before adding, so the next product does not reuse this marking code.
            CurrentSaleItemMarkingCode = null;
            
            // The add is started first, and the toast and close are requested before it is
            // awaited, so the dialog closes without waiting for it to finish.
            var added = CurrentSaleService.AddItemToSale(CurrentSaleService.CurrentSale, saleItem);
            OnToastRequested(new ToastRequestedArgs(CommonResources.element_added_to_report));
            OnWindowCloseRequest();
            await added;
        }

        /// <summary>
        /// When subzero sales are off, the amount is capped at the quantity still available for
        /// this product, counting what the current sale and its components already take.
        /// </summary>
        protected override decimal GetMaxAmountWhenDisabledSubzeroSales() => PriceListItem.AmountForAddingToSale(BaseToUnitRatio, CurrentSaleService.CurrentSale, Components);
        #endregion

    }
}
