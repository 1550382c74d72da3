/*
 * Backs the screen for adding or editing one product line in the current sale. It holds the
 * amount, discount and unit price, keeps the discount consistent as those change, and raises
 * property notifications and view requests for the UI. Subclasses supply the button titles, the
 * actions of the two main buttons and the stock ceiling used when subzero sales are off.
 * CreateCommand sets the visibility flags and the amount ceiling, StartCommand then subscribes to
 * scanned barcodes and may poll a scale every two seconds, and StopCommand undoes both. Discounts
 * are kept in UI form (a percent from 0 to 100) and converted to the calculator's internal form (a
 * fraction) at each calculator call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Fiscal;
using static Cydevel.Core.Features.Fiscal.Barcode;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Item.ViewModels.Sale.Features;
using Cydevel.Core.Resources.Strings;
using Newtonsoft.Json;
using Scale1CConnector;

#pragma warning disable 67

namespace Cydevel.Core.Features.Sale.ViewModels.Item
{
    /// <summary>
    /// Derived classes decide what the left and right buttons do; both marking code paths call
    /// those commands once a code is stored.
    /// </summary>
    internal abstract class ItemViewModel : NotifyObject, IItemViewModel
    {
        private readonly ICydevelFiscalService _cydevelFiscalService;
        protected readonly IUserService UserService;
        protected readonly PriceList.IPriceList PriceList;
        private readonly IScale1CService _scaleService;
        private readonly IGlobalAlertDialogService _globalAlertDialogService;
        private readonly IAnalyticsService _analyticsService;
        private readonly TenantContext _tenantContext;
        /// <summary>
        /// Backing amount in the selected unit; the constructor writes it directly, so the range
        /// check in the Amount setter is not applied to the initial value.
        /// </summary>
        private decimal _amount;
        /// <summary>
        /// Discount as shown in the UI: an absolute sum, or a percent from 0 to 100;
        /// InternalDiscount divides the percent by 100 before it reaches the calculator.
        /// </summary>
        private decimal _discount;
        private DiscountType _discountType;
        private bool _inactive;
        private bool _customPriceButtonVisible;
        private decimal? _unitPrice;
        private bool _noProductMessageVisible;
        private bool _noPriceMessageVisible;
        private bool _warningLayoutVisible;
        private bool _scaleIconVisible;
        private bool _infoButtonVisible;
        private bool _noProductAmountVisible;
        /// <summary>
        /// Fires every 2000 ms while scale polling is active; each tick reads the scale through
        /// TimerOnElapsed.
        /// </summary>
        private readonly Timer _timer;
        /// <summary>
        /// Counts consecutive negative scale readings; the third in a row ends polling and shows
        /// the scale error dialog.
        /// </summary>
        private int _getWeightTryCount;
        /// <summary>
        /// Set when CreateCommand received a positive, valid amount, so StartCommand does not let
        /// the scale overwrite it.
        /// </summary>
        private bool _ignoreScale;
        /// <summary>
        /// Tag that ties the scale error confirm dialog to its answer in ConfirmDialogResult.
        /// </summary>
        private const string _errorGettingScaleTag = nameof(_errorGettingScaleTag);
        private bool _barcodeAmountValid;
        /// <summary>
        /// Upper bound for the amount; starts at one million and is lowered by CreateCommand when
        /// subzero sales are not allowed for the product.
        /// </summary>
        private decimal _maxAmount = 1_000_000;
        /// <summary>
        /// Amount passed to CreateCommand, kept so StartCommand can decide whether the amount field
        /// should get focus.
        /// </summary>
        private decimal _barcodeAmount;
        /// <summary>
        /// Last accepted DataMatrix code, stored just before the left or right button command runs
        /// so the subclass can read it.
        /// </summary>
        protected string CurrentSaleItemMarkingCode;
        /// <summary>
        /// Component lines for a composite product; may be null, in which case
        /// CompositeButtonClickedCommand builds them from the product.
        /// </summary>
        protected List<SaleItemComponent> Components;
        /// <summary>
        /// Backs RightButtonBlocked, re-evaluated whenever NoProductAmountVisible, Amount or
        /// UnitPrice changes.
        /// </summary>
        private readonly ReactiveProperty<bool> _rightButtonBlocked;

        protected ItemViewModel(
            PriceList.IPriceList priceList,
            ICydevelFiscalService cydevelFiscalService,
            ICurrentSaleService currentSaleService,
            IUserService userService,
            Product priceListItem,
            decimal amount,
            DiscountType discountType,
            decimal discount,
            decimal? unitPrice,
            decimal? initialUnitPrice,
            string unitTitle,
            decimal baseToUnitRatio,
            List<SaleItemComponent> components,
            IScale1CService scaleService,
            IGlobalAlertDialogService globalAlertDialogService,
            IAnalyticsService analyticsService,
            TenantContext tenantContext)
        {
            CurrentSaleService = currentSaleService ?? throw new ArgumentNullException(nameof(currentSaleService));
            _cydevelFiscalService = cydevelFiscalService ?? throw new ArgumentNullException(nameof(cydevelFiscalService));
            UserService = userService ?? throw new ArgumentNullException(nameof(userService));
            PriceList = priceList ?? throw new ArgumentNullException(nameof(priceList));
            _timer = new Timer(2000);
            Components = components;
            UnitTitle = unitTitle;
            BaseToUnitRatio = baseToUnitRatio;
            PriceListItem = priceListItem;
            _amount = amount;
            _discountType = discountType;
            _scaleService = scaleService;
            _globalAlertDialogService = globalAlertDialogService ?? throw new ArgumentNullException(nameof(globalAlertDialogService));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _tenantContext = tenantContext ?? throw new ArgumentNullException(nameof(tenantContext));
            // The incoming discount is in internal form; converting it here needs _discountType,
            // which is set a few lines above.
            _discount = ToUiDiscount(discount, discountType);
            // Goes through the setter, which recalculates _discount from the amount and discount
            // type already set; a null unitPrice returns early there because _unitPrice is already
            // null.
            UnitPrice = unitPrice;
            InitialUnitPrice = initialUnitPrice;
            InitialUnitPriceVisible = true;

            // Blocked only when a price exists and either the amount is zero or less or the
            // no-stock-amount message shows; with no price the button stays enabled. Example:
            // UnitPrice 10 and Amount 0 give true.
            _rightButtonBlocked = CreateReactiveProperty(
                nameof(RightButtonBlocked),
                () => UnitPrice.HasValue && (NoProductAmountVisible || (Amount <= 0)),
                nameof(NoProductAmountVisible),
                nameof(Amount),
                nameof(UnitPrice));
        }

        /// <summary>
        /// Handles exceptions caught around guarded methods: reports the error to analytics and
        /// shows its text in a dialog, swallows any exception from those two steps, and requests
        /// the window to close in every case.
        /// </summary>
        public void OnSafeInvokeException(MethodBoundaryAspect.Fody.Attributes.MethodExecutionArgs args)
        {
            try
            {
                _analyticsService.Error(args.Exception);

                _globalAlertDialogService.ShowDialog(args.Exception?.ToString());
            }
            catch (Exception)
            {
            }
            finally
            {
                WindowCloseRequested.OnNext(null);
            }
        }

        public ViewRequest<string> ShowMarkedCodeScanningDialogRequest { get; } = new ViewRequest<string>();

        public ViewRequest<ComponentMarkingCodesRequest> ShowComponentMarkedCodeScanningDialogRequest { get; } =
            new ViewRequest<ComponentMarkingCodesRequest>();

        public ViewRequest ScannerRequested { get; } = new ViewRequest();

        public ViewRequest<OpenItemAmountOnTradePointRequestedArgs> OpenItemAmountOnTradePointRequested { get; } =
            new ViewRequest<OpenItemAmountOnTradePointRequestedArgs>();

        public ViewRequest<CustomPriceDialogRequestedArgs> CustomPriceDialogRequested { get; } =
            new ViewRequest<CustomPriceDialogRequestedArgs>();

        public ViewRequest WindowCloseRequested { get; } = new ViewRequest();

        public ViewRequest<ToastRequestedArgs> ToastRequested { get; } = new ViewRequest<ToastRequestedArgs>();

        public ViewRequest<List<SaleItemComponent>> CompositeItemsScreenRequest { get; } =
            new ViewRequest<List<SaleItemComponent>>();

        public ViewRequest AmountFocusRequested { get; } = new ViewRequest();

        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequest { get; } =
            new ViewRequest<ConfirmDialogRequestedArgs>();

        public abstract string LeftButtonTitle { get; }

        public abstract string RightButtonTitle { get; }

        /// <summary>
        /// Set by the subclass; Editing routes an accepted marking code to the left button command,
        /// any other mode to the right one.
        /// </summary>
        protected ItemViewModelMode ItemViewModelMode { get; set; }

        /// <summary>
        /// Once true, the setters of the favorite flag, discount, discount type and unit price, and
        /// the plus, minus and close commands, return without effect.
        /// </summary>
        public bool Inactive
        {
            get => _inactive;
            protected set
            {
                if (_inactive == value)
                {
                    return;
                }

                _inactive = value;
                OnPropertyChanged(nameof(Inactive));
            }
        }

        /// <summary>
        /// Stock ceiling the subclass supplies to CreateCommand when the department forbids selling
        /// this product below zero.
        /// </summary>
        protected abstract decimal GetMaxAmountWhenDisabledSubzeroSales();

        public abstract Task LeftButtonClickedCommand();

        public abstract Task RightButtonClickedCommand();

        /// <summary>
        /// Registered by StartCommand. The barcode is marked handled before any check, so every
        /// barcode reaching this handler is consumed even when it matches nothing.
        /// </summary>
        protected void CydevelFiscalServiceOnBarcodeScanned(object sender, BarcodeArgs barcodeScannedArgs)
        {
            if (barcodeScannedArgs.Handled)
            {
                return;
            }

            barcodeScannedArgs.Handled = true;

            // Marked products accept only a DataMatrix code; it is stored and then triggers the
            // left button while editing, otherwise the right button.
            if (PriceListItem.IsMarked)
            {
                if (!BarcodeParser.IsDataMatrixCode(barcodeScannedArgs.Barcode.BarcodeValue.Value))
                {
                    ToastRequested?.OnNext(new ToastRequestedArgs(
                        CommonResources.marking_code_invalid_format));
                    return;
                }

                CurrentSaleItemMarkingCode = barcodeScannedArgs.Barcode.BarcodeValue.Value;
                if (ItemViewModelMode == ItemViewModelMode.Editing)
                {
                    LeftButtonClickedCommand();
                }
                else
                {
                    RightButtonClickedCommand();
                }
            }
            else if (PriceListItem.IsComposite &&
                     PriceListItem.Components.Any(t => PriceList.GetPriceListItemByServerId(t.ProductId).IsMarked))
            {
                // Composite products containing a marked component ignore scanned barcodes here;
                // component codes arrive through ComponentMarkingCodeScannedCommand instead.
                return;
            }
            else if (barcodeScannedArgs.Barcode is Weight weight)
            {
                // A weight barcode of this product adds its weight to the current amount if the
                // sum passes the field validation; for example 0.5 plus a scanned 0.25 gives 0.75.
                var barcode =
                    PriceListItem.Barcodes.FirstOrDefault(barcodeScannedArgs.Barcode.AreSame);
                if (barcode != null)
                {
                    var amountBarcode = weight?.Amount ?? 0;
                    if (!ValidateAmountTextField(ValuesConverter.GetFormatCount(Amount + amountBarcode)))
                        return;

                    Amount += amountBarcode;
                }
            }
            else
            {
                // Any other barcode of this product adds one unit, under the same validation as
                // the plus button.
                var barcode = PriceListItem.Barcodes.FirstOrDefault(t =>
                    barcodeScannedArgs.Barcode.AreSame(t));
                if (barcode != null)
                {
                    IncrementAmountCommand();
                }
            }
        }

        /// <summary>
        /// Prepares the screen before StartCommand: sets the warning and button flags, fixes the
        /// amount ceiling and applies an amount passed in, such as one read from a barcode.
        /// </summary>
        public virtual void CreateCommand(decimal? amount)
        {
            CustomPriceButtonVisible = UserService.User.ChangePriceAbility;
            // Services never show the out-of-stock message; stock is read in the selected unit
            // through BaseToUnitRatio.
            NoProductMessageVisible = PriceListItem.Amount(BaseToUnitRatio) <= 0 && !PriceListItem.IsService;
            var unit = PriceListItem.Units.FirstOrDefault(t => t.Title == UnitTitle);
            // Shown when the product has no prices or none for the unit whose title matches
            // UnitTitle; if no unit matches, the lookup compares against a null id.
            NoPriceMessageVisible = PriceListItem.Prices.Count == 0 || PriceListItem.Prices.Select(x => x.Item1)
                .FirstOrDefault(t => t.UnitId == unit?.Id) == null;
            WarningLayoutVisible = NoProductMessageVisible || NoPriceMessageVisible;
            InfoButtonVisible = !PriceListItem.IsComposite && !PriceListItem.IsService;

            if (!UserService.CurrentDepartment.IsAllowSubzeroSalesForProduct(PriceListItem))
            {
                _maxAmount = GetMaxAmountWhenDisabledSubzeroSales();
            }

            // For a non-base unit, a ceiling below one drops to zero when less than one such unit
            // remains for adding or for editing, since these units accept whole numbers only.
            if (BaseToUnitRatio != 1 && _maxAmount < 1)
            {
                if (PriceListItem.AmountForAddingToSale(BaseToUnitRatio, CurrentSaleService.CurrentSale,
                        Components) < 1 || PriceListItem.AmountForEditingInSale(BaseToUnitRatio,
                        CurrentSaleService.CurrentSale, Components, PriceListItem.Id) < 1)
                {
                    _maxAmount = 0;
                }
            }

            if (amount.HasValue)
            {
                _barcodeAmount = amount.Value;
                // The amount is validated in text form, as if typed; an invalid amount sets Amount
                // to 0 instead of being rejected.
                var barcodeAmount = ValuesConverter.GetFormatCount(amount.Value, false);
                _barcodeAmountValid = ValidateAmountTextField(barcodeAmount);
                Amount = _barcodeAmountValid ? amount.Value : 0;
                // A positive passed amount takes priority over scale readings.
                if (Amount > 0)
                {
                    _ignoreScale = true;
                }
            }
        }

        public decimal GetValueForEmptyAmountField()
        {
            return 0;
        }

        protected Product PriceListItem { get; }

        protected ICurrentSaleService CurrentSaleService { get; }

        public string CurrencySymbol => _tenantContext.Tenant.GetCurrencySymbol();

        /// <summary>
        /// Opens the component screen with the current component list, or, when none is set, one
        /// built from the product's definition, where a unit not found among the product's units
        /// gets an empty title.
        /// </summary>
        public void CompositeButtonClickedCommand()
        {
            CompositeItemsScreenRequest.OnNext(Components ?? PriceListItem.Components.Select(t =>
                new SaleItemComponent
                {
                    Amount = t.Amount,
                    ProductId = t.ProductId,
                    UnitTitle = PriceListItem.Units.FirstOrDefault(x => x.Id == t.Unit.Id)?.Title ?? string.Empty,
                    SlotNumber = t.SlotNumber,
                }).ToList());
        }

        /// <summary>
        /// Toggling writes straight to the product and shows a toast; an inactive screen or an
        /// unchanged value does nothing.
        /// </summary>
        public bool IsFavoriteProduct
        {
            get => PriceListItem.IsFavorite;
            set
            {
                if (Inactive)
                {
                    return;
                }

                if (value == PriceListItem.IsFavorite)
                {
                    return;
                }

                PriceListItem.IsFavorite = value;
                OnPropertyChanged(nameof(IsFavoriteProduct));
                OnToastRequested(new ToastRequestedArgs(value
                    ? CommonResources.toast_item_added_to_favorites
                    : CommonResources.toast_item_removed_from_favorites));
            }
        }

        /// <summary>
        /// Accepts an amount when the calculator finds the current discount valid for it and it is
        /// strictly below _maxAmount, so an amount equal to the ceiling fails here.
        /// </summary>
        public bool AmountValidate(decimal amount)
        {
            return CurrentSaleService.SaleItemCalculator.IsValid(DiscountType, InternalDiscount, amount,
                       UnitPrice ?? 0) &&
                   amount < _maxAmount;
        }

        public decimal Amount
        {
            get => _amount;
            set
            {
                if (_amount == value)
                {
                    return;
                }

                // Negative values always throw; a value above the ceiling throws only when it is
                // not a decrease, so an amount already over the ceiling can still be lowered.
                // Example: ceiling 5, current 7, setting 6 succeeds, setting 8 throws.
                if (value < 0 || value > _maxAmount && value >= _amount)
                {
                    throw new ArgumentOutOfRangeException("invalid item Amount");
                }

                var oldValue = _amount;
                _amount = value;
                // The discount is recalculated from the old and new amounts and converted back to
                // UI form, since the calculator works in internal form.
                _discount = ToUiDiscount(
                    CurrentSaleService.SaleItemCalculator.GetDiscountForNewAmount(
                        DiscountType,
                        InternalDiscount,
                        UnitPrice ?? 0,
                        oldValue,
                        value),
                    DiscountType);
                OnPropertyChanged(nameof(Amount));
                OnPropertyChanged(nameof(Discount));
                OnPropertyChanged(nameof(TotalPrice));
                OnPropertyChanged(nameof(PriceDetail));
            }
        }

        /// <summary>
        /// Stops scale polling once the user changes the amount, so later readings no longer
        /// overwrite it, and hides the scale icon.
        /// </summary>
        public void AmountChangedByUserCommand()
        {
            ScaleIconVisible = false;
            _timer.Elapsed -= TimerOnElapsed;
            if (_timer.Enabled)
            {
                _timer.Stop();
            }
        }

        public void SetCompositeComponents(List<SaleItemComponent> components)
        {
            Components = components;
        }

        public decimal Discount
        {
            get => _discount;
            set
            {
                if (Inactive)
                {
                    return;
                }

                // Validation runs on the internal form before the unchanged-value check, so a
                // value equal to the current one is still checked.
                CurrentSaleService.SaleItemCalculator.Validate(DiscountType, ToInternalDiscount(value, DiscountType),
                    Amount, UnitPrice ?? 0);
                if (_discount == value)
                {
                    return;
                }

                _discount = value;
                OnPropertyChanged(nameof(Discount));
                OnPropertyChanged(nameof(TotalPrice));
                OnPropertyChanged(nameof(PriceDetail));
            }
        }

        public DiscountType DiscountType
        {
            get => _discountType;
            set
            {
                if (Inactive)
                {
                    return;
                }

                if (_discountType == value)
                {
                    return;
                }

                _discountType = value;
                // The discount number is kept across a type change rather than converted between
                // sum and percent.
                switch (_discountType)
                {
                    // Switching to Absolute keeps the number if the calculator accepts it as an
                    // absolute discount, otherwise it becomes the calculator's net price for a
                    // zero discount.
                    case DiscountType.Absolute:
                        _discount =
                            CurrentSaleService.SaleItemCalculator.IsValid(DiscountType.Absolute, _discount, Amount,
                                UnitPrice ?? 0)
                                ? _discount
                                : CurrentSaleService.SaleItemCalculator.NetPrice(DiscountType.Absolute, 0, Amount, UnitPrice ?? 0);
                        break;
                    case DiscountType.Percent:
                        // Switching to Percent keeps the number but caps it at 100, so an absolute
                        // 250 becomes 100 percent.
                        _discount = Math.Min(_discount, 100);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("invalid item discountType");
                }

                OnPropertyChanged(nameof(DiscountType));
                OnPropertyChanged(nameof(Discount));
                OnPropertyChanged(nameof(TotalPrice));
                OnPropertyChanged(nameof(PriceDetail));
            }
        }

        public string PriceDetail => GetSummaryText();

        public decimal? UnitPrice
        {
            get => _unitPrice;
            private set
            {
                if (Inactive)
                {
                    return;
                }

                // Negative prices throw; null means no price and PriceDetail shows the no-price
                // text for it.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("invalid unitPrice");
                }

                if (_unitPrice == value)
                {
                    return;
                }

                _unitPrice = value;
                // A new price recalculates the discount from the current discount, price and
                // amount so the two stay consistent.
                _discount =
                    ToUiDiscount(
                        CurrentSaleService.SaleItemCalculator.GetDiscout(DiscountType, InternalDiscount, value ?? 0,
                            Amount), DiscountType);
                OnPropertyChanged(nameof(UnitPrice));
                OnPropertyChanged(nameof(Discount));
                OnPropertyChanged(nameof(TotalPrice));
                OnPropertyChanged(nameof(PriceDetail));
            }
        }

        /// <summary>
        /// Starting price of the line; CustomPriceDialogResulted compares against it to set
        /// IsPriceSetManually.
        /// </summary>
        public decimal? InitialUnitPrice { get; }

        public string UnitTitle { get; set; }

        public decimal BaseToUnitRatio { get; set; }

        public bool InitialUnitPriceVisible { get; }

        public bool IsPriceSetManually { get; private set; }

        public bool CompositeMarkerVisible => PriceListItem.IsComposite;

        public bool ProductIsMarked => PriceListItem.IsMarked;

        /// <summary>
        /// Looks up each component in the price list by its server id to read its marking flag.
        /// </summary>
        public bool IsCompositeWithMarkedInside => PriceListItem.IsComposite &&
                                                   PriceListItem.Components.Any(t =>
                                                       PriceList.GetPriceListItemByServerId(t.ProductId).IsMarked);

        public string ProductArticle => PriceListItem.Article;

        public string ProductTitle => PriceListItem.Title;

        public string ProductPictureUrl => PriceListItem.PictureUrlWithBigSize();

        /// <summary>
        /// Joins all barcode values with commas and strips tabs, line feeds and carriage returns so
        /// the text stays on one line.
        /// </summary>
        public string ProductBarcode => Regex.Replace(
            string.Join(", ", PriceListItem.Barcodes.Select(t => t.Value)),
            "\\t|\\n|\\r",
            "");

        public bool ProductBarcodeVisible => PriceListItem.Barcodes.Length > 0;

        /// <summary>
        /// Line total from the calculator, with a missing price treated as zero.
        /// </summary>
        public decimal TotalPrice => CurrentSaleService.SaleItemCalculator.NetPrice(DiscountType, InternalDiscount,
            Amount, UnitPrice ?? 0);

        public bool SoftKeyboardOn => UserService.ApplicationSettings.SoftKeyboardOn;

        public string AmountTabTitle =>
            $"{CommonResources.common_amount.ToUpper()}, {UnitTitle}";

        public string DiscountTabTitle => $"{CommonResources.common_discount.ToUpper()}";

        public string NoInStoreMessage => !PriceListItem.IsComposite
            ? CommonResources.no_product_in_store
            : CommonResources.no_ingredient_in_store;

        public bool CustomPriceButtonVisible
        {
            get => _customPriceButtonVisible;
            protected set
            {
                if (_customPriceButtonVisible == value)
                {
                    return;
                }

                _customPriceButtonVisible = value;
                OnPropertyChanged(nameof(CustomPriceButtonVisible));
            }
        }

        public bool InfoButtonVisible
        {
            get => _infoButtonVisible;
            protected set
            {
                if (_infoButtonVisible == value)
                {
                    return;
                }

                _infoButtonVisible = value;
                OnPropertyChanged(nameof(InfoButtonVisible));
            }
        }

        public bool NoProductMessageVisible
        {
            get => _noProductMessageVisible;
            protected set
            {
                if (_noProductMessageVisible == value)
                {
                    return;
                }

                _noProductMessageVisible = value;
                OnPropertyChanged(nameof(NoProductMessageVisible));
            }
        }

        public bool NoProductAmountVisible
        {
            get => _noProductAmountVisible;
            protected set
            {
                if (_noProductAmountVisible == value)
                {
                    return;
                }

                _noProductAmountVisible = value;
                OnPropertyChanged(nameof(NoProductAmountVisible));
            }
        }

        /// <summary>
        /// The minus, amount and plus controls share one rule: locked when the no-stock-amount
        /// message shows or when the product, or one of its components, is marked.
        /// </summary>
        public bool MinusButtonBlocked => NoProductAmountVisible || ProductIsMarked || IsCompositeWithMarkedInside;

        public bool AmountBlocked => NoProductAmountVisible || ProductIsMarked || IsCompositeWithMarkedInside;

        public bool PlusButtonBlocked => NoProductAmountVisible || ProductIsMarked || IsCompositeWithMarkedInside;

        public bool RightButtonBlocked => _rightButtonBlocked.Value;

        public bool DiscountBlocked => NoProductAmountVisible;

        public string NoProductAmountText => CommonResources.subzero_sales_not_allowed;

        public bool NoPriceMessageVisible
        {
            get => _noPriceMessageVisible;
            protected set
            {
                if (_noPriceMessageVisible == value)
                {
                    return;
                }

                _noPriceMessageVisible = value;
                OnPropertyChanged(nameof(NoPriceMessageVisible));
            }
        }

        public bool WarningLayoutVisible
        {
            get => _warningLayoutVisible;
            protected set
            {
                if (_warningLayoutVisible == value)
                {
                    return;
                }

                _warningLayoutVisible = value;
                OnPropertyChanged(nameof(WarningLayoutVisible));
            }
        }

        public bool ScaleIconVisible
        {
            get => _scaleIconVisible;
            protected set
            {
                if (_scaleIconVisible == value)
                {
                    return;
                }

                _scaleIconVisible = value;
                OnPropertyChanged(nameof(ScaleIconVisible));
            }
        }

        /// <summary>
        /// Lowers by one unit but never below zero: 2.5 becomes 1.5, 0.4 becomes 0. The manual
        /// change ends scale polling first.
        /// </summary>
        public void DecrementAmountCommand()
        {
            if (Inactive)
            {
                return;
            }

            AmountChangedByUserCommand();
            if (Amount >= 1)
            {
                Amount--;
            }
            else
            {
                Amount = 0;
            }
        }

        /// <summary>
        /// The sum is validated as text before anything changes, so a rejected increment leaves
        /// both the amount and scale polling untouched.
        /// </summary>
        public void IncrementAmountCommand()
        {
            if (Inactive)
            {
                return;
            }

            if (!ValidateAmountTextField(ValuesConverter.GetFormatCount(Amount + 1)))
            {
                return;
            }

            AmountChangedByUserCommand();
            Amount++;
        }
        
        /// <summary>
        /// Chains the numeric input filter with a check of the text the field would hold after the
        /// edit, refusing edits that fail ValidateAmountTextField.
        /// </summary>
        public FilterFieldData AmountFilter(FilterFieldData filterFieldData)
        {
            return filterFieldData.AmountInputFilter().ValidateInputFilter((now, will) => ValidateAmountTextField(will));
        }

        private bool ValidateAmountTextField(string amountText)
        {
            // Composite products and non-base units allow whole numbers only, detected by the
            // current culture's decimal separator in the text.
            if (PriceListItem.IsComposite || BaseToUnitRatio != 1)
            {
                if (amountText.Contains(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator))
                {
                    return false;
                }
            }

            // Empty text counts as zero; the parsed value must lie between zero and the ceiling
            // inclusive. Example: ceiling 3 accepts 3 and rejects 4.
            var amount = string.IsNullOrEmpty(amountText) ? 0 : decimal.Parse(amountText);
            return amount >= 0 && amount <= _maxAmount;
        }

        /// <summary>
        /// Checks a discount typed in UI form against the current amount and price without changing
        /// any state.
        /// </summary>
        public bool DiscountValidate(decimal discount)
        {
            var discountType = DiscountType;
            return CurrentSaleService.SaleItemCalculator.IsValid(discountType, ToInternalDiscount(discount, discountType),
                Amount, UnitPrice ?? 0);
        }

        public void CloseCommand()
        {
            if (Inactive)
            {
                return;
            }

            // Marking the screen inactive before the close request makes a second close, and later
            // edits, do nothing.
            Inactive = true;
            OnWindowCloseRequest();
        }

        private string GetSummaryText()
        {
            // Builds text like price x amount with unit, adding a dash and the discount as a sum
            // when it is nonzero; a percent discount is turned into its absolute value for the
            // current amount and price.
            var value = UnitPrice == null
                ? CommonResources.common_no_price
                : $"{ValuesConverter.GetFormatPriceWithCurrency(UnitPrice.Value, PriceList.PartnerService.Tenant.GetCurrencySymbol())} x {ValuesConverter.GetFormatAmountWithUnit(Amount, UnitTitle)}";
            if (Discount != 0)
            {
                value +=
                    $" - {ValuesConverter.GetFormatPriceWithCurrency((DiscountType == DiscountType.Absolute ? Discount : CurrentSaleService.SaleItemCalculator.ConvertToAbsoluteDiscount(InternalDiscount, Amount, UnitPrice ?? 0)), PriceList.PartnerService.Tenant.GetCurrencySymbol())}";
            }

            return value;
        }

        /// <summary>
        /// Reads the scale on a background task and continues off the calling context. Negative
        /// readings count as failures: the first two only raise the count, the third unsubscribes
        /// the timer handler and, if the timer was running, stops it, resets the count and shows
        /// the scale error dialog.
        /// </summary>
        private async void GetWeightFromScale()
        {
            var weight = 0.0;
            await Task.Factory.StartNew(() => weight = _scaleService.Weight)
                .ConfigureAwait(false);

            if (weight < 0)
            {
                ScaleIconVisible = false;
                if (weight == -9 && _getWeightTryCount < 2)
                {
                    _getWeightTryCount++;
                    return;
                }

                if (_getWeightTryCount < 2)
                {
                    _getWeightTryCount++;
                    return;
                }

                _timer.Elapsed -= TimerOnElapsed;
                if (_timer.Enabled)
                {
                    _getWeightTryCount = 0;
                    _timer.Stop();
                    ConfirmDialogRequest.OnNext(
                        new ConfirmDialogRequestedArgs(
                            _errorGettingScaleTag,
                            CommonResources.error_getting_data_from_scale,
                            null,
                            CommonResources.common_disable,
                            CommonResources.common_cancel));
                }

                return;
            }

            // A non-negative reading resets the failure count.
            _getWeightTryCount = 0;
            // An unchanged weight only hides the scale icon.
            if (Amount == Convert.ToDecimal(weight))
            {
                ScaleIconVisible = false;
                return;
            }

            // The reading is applied only while the timer runs and within the ceiling, so a
            // reading that finishes after polling has stopped is discarded.
            if (_timer.Enabled && Convert.ToDecimal(weight) <= _maxAmount)
            {
                Amount = Convert.ToDecimal(weight);
                ScaleIconVisible = true;
            }
        }

        public virtual void ItemsAmountButtonClickedCommand()
        {
            OpenItemAmountOnTradePointRequested?.OnNext(new OpenItemAmountOnTradePointRequestedArgs(PriceListItem.Id));
        }

        public virtual void CustomPriceButtonClickedCommand()
        {
            // Opens the price dialog with the starting and current prices.
            CustomPriceDialogRequested?.OnNext(new CustomPriceDialogRequestedArgs(InitialUnitPrice, UnitPrice,
                InitialUnitPriceVisible));
        }

        public void CustomPriceDialogResulted(string newPrice)
        {
            // Blank input is ignored; a parsed price marks the line as manually priced whenever it
            // differs from InitialUnitPrice, then goes through the UnitPrice setter.
            if (string.IsNullOrWhiteSpace(newPrice))
            {
                return;
            }

            // Text that does not parse as a price leaves the price as it was.
            if (!ValuesConverter.TryParsePrice(newPrice, out var newPriceDecimal))
            {
                return;
            }

            IsPriceSetManually = InitialUnitPrice != newPriceDecimal;
            UnitPrice = newPriceDecimal;
        }

        /// <summary>
        /// Result of the marking code dialog; takes the same path as a marked barcode scanned
        /// directly.
        /// </summary>
        public void MarkingCodeScannedCommand(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                return;
            }

            if (!BarcodeParser.IsDataMatrixCode(code))
            {
                ToastRequested?.OnNext(new ToastRequestedArgs(
                    CommonResources.marking_code_invalid_format));
                return;
            }

            CurrentSaleItemMarkingCode = code;
            if (ItemViewModelMode == ItemViewModelMode.Editing)
            {
                LeftButtonClickedCommand();
            }
            else
            {
                RightButtonClickedCommand();
            }
        }

        /// <summary>
        /// Takes the codes scanned for one component, named by productTitle. Nothing happens if
        /// every code is blank; any code that is not a DataMatrix rejects the whole batch.
        /// </summary>
        public void ComponentMarkingCodeScannedCommand(List<string> codes, string productTitle)
        {
            if (codes.All(string.IsNullOrWhiteSpace))
            {
                return;
            }

            if (codes.Any(code => !BarcodeParser.IsDataMatrixCode(code)))
            {
                ToastRequested?.OnNext(new ToastRequestedArgs(
                    CommonResources.marking_code_invalid_format));
                return;
            }

            // A component already holding exactly these codes, same count and every one present,
            // counts as a duplicate: all components' codes are reset to empty lists and a toast is
            // shown.
            if (Components.Any(t =>
                t.IsMarked && t.MarkingCodes != null && t.MarkingCodes.All(codes.Contains) &&
                t.MarkingCodes.Count == codes.Count))
            {
                Components = Components.Do(t => t.MarkingCodes = new List<string>()).ToList();
                ToastRequested?.OnNext(new ToastRequestedArgs(
                    CommonResources.marking_code_already_in_sale_components));
                return;
            }

            // Gathers the codes already attached to this item's marked components to compare with
            // components of items already in the sale.
            var allCurrentComponentsCodes = new List<string>();
            for (var i = 0; i < Components.Count; i++)
            {
                if (Components[i].IsMarked && Components[i].MarkingCodes != null)
                {
                    allCurrentComponentsCodes.AddRange(Components[i].MarkingCodes);
                }
            }

            for (var i = 0; i < allCurrentComponentsCodes.Count; i++)
            {
                // A match in any sale item resets this item's component codes in the same way.
                if (CurrentSaleService.CurrentSale.Items.Any(t =>
                    t.Components != null && t.Components.Count() > 0 &&
                    t.Components.Any(c => c.IsMarked && c.MarkingCodes != null &&
                                          c.MarkingCodes.Contains(allCurrentComponentsCodes[i]))))
                {
                    Components = Components.Do(t => t.MarkingCodes = new List<string>()).ToList();
                    ToastRequested?.OnNext(new ToastRequestedArgs(
                        CommonResources.marking_code_already_in_sale_components));
                    return;
                }
            }

            // Codes go to the first marked component without codes whose product title equals
            // productTitle; if none matches, no component gets them, yet the right button command
            // still runs.
            for (var i = 0; i < Components.Count; i++)
            {
                if (Components[i].IsMarked &&
                    (Components[i].MarkingCodes == null ||
                     Components[i].MarkingCodes.All(t => string.IsNullOrWhiteSpace(t))) &&
                    PriceList.GetPriceListItemByServerId(Components[i].ProductId).Title == productTitle)
                {
                    Components[i].MarkingCodes = codes;
                    break;
                }
            }

            RightButtonClickedCommand();
        }

        public void StartCommand()
        {
            // Registers the barcode handler at price list item priority; StopCommand removes it.
            _cydevelFiscalService.AddBarcodeScannedHandler(CydevelFiscalServiceOnBarcodeScanned,
                FiscalBarcodeHandlerPriority.PriceListItem);

            if (!_ignoreScale)
            {
                if (UserService.ApplicationSettings.ScaleOn &&
                    PriceListItem.IsWeighted)
                {
                    // Polling starts only if selling below zero is allowed or stock in the
                    // selected unit is positive. The scale is read once right away, then on every
                    // timer tick.
                    if (UserService.CurrentDepartment.IsAllowSubzeroSalesForProduct(PriceListItem) ||
                        PriceListItem.Amount(BaseToUnitRatio) > 0 &&
                        !UserService.CurrentDepartment.IsAllowSubzeroSalesForProduct(PriceListItem))
                    {
                        GetWeightFromScale();
                        _timer.Elapsed += TimerOnElapsed;
                        if (!_timer.Enabled)
                        {
                            _timer.Start();
                        }
                    }
                }
            }

            // The amount field gets focus unless the no-stock-amount message shows or a valid
            // nonzero amount came through CreateCommand.
            if (!NoProductAmountVisible)
            {
                if (!_barcodeAmountValid || _barcodeAmount == 0)
                {
                    AmountFocusRequested.OnNext(null);
                }
            }
        }

        public void StopCommand()
        {
            // The timer is stopped under the same scale and weighted-product conditions under
            // which StartCommand can start it.
            if (UserService.ApplicationSettings.ScaleOn &&
                PriceListItem.IsWeighted)
            {
                _timer.Elapsed -= TimerOnElapsed;
                if (_timer.Enabled)
                {
                    _timer.Stop();
                }
            }

            _cydevelFiscalService.RemoveBarcodeScannedHandler(CydevelFiscalServiceOnBarcodeScanned);
        }

        private void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            GetWeightFromScale();
        }

        public void ConfirmDialogResult(string tag, ConfirmDialogButton button)
        {
            // Turns the user's scale setting off when the scale error dialog returns Ok; other
            // tags and buttons are ignored.
            if (tag == _errorGettingScaleTag && button == ConfirmDialogButton.Ok)
            {
                UserService.SetScaleOn(false);
            }
        }

        protected virtual void OnWindowCloseRequest()
        {
            WindowCloseRequested?.OnNext(null);
        }

        protected virtual void OnToastRequested(ToastRequestedArgs e)
        {
            ToastRequested?.OnNext(e);
        }

        /// <summary>
        /// Discount in the calculator's form: a percent becomes a fraction, absolute values pass
        /// unchanged.
        /// </summary>
        protected decimal InternalDiscount => ToInternalDiscount(Discount, DiscountType);

        protected static decimal ToInternalDiscount(decimal uiDiscount, DiscountType discountType)
        {
            // Example: 15 percent in the UI becomes 0.15.
            return discountType == DiscountType.Percent ? uiDiscount / 100 : uiDiscount;
        }

        protected static decimal ToUiDiscount(decimal internalDiscount, DiscountType discountType)
        {
            // Inverse of ToInternalDiscount: 0.15 becomes 15 for a percent discount.
            return discountType == DiscountType.Percent ? internalDiscount * 100 : internalDiscount;
        }
    }
}
