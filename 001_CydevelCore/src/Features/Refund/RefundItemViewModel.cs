/*
 * Drives the screen that refunds one item of a past sale. The cashier first picks a quantity; the
 * refund service then turns it into a split between cash, cashless, bonus and other payment, which
 * the cashier can adjust and register. The split is held in _refund, and whether it has a value
 * switches the screen between the amount page and the payment page. Registration can pass through
 * a Sberbank or UCS card terminal, then a fiscal refund receipt, then SendRefund in
 * CydevelRefundImpl, in that order. Dialogs carry a tag, and ConfirmDialogResultCommand switches
 * on the tag of the answered dialog to continue the flow. On Evotor devices the payment page is
 * skipped and the refund continues through the Evotor payback request instead.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.AccountDatabase.Entities.Logic;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Sale.ViewModels;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Features.Tenant;
using PilotNt.PilotNtApi;
using Ucs;
using Tools;

namespace Cydevel.Core.Features.Refund
{
	/// <summary>
	/// The view binds to its properties, listens to the ViewRequest streams it pushes requests
	/// into, and calls the *Command methods. Init must run before any property is read, because
	/// most of them dereference _sale and _saleItem.
	/// </summary>
	public sealed class RefundItemViewModel : NotifyObject
	{
		/// <summary>
		/// Sberbank terminal client, used only by RefundWithSberbankTerminal to return the cashless
		/// part to the card.
		/// </summary>
		private readonly PilotNt.ISberbankPaymentService _sberbankPaymentService;
		private readonly ILogger _logger;
		/// <summary>
		/// Lazy, so the UCS service is created only when RefundWithUcsTerminal first reads Value.
		/// </summary>
		private readonly Lazy<IUcsService> _ucsService;
		/// <summary>
		/// Supplies IsDemoMode, which skips the card terminals and the fiscal receipt when set.
		/// </summary>
		private readonly AccountContext _accountContext;
		/// <summary>
		/// Gives the tenant's currency symbol for every formatted sale total below.
		/// </summary>
		private readonly TenantContext _tenantContext;

		/// <summary>
		/// Short messages for the view: validation errors, rejected marking codes and the
		/// registered-refund notice.
		/// </summary>
		public ViewRequest<ToastRequestedArgs> ToastRequested { get; } = new ViewRequest<ToastRequestedArgs>();

		/// <summary>
		/// Carries the sale item's components, converted to SaleItemComponent, for the screen that
		/// lists them.
		/// </summary>
		public ViewRequest<List<SaleItemComponent>> CompositeItemsScreenRequest { get; } = new ViewRequest<List<SaleItemComponent>>();

		/// <summary>
		/// Closes the window. None means closing without a result; a value is the sale returned by
		/// a successful refund registration.
		/// </summary>
		public ViewRequest<Maybe<StatisticSale>> WindowCloseRequested { get; } = new ViewRequest<Maybe<StatisticSale>>();

		/// <summary>
		/// Every confirm dialog goes out here, and the view reports the answer to
		/// ConfirmDialogResultCommand with the same tag.
		/// </summary>
		public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequested { get; } = new ViewRequest<ConfirmDialogRequestedArgs>();

		/// <summary>
		/// On Evotor, carries the fiscal sale built for the refund; the view answers through
		/// OpenEvotorPaybackRequestResult.
		/// </summary>
		public ViewRequest<IReadOnlySale> OpenEvotorPaybackRequest { get; } = new ViewRequest<IReadOnlySale>();

		public ViewRequest HideKeyboardRequest { get; } = new ViewRequest();

		/// <summary>
		/// Asks for the card transaction number when the sale has none stored; the answer comes
		/// back through TransactionNumberEnteredCommand.
		/// </summary>
		public ViewRequest EnterSberbankTransactionNumberRequested { get; } = new ViewRequest();

		/// <summary>
		/// UCS version of the transaction number request; the answer comes back through
		/// UcsTransactionNumberEnteredCommand.
		/// </summary>
		public ViewRequest EnterUcsTransactionNumberRequested { get; } = new ViewRequest();

		/// <summary>
		/// Raised only when both Sberbank and UCS are on and there is a cashless part; the choice
		/// comes back through AcquiringSelectedCommand.
		/// </summary>
		public ViewRequest SelectAcquiringTypeRequested { get; } = new ViewRequest();

		/// <summary>
		/// Asks for the marking code of a marked item. Refund holds the serialized split, so
		/// MarkingCodeScannedCommand can resume from it.
		/// </summary>
		public ViewRequest<(string ProductTitle, string Refund)> ScanMarkingCodeRequested { get; } = new ViewRequest<(string ProductTitle, string Refund)>();

		/// <summary>
		/// Asks for the marking codes of one marked component; the scanned codes come back through
		/// ComponentMarkingCodeScannedCommand.
		/// </summary>
		public ViewRequest<Cydevel.Core.Features.Sale.Domain.ComponentMarkingCodesRequest> ShowComponentMarkedCodeScanningDialogRequest { get; } = new ViewRequest<Cydevel.Core.Features.Sale.Domain.ComponentMarkingCodesRequest>();

		/// <summary>
		/// Dialog tags. They are const because ConfirmDialogResultCommand uses them as case labels,
		/// and case labels must be compile-time constants.
		/// </summary>
		private const string _cydevelRefundConfirmDialogTag = "_cydevelRefundConfirmDialogTag";
		private const string _transactionRefundConfirmDialogTag = "_transactionRefundConfirmDialogTag";
		private const string _fiscalOverSessionDialodTag = "_fiscalOverSessionDialodTag";
        private const string _fiscalErrorDialogTag = "_fiscalErrorDialogTag";
		private const string _getRefundErrorDialogTag = "_getRefundErrorDialogTag";
        private const string _evotorOpenSaleErrorDialogTag = "_evotorOpenSaleErrorDialogTag";
		private const string _bankCheckPrintingErrorTag = "_bankCheckPrintingErrorTag";
		private const string _repeatCheckPrintingErrorTag = "_repeatCheckPrintingErrorTag";
		private const string _ucsBankCheckPrintingErrorTag = "_ucsBankCheckPrintingErrorTag";
		private const string _printZReportTag = "_printZReportTag";
		private const string _printReceiptTag = "_printReceiptTag";

		/// <summary>
		/// Gives the initial quantity, the payment split, the fiscal sale used for receipts, and
		/// the final SendRefund call.
		/// </summary>
		private readonly IRefundService _refundService;
		/// <summary>
		/// Fiscal printer access: receipt-printing flag, money box sum, bank slips, paper cutting,
		/// refund receipts and Z reports.
		/// </summary>
		private readonly ICydevelFiscalService _cydevelFiscalService;
		private readonly IUserService _userService;
		private readonly IPhoneNumberService _phoneNumberService;
		private readonly IAppDeviceService _appDeviceService;
		private readonly IPriceList _priceList;

		/// <summary>
		/// Sale and item being refunded, both set by Init; _saleItem is one entry of _sale.Items.
		/// </summary>
		private StatisticSale _sale;
		private StatisticItem _saleItem;
		/// <summary>
		/// Components of a composite item with their scanned marking codes. The list is built on
		/// the first continue press and reused while it has entries, so codes scanned earlier are
		/// kept across presses.
		/// </summary>
		private List<SaleItemComponent> _components;
		/// <summary>
		/// Payment split of the refund: None on the amount page, a value on the payment page. It is
		/// set through SetRefund, which also raises the dependent notifications, except for one
		/// direct assignment in the Evotor branch of RightButtonClickCommand.
		/// </summary>
		private Maybe<Cydevel.Core.Api.Cydevel.Data.Refund> _refund;
		/// <summary>
		/// Set around long operations and cleared afterwards, so the view shows a blocking loading
		/// dialog in between.
		/// </summary>
		private Maybe<ProgressBarInfo> _progressBar;

		/// <summary>
		/// Quantity suggested by the refund service in Init; it is used again whenever the amount
		/// text is cleared.
		/// </summary>
		private decimal _initialAmount;
		/// <summary>
		/// Quantity to refund, in the item's units. It changes only through SetRefundAmount, so the
		/// view is always notified.
		/// </summary>
		private decimal _refundAmount;
		/// <summary>
		/// While true, both buttons ignore clicks. LeftButtonClickCommand sets it; SetRefund and
		/// the end of each flow clear it.
		/// </summary>
		private bool _inactive;
		private bool _electronicCheckEnabled;
		private string _phoneError;
		private string _emailError;

		/// <summary>
		/// Bank slip text captured from the terminal's print callback and kept for reprinting after
		/// a printer error.
		/// </summary>
		private string _bankCheck;
		private string _ucsBankCheck;
		private readonly IGlobalAlertDialogService _globalAlertDialogService;
		private readonly IAnalyticsService _analyticsService;

		/// <summary>
		/// Whether the fiscal refund receipt is printed. It stays true unless the cashier declines
		/// in the print-on-request dialog raised by StartCommand.
		/// </summary>
		private bool _needPrintReceipt = true;

		/// <summary>
		/// Error handler: reports the exception to analytics and shows it in a global alert. Any
		/// exception from that reporting is swallowed, and the finally block closes the window
		/// without a result in every case.
		/// </summary>
		public void OnSafeInvokeException(MethodBoundaryAspect.Fody.Attributes.MethodExecutionArgs args)
		{
			try
			{
				_analyticsService.Error(args.Exception, false);
				_globalAlertDialogService.ShowDialog(args.Exception?.ToString());
			}
			catch
			{
			}
			finally
			{
				WindowCloseRequested.OnNext(Maybe.None<StatisticSale>());
			}
		}

		/// <summary>
		/// Takes every dependency and throws ArgumentNullException for any that is null.
		/// </summary>
		public RefundItemViewModel(
			IRefundService refundService,
			ICydevelFiscalService cydevelFiscalService,
			IUserService userService,
			IPhoneNumberService phoneNumberService,
			IAppDeviceService appDeviceService,
			IPriceList priceList,
			PilotNt.ISberbankPaymentService sberbankPaymentService,
			IGlobalAlertDialogService globalAlertDialogService,
			IAnalyticsService analyticsService,
			Lazy<Ucs.IUcsService> ucsService,
			AccountContext accountContext,
			IAppThemeService themeService,
			ILogger logger,
			TenantContext tenantContext)
		{
			_sberbankPaymentService = sberbankPaymentService ?? throw new ArgumentNullException(nameof(sberbankPaymentService));
			_globalAlertDialogService = globalAlertDialogService ?? throw new ArgumentNullException(nameof(globalAlertDialogService));
			_analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
			_ucsService = ucsService ?? throw new ArgumentNullException(nameof(ucsService));
			_accountContext = accountContext ?? throw new ArgumentNullException(nameof(accountContext));
			_refundService = refundService ?? throw new ArgumentNullException(nameof(refundService));
			_cydevelFiscalService = cydevelFiscalService ?? throw new ArgumentNullException(nameof(cydevelFiscalService));
			_userService = userService ?? throw new ArgumentNullException(nameof(userService));
			_phoneNumberService = phoneNumberService ?? throw new ArgumentNullException(nameof(phoneNumberService));
			_appDeviceService = appDeviceService ?? throw new ArgumentNullException(nameof(appDeviceService));
			_themeService = themeService ?? throw new ArgumentNullException(nameof(themeService));
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
			_tenantContext = tenantContext ?? throw new ArgumentNullException(nameof(tenantContext));
			_priceList = priceList ?? throw new ArgumentNullException(nameof(priceList));
		}

		/// <summary>
		/// Loads the item to refund. prevState, when given, is the JSON written by
		/// SaveStateCommand; restoring it reopens the payment page with the saved split and its
		/// amount. Throws for a null sale or for an index outside Items.
		/// </summary>
		public void Init(StatisticSale sale, int saleItemIndex, string prevState = null)
		{
			if (sale == null)
				throw new ArgumentNullException(nameof(sale));
			// The index must point into sale.Items: with three items, only 0 to 2 are accepted.
			if (saleItemIndex < 0 || saleItemIndex >= sale.Items.Length)
				throw new ArgumentOutOfRangeException(nameof(saleItemIndex));

			// A saved state of "null" deserializes to null, so it behaves like having no state.
			var deserializedRefund = string.IsNullOrWhiteSpace(prevState) ? null : JsonConvert.DeserializeObject<Cydevel.Core.Api.Cydevel.Data.Refund>(prevState);

			_sale = sale;
			_saleItem = sale.Items[saleItemIndex];
			// Copies the current excise flag from the price list onto the item.
			_saleItem.IsExcisable = _priceList.GetPriceListItemByServerId(_saleItem.ProductId).IsExcisable;
			_initialAmount = _refundService.GetInitialRefundAmound(_sale, _saleItem);
			// A restored split keeps its own amount; otherwise the service's initial amount is
			// used.
			_refundAmount = deserializedRefund?.Amount ?? _initialAmount;

			SetRefund(deserializedRefund);

			// When part of the sale was paid by another payment type, the cash and cashless inputs
			// are hidden and the additional refund box is shown instead.
			if (sale.PaymentOther > 0)
			{
				CashRefundVisible = false;
				CashlessRefundVisible = false;

				AdditionalRefundVisible = true;
			}
			else
			{
				CashRefundVisible = true;
				CashlessRefundVisible = true;

				AdditionalRefundVisible = false;
			}
		}

		private IAppThemeService _themeService;
		public string PrimaryColor => _themeService.SelectedTheme.PrimaryColor;

		/// <summary>
		/// Shows the amount page while no split exists. On Evotor it always shows the amount page,
		/// because the refund continues through the Evotor payback request.
		/// </summary>
		public RefundItemPage Page
		{
			get
			{
				if (!_refund.HasValue || _appDeviceService.DeviceType == DeviceType.Evotor)
				{
					return RefundItemPage.Amount;
				}

				return RefundItemPage.Payment;
			}
		}

		/// <summary>
		/// Formatted bonus part of the split; empty until a split exists.
		/// </summary>
		public string BonusRefund => _refund.HasValue ? ValuesConverter.GetFormatPrice(_refund.Value.Payment.Bonus, true) : string.Empty;

		/// <summary>
		/// Cash part of the split as text. Setting it asks the service to apply the new cash value
		/// and then re-reads both cash and cashless, since either may change. An empty string
		/// counts as zero, and nothing happens before a split exists.
		/// </summary>
		public string CashRefund
		{
			get => _refund.HasValue ? ValuesConverter.GetFormatPrice(_refund.Value.Payment.Cash, true) : string.Empty;
			set
			{
				if (_refund.HasValue == false)
					return;

				// decimal.Parse uses the current culture, so the text must use that culture's
				// decimal separator.
				var cash = string.IsNullOrEmpty(value) ? decimal.Zero : decimal.Parse(value);

				_refundService.SetCashRefund(_refund.Value, cash);
				OnPropertyChanged(nameof(CashRefund));
				OnPropertyChanged(nameof(CashlessRefund));
			}
		}

		public string AdditionalRefund => _refund.HasValue ? ValuesConverter.GetFormatPrice(_refund.Value.Payment.Other, true) : string.Empty;

		/// <summary>
		/// Cashless counterpart of CashRefund, with the same empty and no-split handling.
		/// </summary>
		public string CashlessRefund
		{
			get => _refund.HasValue ? ValuesConverter.GetFormatPrice(_refund.Value.Payment.Cashless, true) : string.Empty;
			set
			{
				if (_refund.HasValue == false)
					return;

				var cashless = string.IsNullOrEmpty(value) ? decimal.Zero : decimal.Parse(value);

				_refundService.SetCashlessRefund(_refund.Value, cashless);
				OnPropertyChanged(nameof(CashlessRefund));
				OnPropertyChanged(nameof(CashRefund));
			}
		}

		/// <summary>
		/// Quantity as text. An empty value restores the initial amount. ValidateAmountField
		/// applies the same upper bound to input before it is set.
		/// </summary>
		public string RefundAmount
		{
			get => ValuesConverter.GetFormatCount(_refundAmount, true);
			set
			{
				var amount = string.IsNullOrEmpty(value) ? _initialAmount : decimal.Parse(value);

				// The bound is this item's sold quantity: for an item sold as 3, a value of 4
				// throws ArgumentOutOfRangeException.
				if (amount > _saleItem.Amount)
					throw new ArgumentOutOfRangeException(nameof(amount) + " > " + nameof(_saleItem) + "." + nameof(_saleItem.Amount));

				SetRefundAmount(amount);
			}
		}

		/// <summary>
		/// Shows the other-payment refund box. Init sets this flag and the two below from whether
		/// the sale has an other payment.
		/// </summary>
		public bool AdditionalRefundVisible
		{
			get => _additionalRefundVisible;
			set => Set(ref _additionalRefundVisible, value);
		}

		public bool CashRefundVisible
		{
			get => _cashRefundVisible;
			set => Set(ref _cashRefundVisible, value);
		}

		public bool CashlessRefundVisible
		{
			get => _cashlessRefundVisible;
			set => Set(ref _cashlessRefundVisible, value);
		}

		/// <summary>
		/// Passed straight through from the refund service.
		/// </summary>
		public string EvotorRefundReceiptUuid => _refundService.EvotorRefundReceiptUuid;

		/// <summary>
		/// The visibility flags treat anything at or below 0.00001 as zero, so a tiny rounding
		/// remainder does not show an empty box.
		/// </summary>
		public bool SaleAdditionalPaymentBoxVisible => _sale.PaymentOther > 0.00001m;

		public bool SaleAdditionalRefundBoxVisible => _sale.RefundOther > 0.00001m;

		public string SaleAdditionalPayment => ValuesConverter.GetFormatPriceWithCurrency(_sale.PaymentOther, _tenantContext.Tenant.GetCurrencySymbol());

		private bool _additionalRefundVisible;

		private bool _cashRefundVisible;

		private bool _cashlessRefundVisible;

		public string SaleAdditionalRefund => ValuesConverter.GetFormatPriceWithCurrency(_sale.RefundOther, _tenantContext.Tenant.GetCurrencySymbol());

		/// <summary>
		/// Label for the other-payment part, taken from the split's payment type; empty before a
		/// split exists.
		/// </summary>
		public string AdditionalPaymentBoxTitle => _refund.HasValue ? _refund.Value.Payment.OtherPaymentType.GetOtherPaymentTypeName() + ":" : string.Empty;

		public string SaleAdditionalPaymentTitle => _sale.PaymentOtherPaymentType.GetOtherPaymentTypeName() + ":";

		public string SaleAdditionalRefundTitle => _sale.RefundOtherPaymentType.GetOtherPaymentTypeName() + ":";

		public string ProductName => _saleItem.Title;

		public string ProductImageUrl => _saleItem.PictureUrlWithBigSize();

		/// <summary>
		/// The amount page shows the article; the payment page shows the total to refund from
		/// GetTotalRefund.
		/// </summary>
		public string Title => Page == RefundItemPage.Amount
			? _saleItem.Article
			: $"{FromAndroidResources.show_refund_item_summ_for_refund}: {GetTotalRefund()}";

		/// <summary>
		/// Shown only when the split contains a nonzero bonus part.
		/// </summary>
		public bool BonusRefundLayoutVisible => _refund.HasValue && _refund.Value.Payment.Bonus != 0m;

		public bool SalePaymentBoxVisible => _sale.GetItemsTotalPrice() > 0.00001m;

		public bool SaleCashPaymentBoxVisible => _sale.PaymentCash > 0.00001m;

		public bool SaleCashlessPaymentBoxVisible => _sale.PaymentCashless > 0.00001m;

		/// <summary>
		/// The bonus payment box is never shown.
		/// </summary>
		public bool SaleBonusPaymentBoxVisible => false;

		public bool CompositemarkerVisible => _saleItem.IsComposite;

		public bool SaleRefundBoxVisible => _sale.GetRefundsPrice() > 0.00001m;

		public bool SaleCashRefundBoxVisible => _sale.RefundCash > 0.00001m;

		public bool SaleCashlessRefundBoxVisible => _sale.RefundCashless > 0.00001m;

		public bool SoftKeyboardOn => _userService.ApplicationSettings.SoftKeyboardOn;

		public string SaleTotalPayment => ValuesConverter.GetFormatPriceWithCurrency(_sale.GetItemsTotalPrice(), _tenantContext.Tenant.GetCurrencySymbol());

		public string SaleCashPayment => ValuesConverter.GetFormatPriceWithCurrency(_sale.PaymentCash, _tenantContext.Tenant.GetCurrencySymbol());

		public string SaleCashlessPayment => ValuesConverter.GetFormatPriceWithCurrency(_sale.PaymentCashless, _tenantContext.Tenant.GetCurrencySymbol());

		public string SaleBonusPayment => ValuesConverter.GetFormatPriceWithCurrency(_sale.PaymentBonus, _tenantContext.Tenant.GetCurrencySymbol());

		public string SaleTotalRefund => ValuesConverter.GetFormatPriceWithCurrency(_sale.GetRefundsPrice(), _tenantContext.Tenant.GetCurrencySymbol());

		public string SaleCashRefund => ValuesConverter.GetFormatPriceWithCurrency(_sale.RefundCash, _tenantContext.Tenant.GetCurrencySymbol());

		public string SaleCashlessRefund => ValuesConverter.GetFormatPriceWithCurrency(_sale.RefundCashless, _tenantContext.Tenant.GetCurrencySymbol());

		public string AmountTabTitle => $"{CommonResources.common_amount.ToUpper()}, {_saleItem.UnitTitle.ToUpper()}";

		/// <summary>
		/// Joins all barcodes with ", " and strips tabs and line breaks, so the text always fits on
		/// one line.
		/// </summary>
		public string ProductBarcode => Regex.Replace(string.Join(", ", _saleItem.Barcodes), @"\t|\n|\r", "");

		public bool BarcodeVisible => _saleItem.Barcodes.Length > 0;

		/// <summary>
		/// Switches to the input prompt once the electronic receipt is turned on.
		/// </summary>
		public string ElectronCheckTitle => ElectronicCheckEnabled ? CommonResources.EnterEmailOrPhone : CommonResources.ElectronicCheck;

		public string ElectronCheckHint => CommonResources.EmailOrPhone;

		/// <summary>
		/// Follows the printer's receipt setting, but is hidden when the split's other payment type
		/// is one of the six listed below; CydevelRefundImpl also skips the fiscal receipt for
		/// those six types.
		/// </summary>
		public bool ElectronicCheckVisible
		{
			get
			{
				// Before a split exists no payment type is known, so only the printer setting
				// decides.
				if (!_refund.HasValue)
					return _cydevelFiscalService.CheckPrintingEnabled;
				
				return _cydevelFiscalService.CheckPrintingEnabled &&  _refund.Value.Payment.OtherPaymentType != OtherPaymentType.DeliveryClub
				                                                 && _refund.Value.Payment.OtherPaymentType != OtherPaymentType.YandexEda
				                                                 && _refund.Value.Payment.OtherPaymentType != OtherPaymentType.OkoloCheremushki
				                                                 && _refund.Value.Payment.OtherPaymentType != OtherPaymentType.DD
				                                                 && _refund.Value.Payment.OtherPaymentType != OtherPaymentType.Foodport
				                                                 && _refund.Value.Payment.OtherPaymentType != OtherPaymentType.Megamarket;
			}
		}

		/// <summary>
		/// Also raises a change for the title, because ElectronCheckTitle depends on this flag.
		/// </summary>
		public bool ElectronicCheckEnabled
		{
			get => _electronicCheckEnabled;
			set
			{
				if (_electronicCheckEnabled == value)
					return;

				_electronicCheckEnabled = value;
				OnPropertyChanged(nameof(ElectronicCheckEnabled));
				OnPropertyChanged(nameof(ElectronCheckTitle));
			}
		}

		/// <summary>
		/// Clears both error texts while the customer's contact is being edited.
		/// </summary>
		public void ElectronicCheckEmailOrPhoneTextChangedCommand() => EmailError = PhoneError = null;

		/// <summary>
		/// Stored on the sale object itself, not in this view model.
		/// </summary>
		public string ElectronicCheckEmailOrPhone
		{
			get { return _sale.CustomerEmailOrPhone; }
			set { _sale.CustomerEmailOrPhone = value; }
		}

		/// <summary>
		/// Accepts an empty value. A valid number is rewritten in the service's format; an invalid
		/// one sets PhoneError and shows a toast. Returns whether the value was valid.
		/// </summary>
		private bool ValidatePhone()
		{
			var isValid = string.IsNullOrEmpty(ElectronicCheckEmailOrPhone) || _phoneNumberService.IsPhoneValid(ElectronicCheckEmailOrPhone);
			PhoneError = isValid ? null : ReferralResources.InvalidPhone;

			if (!isValid)
			{
				ToastRequested.OnNext(new ToastRequestedArgs(ReferralResources.InvalidPhone));
				return isValid;
			}

			ElectronicCheckEmailOrPhone = _phoneNumberService.FormatPhoneNumber(ElectronicCheckEmailOrPhone);
			return isValid;
		}

		/// <summary>
		/// Email version of ValidatePhone; valid text is left unchanged.
		/// </summary>
		private bool ValidateEmail()
		{
			var isValid = string.IsNullOrEmpty(ElectronicCheckEmailOrPhone) || EmailValidator.IsValidEMail(ElectronicCheckEmailOrPhone);

			EmailError = isValid ? null : ReferralResources.InvalidEmail;
			if (!isValid)
			{
				ToastRequested.OnNext(new ToastRequestedArgs(ReferralResources.InvalidEmail));
				return isValid;
			}

			return isValid;
		}

		public string PhoneError
		{
			get { return _phoneError; }
			set { Set(ref _phoneError, value); }
		}

		public string EmailError
		{
			get { return _emailError; }
			set { Set(ref _emailError, value); }
		}

		/// <summary>
		/// Amount page: close and continue. Payment page: back and register.
		/// </summary>
		public string LeftButtonTitle => Page == RefundItemPage.Amount ? FromAndroidResources.sale_close_button : FromAndroidResources.sale_back_button;

		public string RightButtonTitle => Page == RefundItemPage.Amount ? CommonResources.common_continue : CommonResources.sale_register;

		public Maybe<ProgressBarInfo> ProgressBar
		{
			get { return _progressBar; }
			private set { Set(ref _progressBar, value); }
		}

		/// <summary>
		/// Private setter: only this view model blocks or unblocks the buttons.
		/// </summary>
		public bool Inactive
		{
			get { return _inactive; }
			private set { Set(ref _inactive, value); }
		}

		/// <summary>
		/// Subscribes to department changes, which close the window; StopCommand must be paired
		/// with it to remove the handler. When receipts print only on request, it asks whether to
		/// print the refund receipt, and the answer sets _needPrintReceipt.
		/// </summary>
		public void StartCommand()
		{
			_userService.CurrentDepartmentChanged += UserServiceOnCurrentDepartmentChanged;

			if (_userService.IsPrintingByRequest())
			{
				ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs(tag: _printReceiptTag,
					message: CommonResources.need_print_receipt,
					cancelable: true,
					confirmText: CommonResources.need_print_receipt_yes,
					cancelText: CommonResources.need_print_receipt_no));
			}
		}

		public void StopCommand() => _userService.CurrentDepartmentChanged -= UserServiceOnCurrentDepartmentChanged;

		/// <summary>
		/// Serializes the current split, or null on the amount page, for Init to restore later. The
		/// quantity is restored from the split's own Amount.
		/// </summary>
		public void SaveStateCommand(Action<string> saveStateDelegate)
		{
			saveStateDelegate(JsonConvert.SerializeObject(_refund.ValueOr(null)));
		}

		/// <summary>
		/// Adds one unit but refuses any step past the sold amount. With 3 sold and 2.5 selected,
		/// 3.5 is refused and the value stays 2.5.
		/// </summary>
		public void PlusCommand()
		{
			var numericValue = _refundAmount;
			numericValue++;

			if (numericValue > _saleItem.Amount)
				return;

			SetRefundAmount(numericValue);
		}

		/// <summary>
		/// Subtracts one unit but never reaches zero: 1 stays 1, while 1.5 becomes 0.5.
		/// </summary>
		public void MinusCommand()
		{
			var numericValue = _refundAmount;
			numericValue--;

			if (numericValue <= 0)
				return;

			SetRefundAmount(numericValue);
		}

		/// <summary>
		/// Moves the whole cash-plus-cashless total into cash. With 300 cash and 200 cashless, cash
		/// is set to 500.
		/// </summary>
		public void SetFullCashRefundCommand()
		{
			if (_refund.HasNoValue)
				return;

			_refundService.SetCashRefund(_refund.Value, _refund.Value.Payment.Cash + _refund.Value.Payment.Cashless);
			OnPropertyChanged(nameof(CashRefund));
			OnPropertyChanged(nameof(CashlessRefund));
		}

		/// <summary>
		/// Moves the whole cash-plus-cashless total into cashless, in the same way.
		/// </summary>
		public void SetFullCashlessRefundCommand()
		{
			if (_refund.HasNoValue)
				return;

			_refundService.SetCashlessRefund(_refund.Value, _refund.Value.Payment.Cash + _refund.Value.Payment.Cashless);
			OnPropertyChanged(nameof(CashRefund));
			OnPropertyChanged(nameof(CashlessRefund));
		}

		/// <summary>
		/// Handles the continue/register button. On the amount page (and for every press on Evotor)
		/// it asks the service for the split, then shows the payment page, asks for marking codes,
		/// or opens the Evotor payback screen. On the payment page it validates the receipt contact
		/// and chooses a registration path: demo mode, a card terminal, or a plain confirmation.
		/// </summary>
		public async Task RightButtonClickCommand()
		{
			if (Inactive)
				return;

			// ValidateAmountField allows 0, so a zero quantity is caught here.
			if (_refundAmount == 0m)
			{
				ToastRequested?.OnNext(new ToastRequestedArgs(CommonResources.error_zero_amount));
				return;
			}

            // On Evotor, a split with one of the six listed other-payment types was stored by the
            // Evotor branch below on an earlier press; this press goes straight to the
            // registration confirmation.
            if (_appDeviceService.DeviceType == DeviceType.Evotor && _refund.HasValue
                && (_refund.Value.Payment.OtherPaymentType == OtherPaymentType.DeliveryClub
                    || _refund.Value.Payment.OtherPaymentType == OtherPaymentType.YandexEda
                    || _refund.Value.Payment.OtherPaymentType == OtherPaymentType.OkoloCheremushki
                    || _refund.Value.Payment.OtherPaymentType == OtherPaymentType.DD
                    || _refund.Value.Payment.OtherPaymentType == OtherPaymentType.Foodport
                    || _refund.Value.Payment.OtherPaymentType == OtherPaymentType.Megamarket))
            {
                CydevelRefundWithDialog();
                return;
            }

            if (_appDeviceService.DeviceType != DeviceType.Evotor && _refund.HasValue)
			{
				if (ElectronicCheckEnabled && !string.IsNullOrWhiteSpace(ElectronicCheckEmailOrPhone))
				{
					// Text containing "@" is checked as an email; anything else is checked as a
					// phone number.
					var valid = ElectronicCheckEmailOrPhone.Contains("@") ? ValidateEmail() : ValidatePhone();
					if (!valid)
					{
						Inactive = false;
						return;
					}
				}

				// Demo mode skips the card terminals and goes straight to the confirmation.
				if (_accountContext.IsDemoMode)
				{
					CydevelRefundWithDialog();
					return;
				}

				var refund = _refund.Value;

				// Both terminals are on and there is a cashless part, so the cashier chooses which
				// terminal returns the money.
				if (_userService.ApplicationSettings.SberbankPaymentOn && refund.Payment.Cashless != 0 && _userService.ApplicationSettings.UcsPaymentOn)
				{
					SelectAcquiringTypeRequested.OnNext(null);
					return;
				}

				if (_userService.ApplicationSettings.SberbankPaymentOn && refund.Payment.Cashless != 0)
				{
					// Without a stored transaction number the cashier is asked for one; otherwise
					// the terminal refund starts at once.
					if (string.IsNullOrWhiteSpace(_sale.PaymentTransactionNumber))
						EnterSberbankTransactionNumberRequested.OnNext(null);
					else
						await RefundWithSberbankTerminal();

					return;
				}

				if (_userService.ApplicationSettings.UcsPaymentOn && refund.Payment.Cashless != 0)
				{
					if (string.IsNullOrWhiteSpace(_sale.PaymentTransactionNumber))
						EnterUcsTransactionNumberRequested.OnNext(null);
					else
						await RefundWithUcsTerminal();

					return;
				}

				// No cashless part, or no terminal enabled: only the confirmation, then
				// CydevelRefund.
				CydevelRefundWithDialog();
			}
			else
			{
				ProgressBar = new ProgressBarInfo(CommonResources.common_loading, ProgressBarInfo.ProgressBarType.Dialog);

				try
				{
					// Fetches the split for the chosen quantity.
					var result = await _refundService.GetRefund(_sale, _saleItem, _refundAmount);

					// A service error comes back as a dialog rather than an exception.
					if (result.Failure)
					{
						ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(tag: _getRefundErrorDialogTag, message: result.Error, cancelable: true));
					}
					else
					{
                        if (_appDeviceService.DeviceType == DeviceType.Evotor && !_accountContext.IsDemoMode)
                        {
                            // Stored without SetRefund, so no notifications are raised and Page
                            // stays the amount page. This stored split is what CydevelRefundImpl
                            // reads after the payback screen answers.
                            _refund = result.Value;

                            // For the six listed types SetRefund is called, so the next press
                            // takes the confirmation branch above. For other types, marking codes
                            // or components are collected before the payback screen opens.
                            if (result.Value.Payment.OtherPaymentType == OtherPaymentType.DeliveryClub ||
                                    result.Value.Payment.OtherPaymentType == OtherPaymentType.YandexEda ||
                                    result.Value.Payment.OtherPaymentType == OtherPaymentType.OkoloCheremushki ||
                                    result.Value.Payment.OtherPaymentType == OtherPaymentType.DD ||
                                    result.Value.Payment.OtherPaymentType == OtherPaymentType.Foodport ||
                                    result.Value.Payment.OtherPaymentType == OtherPaymentType.Megamarket)
                                SetRefund(result.Value);
                            else if (_saleItem.IsMarked)
                            {
                                // The split travels serialized with the request and comes back in
                                // MarkingCodeScannedCommand.
                                ScanMarkingCodeRequested.OnNext((_saleItem.Title, JsonConvert.SerializeObject(result.Value)));
                            }
                            else if (_saleItem.IsComposite)
                            {
                                // Builds the components once from the sale item and the price
                                // list, taking the unit title from the price list when the item
                                // has none. A non-empty list is reused, so codes already scanned
                                // are kept.
                                _components = _components == null || _components.Count == 0
                                    ? _saleItem.Components
                                        .Select(c => new {c, product = _priceList.GetPriceListItemByServerId(c.ProductId)})
                                        .Select(a => new SaleItemComponent
                                        {
                                            ProductId = a.c.ProductId,
                                            Amount = a.c.Amount,
                                            UnitTitle = a.c.UnitTitle ?? a.product.UnitTitle,
                                            BaseToUnitRatio = a.c.BaseToUnitRatio,
                                            IsMarked = a.product.IsMarked,
                                            IsExcisable = a.product.IsExcisable
                                        })
                                        .ToList()
                                    : _components;

                                // Finds the first marked component still short of codes. For
                                // example, Amount 3 with BaseToUnitRatio 1 needs 3 codes, so 2
                                // scanned still counts as short; any other ratio needs just 1.
                                var unscannedComponent = _components
                                    .FirstOrDefault(t => t.IsMarked && (t.MarkingCodes == null ||
                                                                        t.MarkingCodes.Count <
                                                                        (t.BaseToUnitRatio == 1 ? Math.Floor(t.Amount) : 1)));

                                // Only one component is requested per press. The next press finds
                                // the next short component, and once none is short the refund
                                // continues.
                                if (unscannedComponent != null)
                                {
                                    ShowComponentMarkedCodeScanningDialogRequest.OnNext(
                                        new Cydevel.Core.Features.Sale.Domain.ComponentMarkingCodesRequest().Apply(
                                            t =>
                                            {
                                                t.Title = _priceList.GetPriceListItemByServerId(
                                                    unscannedComponent.ProductId).Title;
                                                // The dialog asks for the same count that the check
                                                // above requires: whole units only, so 2.5 asks
                                                // for 2 codes.
                                                t.Amount = unscannedComponent.BaseToUnitRatio == 1
                                                    ? (int) Math.Floor(unscannedComponent.Amount)
                                                    : 1;
                                            }));
                                }
                                else
                                {
                                    OpenEvotorPaybackRequest?.OnNext(_refundService.GetRefundDomainSaleForFiscal(_sale,
                                        _saleItem, result.Value, _components));
                                }
                            }
                            else
                            {
                                OpenEvotorPaybackRequest?.OnNext(_refundService.GetRefundDomainSaleForFiscal(_sale,
                                    _saleItem, result.Value, _components));
                            }
                        }
                        else
                        {
                            // Outside Evotor the same collection happens, but the result ends on
                            // the payment page through SetRefund.
                            if (_saleItem.IsMarked)
                            {
                                ScanMarkingCodeRequested.OnNext((_saleItem.Title, JsonConvert.SerializeObject(result.Value)));
                            }
                            else if (_saleItem.IsComposite )
                            {
                                // Same component build and reuse as in the Evotor branch.
                                _components = _components == null || _components.Count == 0
                                    ? _saleItem.Components
                                            .Select(c => new {c, product = _priceList.GetPriceListItemByServerId(c.ProductId)})
                                            .Select(a => new SaleItemComponent
                                            {
                                                ProductId = a.c.ProductId,
                                                Amount = a.c.Amount,
                                                UnitTitle = a.c.UnitTitle ?? a.product.UnitTitle,
                                                BaseToUnitRatio = a.c.BaseToUnitRatio,
                                                IsMarked = a.product.IsMarked,
                                                IsExcisable = a.product.IsExcisable
                                            })
                                            .ToList()
                                    : _components;

                                var unscannedComponent = _components
                                            .FirstOrDefault(t => t.IsMarked && (t.MarkingCodes == null ||
                                                                                t.MarkingCodes.Count <
                                                                                (t.BaseToUnitRatio == 1 ? Math.Floor(t.Amount) : 1)));

                                if (unscannedComponent != null)
                                {
                                    ShowComponentMarkedCodeScanningDialogRequest.OnNext(
                                        new Cydevel.Core.Features.Sale.Domain.ComponentMarkingCodesRequest().Apply(
                                            t =>
                                            {
                                                t.Title = _priceList.GetPriceListItemByServerId(
                                                    unscannedComponent.ProductId).Title;
                                                t.Amount = unscannedComponent.BaseToUnitRatio == 1
                                                    ? (int)Math.Floor(unscannedComponent.Amount)
                                                    : 1;
                                            }));
                                }
                                else
                                {
                                    SetRefund(result.Value);
                                }
                            }
                            else
                            {
                                SetRefund(result.Value);
                            }
                        }
					}
				}
				finally
				{
					// Runs even after an exception, so a failed service call does not leave the
					// buttons blocked or the progress dialog showing.
					Inactive = false;
					ProgressBar = null;
				}
			}
		}

		/// <summary>
		/// Stores scanned codes on a component. A code that is not DataMatrix, or a set identical
		/// to one already stored on a component, is rejected with a toast. Otherwise the codes go
		/// to the first marked component without usable codes whose price-list title equals
		/// productTitle.
		/// </summary>
		public void ComponentMarkingCodeScannedCommand(List<string> codes, string productTitle)
		{
			var hasInvalidCode = codes.Any(code => !BarcodeParser.IsDataMatrixCode(code));
			if (hasInvalidCode)
			{
				ToastRequested?.OnNext(new ToastRequestedArgs(CommonResources.marking_code_invalid_format));
				return;
			}

			// Identical means every stored code is in the new list and the counts match, so the
			// same set in another order is still a duplicate.
			var alreadyAdded = _components.Any(t =>
				t.IsMarked && t.MarkingCodes != null && t.MarkingCodes.All(codes.Contains) &&
				t.MarkingCodes.Count == codes.Count);
			if (alreadyAdded)
			{
				ToastRequested?.OnNext(new ToastRequestedArgs(CommonResources.marking_code_already_in_sale_components));
				return;
			}

			for(var i = 0; i < _components.Count; i++)
			{
				// A component whose code list holds only blank strings also counts as unscanned
				// here.
				if (_components[i].IsMarked
					&& (_components[i].MarkingCodes == null || _components[i].MarkingCodes.All(t => string.IsNullOrWhiteSpace(t)))
					&& _priceList.GetPriceListItemByServerId(_components[i].ProductId).Title == productTitle)
				{
					_components[i].MarkingCodes = codes;
					break;
				}
			}
		}

		/// <summary>
		/// Resumes after the item's marking code is scanned: stores the code on the item and
		/// restores the split that travelled with the request. On Evotor the payback screen opens;
		/// elsewhere the payment page is shown.
		/// </summary>
		public void MarkingCodeScannedCommand(string markingCode, string refundSerialized)
		{
			_saleItem.MarkingCode = markingCode;
			var refund = JsonConvert.DeserializeObject<Cydevel.Core.Api.Cydevel.Data.Refund>(refundSerialized);

			if (_appDeviceService.DeviceType == DeviceType.Evotor)
			{
				OpenEvotorPaybackRequest?.OnNext(_refundService.GetRefundDomainSaleForFiscal(_sale, _saleItem, refund, _components));
			}
			else
			{
				SetRefund(refund);
			}
		}

		/// <summary>
		/// The entered number overrides the sale's stored transaction number for this one terminal
		/// refund.
		/// </summary>
		public async Task TransactionNumberEnteredCommand(string transactionNumber) => await RefundWithSberbankTerminal(transactionNumber);

		public async Task UcsTransactionNumberEnteredCommand(string transactionNumber) => await RefundWithUcsTerminal(transactionNumber);

		/// <summary>
		/// Answer to SelectAcquiringTypeRequested. Each branch matches the single-terminal path in
		/// RightButtonClickCommand.
		/// </summary>
		public async Task AcquiringSelectedCommand(Cydevel.Core.Features.Sale.ViewModels.SaleView.AcquiringType type)
		{
			switch (type)
			{
				case Cydevel.Core.Features.Sale.ViewModels.SaleView.AcquiringType.Sberbank:
					if (string.IsNullOrWhiteSpace(_sale.PaymentTransactionNumber))
						EnterSberbankTransactionNumberRequested.OnNext(null);
					else
						await RefundWithSberbankTerminal();
					break;
				case Cydevel.Core.Features.Sale.ViewModels.SaleView.AcquiringType.Ucs:
					if (string.IsNullOrWhiteSpace(_sale.PaymentTransactionNumber))
						EnterUcsTransactionNumberRequested.OnNext(null);
					else
						await RefundWithUcsTerminal();
					break;
			}
		}

		/// <summary>
		/// Handles the close/back button. On the payment page it drops the split and returns to the
		/// amount page, and SetRefund clears Inactive again. On the amount page it closes the
		/// window and leaves Inactive set, so further clicks are ignored.
		/// </summary>
		public void LeftButtonClickCommand()
		{
			if (Inactive)
				return;

			Inactive = true;

			if (_refund.HasValue)
			{
				// Back to the amount page, hiding the soft keyboard.
				SetRefund(null);
				HideKeyboardRequest.OnNext(null);
			}
			else
			{
				WindowCloseRequested.OnNext(Maybe.None<StatisticSale>());
			}
		}

		/// <summary>
		/// Each component is converted to SaleItemComponent through an implicit conversion for the
		/// component list screen.
		/// </summary>
		public void CompositeButtonClickedCommand()
		{
			CompositeItemsScreenRequest.OnNext(
				_saleItem.Components.Select<StatisticItemComponent, SaleItemComponent>(t => t)
					.ToList());
		}

		/// <summary>
		/// Continues the flow after a dialog answer, dispatching on the tag the dialog was raised
		/// with. A tag without a case here, such as "cashInBox", makes the answer have no effect.
		/// </summary>
		public async Task ConfirmDialogResultCommand(string tag, ConfirmDialogButton confirmDialogButton)
		{
			switch (tag)
			{
				case _printReceiptTag:
				{
					// Any answer other than Confirm turns the receipt off.
					_needPrintReceipt = confirmDialogButton == ConfirmDialogButton.Confirm;
					break;
				}
				// Confirm prints the Z report; cancel runs it without printing.
				case _printZReportTag:
				{
					FiscalReportZ(confirmDialogButton == ConfirmDialogButton.Confirm);
					break;
				}
				case _cydevelRefundConfirmDialogTag:
				// CydevelRefundImpl uses the caller name as its retry-dialog tag, so confirming
				// repeats the whole refund.
				case nameof(CydevelRefund):
				{
					// Cancel leaves the split in place, so the cashier can adjust it and register
					// again.
					if (confirmDialogButton == ConfirmDialogButton.Confirm)
					{
						try
						{
							await CydevelRefund();
						}
						catch (Exception e)
						{
							Console.WriteLine(e);
							throw;
						}
					}
						
					break;
				}
				case nameof(RefundWithSberbankTerminal):
				case nameof(RefundWithUcsTerminal):
				{
					// The bank has already paid out, so repeating only registers the refund again.
					if (confirmDialogButton == ConfirmDialogButton.Confirm)
					{
						var repeatResult = await CydevelRefundImpl(tag);
						if (repeatResult.Success)
							WindowCloseRequested.OnNext(repeatResult.Value);
					}

					break;
				}
				// OverSession dialog: confirming closes the fiscal day with a Z report.
				case _fiscalOverSessionDialodTag:
					switch (confirmDialogButton)
					{
						case ConfirmDialogButton.Cancel:
							break;
						case ConfirmDialogButton.Confirm:
						{
							// When printing is on request, the cashier is first asked whether to
							// print the Z report; the answer arrives under _printZReportTag.
							if (_userService.IsPrintingByRequest())
							{
								ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(tag: _printZReportTag,
									message: CommonResources.need_print_z_receipt,
									cancelable: true,
									confirmText: CommonResources.need_print_receipt_yes,
									cancelText: CommonResources.need_print_receipt_no));
							}
							else
							{
								FiscalReportZ();
							}
						}

							break;
						default:
							break;
					}

					break;
				// The bank slip failed to print after the card refund. Repeat reprints it and then
				// registers; cancel registers without the slip.
				case _bankCheckPrintingErrorTag:
					switch (confirmDialogButton)
					{
						case ConfirmDialogButton.Confirm:
							TryPrintCheck();
							break;
						// Registration here uses the Sberbank tag, so a retry from its error
						// dialog is a registration-only repeat.
						case ConfirmDialogButton.Cancel:
							var refundResult = await CydevelRefundImpl(nameof(RefundWithSberbankTerminal));
							if (refundResult.Failure)
								break;

							WindowCloseRequested.OnNext(refundResult.Value);
							break;
						default:
							break;
					}

					break;
				// UCS counterpart of the branch above.
				case _ucsBankCheckPrintingErrorTag:
					switch (confirmDialogButton)
					{
						case ConfirmDialogButton.Confirm:
							TryPrintUcsCheck();
							break;
						case ConfirmDialogButton.Cancel:
							var refundResult = await CydevelRefundImpl(nameof(RefundWithUcsTerminal));
							if (refundResult.Failure)
								break;

							WindowCloseRequested.OnNext(refundResult.Value);
							break;
						default:
							break;
					}

					break;
				// Raised only by RepeatBankCheckPrinting; confirming tries again.
				case _repeatCheckPrintingErrorTag:
					switch (confirmDialogButton)
					{
						case ConfirmDialogButton.Confirm:
							RepeatBankCheckPrinting();
							break;
						case ConfirmDialogButton.Cancel:
							break;
					}

					break;
			}
		}

		/// <summary>
		/// Reprints the stored Sberbank slip and then registers the refund. With no slip captured
		/// it registers at once. A print failure raises the same error dialog again, so the cashier
		/// can repeat until it prints or cancel to register without it.
		/// </summary>
		public async Task TryPrintCheck()
		{
			// Empty when the terminal produced no slip, so there is nothing to reprint.
			if (string.IsNullOrWhiteSpace(_bankCheck))
			{
				var refundResult = await CydevelRefundImpl(nameof(RefundWithSberbankTerminal));
				if (refundResult.Success)
					WindowCloseRequested.OnNext(refundResult.Value);

				return;
			}

			// ConfigureAwait(false) lets the rest of the method resume off the captured context,
			// so the dialog and registration below may run on a thread-pool thread.
			var printingResult = await _cydevelFiscalService.PrintPaymentSlip(_bankCheck).ConfigureAwait(false);

			if (printingResult.Failure)
			{
				ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs(
					tag: _bankCheckPrintingErrorTag,
					message: CommonResources.error_bank_check_printing,
					cancelable: true,
					confirmText: CommonResources.common_repeat,
					cancelText: CommonResources.common_cancel));

				return;
			}

			var refResult = await CydevelRefundImpl(nameof(RefundWithSberbankTerminal));
			if (refResult.Success)
				WindowCloseRequested.OnNext(refResult.Value);
		}

		/// <summary>
		/// UCS counterpart of TryPrintCheck, using _ucsBankCheck and the UCS error tag.
		/// </summary>
		public async Task TryPrintUcsCheck()
		{
			if (string.IsNullOrWhiteSpace(_ucsBankCheck))
			{
				var refundResult = await CydevelRefundImpl(nameof(RefundWithUcsTerminal));
				if (refundResult.Success)
					WindowCloseRequested.OnNext(refundResult.Value);

				return;
			}

			var printingResult = await _cydevelFiscalService.PrintPaymentSlip(_ucsBankCheck).ConfigureAwait(false);

			if (printingResult.Failure)
			{
				ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs(
					tag: _ucsBankCheckPrintingErrorTag,
					message: CommonResources.error_bank_check_printing,
					cancelable: true,
					confirmText: CommonResources.common_repeat,
					cancelText: CommonResources.common_cancel));

				return;
			}

			var refResult = await CydevelRefundImpl(nameof(RefundWithUcsTerminal));
			if (refResult.Success)
				WindowCloseRequested.OnNext(refResult.Value);
		}

		/// <summary>
		/// Input filter for the quantity field, where willbe is the text after the edit. Only whole
		/// units are allowed when the item is composite or its BaseToUnitRatio is not 1. An empty
		/// field stands for the initial amount, and the result must lie between 0 and the sold
		/// amount. With a comma separator, "1,5" is refused for a composite item.
		/// </summary>
		public bool ValidateAmountField(string now, string willbe)
		{
			if ((_saleItem.IsComposite || _saleItem.BaseToUnitRatio != decimal.One) && willbe.Contains(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator))
				return false;

			var amount = string.IsNullOrEmpty(willbe) ? _initialAmount : decimal.Parse(willbe);
			return amount >= 0 && amount <= _saleItem.Amount;
		}

		/// <summary>
		/// Cash input filter: the value may range from 0 up to the split's cash-plus-cashless
		/// total, for example up to 500 for 300 cash and 200 cashless. With no split, no input is
		/// accepted.
		/// </summary>
		public bool ValidateCashField(string now, string willbe)
		{
			if (_refund.HasNoValue)
				return false;

			var cash = string.IsNullOrEmpty(willbe) ? decimal.Zero : decimal.Parse(willbe);
			return cash >= 0 && cash <= _refund.Value.Payment.Cash + _refund.Value.Payment.Cashless;
		}

		/// <summary>
		/// Same bound for the cashless input.
		/// </summary>
		public bool ValidateCashlessField(string now, string willbe)
		{
			if (_refund.HasNoValue)
				return false;

			var cashless = string.IsNullOrEmpty(willbe) ? decimal.Zero : decimal.Parse(willbe);
			return cashless >= 0 && cashless <= _refund.Value.Payment.Cash + _refund.Value.Payment.Cashless;
		}

		/// <summary>
		/// The single place that changes the quantity and notifies the view.
		/// </summary>
		private void SetRefundAmount(decimal amount)
		{
			_refundAmount = amount; OnPropertyChanged(nameof(RefundAmount));
		}

		/// <summary>
		/// A department change closes the screen without a result.
		/// </summary>
		private void UserServiceOnCurrentDepartmentChanged(object sender, AccountContext eventArgs)
		{
			WindowCloseRequested.OnNext(Maybe.None<StatisticSale>());
		}

		/// <summary>
		/// Asks the cashier to confirm registration; the answer comes back with
		/// _cydevelRefundConfirmDialogTag and runs CydevelRefund.
		/// </summary>
		private void CydevelRefundWithDialog()
		{
			ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(
				tag: _cydevelRefundConfirmDialogTag,
				message: CommonResources.show_refund_confirmation_question,
				cancelable: true,
				confirmText: CommonResources.sale_register,
				cancelText: CommonResources.common_cancel));

			// Clears Inactive so the buttons respond again if the dialog is cancelled.
			Inactive = false;
		}

		/// <summary>
		/// Registers the refund (receipt and server) and, on success, closes the window with the
		/// resulting sale. Failures are reported by CydevelRefundImpl and tagged with this method's
		/// name, so they can be retried.
		/// </summary>
		private async Task CydevelRefund()
		{
			var result = await CydevelRefundImpl(nameof(CydevelRefund));

			if (result.Success)
				WindowCloseRequested.OnNext(result.Value);
		}

		/// <summary>
		/// Refunds to the card through the Sberbank terminal, then registers. Requires _refund to
		/// have a value. When the split also has a cash part, the money box must hold at least that
		/// much, or the refund stops with a dialog before the terminal is used.
		/// </summary>
		private async Task RefundWithSberbankTerminal(string transactionNumber = null)
		{
			//mark:цепочка проверок на спободную сумму в кассе...
			ProgressBar = new ProgressBarInfo(CommonResources.common_loading, ProgressBarInfo.ProgressBarType.Dialog);
			// The money box check applies only when part of the refund is paid in cash.
			if (_refund.Value.Payment.Cash > 0m)
			{
				var cashInBoxResult = await _cydevelFiscalService.GetMoneyBoxSumm();
				if (cashInBoxResult.Failure)
				{
					ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs("cashInBox", cashInBoxResult.Error,
						cancelable: true));
					ProgressBar = null;
					return;
				}

				// For example, 300 cash to return with 250 in the box stops here.
				if (cashInBoxResult.Success && cashInBoxResult.Value < _refund.Value.Payment.Cash)
				{
					ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs("cashInBox",
						CommonResources.error_summ_in_cashbox_less,
						cancelable: true));
					ProgressBar = null;
					return;
				}
			}

			// Reset so that a slip from an earlier attempt is not reprinted if the terminal
			// produces none.
			_bankCheck = string.Empty;
			// The amount goes to the terminal in hundredths, so 150.25 becomes 15025.
			// decimal.ToUInt32 drops any smaller fraction and throws OverflowException for a value
			// outside the UInt32 range.
			var sberbankResult = await _sberbankPaymentService.Refund(
				decimal.ToUInt32(_refund.Value.Payment.Cashless * 100),
				async s =>
				{
					// The callback receives the slip text and returns whether printing succeeded,
					// with the printer result attached for the OverSession check below.
					_bankCheck = s;
					switch (_userService.ApplicationSettings.SberbankSettings.PinpadChecksCount)
					{
						case SberbankPinpadChecksCount.One:
							// One slip per operation. With a copy configured, the slip prints a
							// second time after the configured cut method; without one, it prints
							// once.
							if (_userService.ApplicationSettings.SberbankSettings.PrintBankCheckCopy)
							{
								var checkPrintingResult = await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);
								if (checkPrintingResult.Success && checkPrintingResult.Value == PrintCheckResult.Ok)
								{
									// The copy follows the cut setting: None prints at once, Knife
									// cuts the paper first, and Delay waits 2.5 seconds. Any other
									// value prints no copy. The returned result is that of the
									// last print.
									switch (_userService.ApplicationSettings.SberbankSettings.WayToCutCheckCopy)
									{
										case SberbankWayToCutCheckCopy.None:
											checkPrintingResult = await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);
											break;
										case SberbankWayToCutCheckCopy.Knife:
											await _cydevelFiscalService.CutCheck().ConfigureAwait(false);
											checkPrintingResult = await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);
											break;
										case SberbankWayToCutCheckCopy.Delay:
											await Task.Delay(2500);
											checkPrintingResult = await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);
											break;
										default:
											break;
									}

									return new PilotNt.CheckPrintingResult
									{
										CheckPrintingSuccess = checkPrintingResult.Success && checkPrintingResult.Value == PrintCheckResult.Ok,
										CheckPrintingData = checkPrintingResult
									};
								}
								else
								{
									return new PilotNt.CheckPrintingResult
									{
										CheckPrintingSuccess = checkPrintingResult.Success && checkPrintingResult.Value == PrintCheckResult.Ok,
										CheckPrintingData = checkPrintingResult
									};
								}
							}
							else
							{
								var checkPrintingResult = await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);

								return new PilotNt.CheckPrintingResult
								{
									CheckPrintingSuccess = checkPrintingResult.Success && checkPrintingResult.Value == PrintCheckResult.Ok,
									CheckPrintingData = checkPrintingResult
								};
							}
						// The terminal returns both slips in one string. The first slip is its
						// first Length / 2 characters, and the second slip starts right after
						// them.
						case SberbankPinpadChecksCount.Two:
							var firstCheck = s.Substring(0, s.Length / 2);
							var secondCheck = s.Substring(s.Length / 2, s.Length - s.Length / 2 - 1);
							var checkPrintingResult1 = await _cydevelFiscalService.PrintPaymentSlip(firstCheck).ConfigureAwait(false);

							// The second slip prints only if the first printed OK, after the
							// configured cut method.
							if (checkPrintingResult1.Success && checkPrintingResult1.Value == PrintCheckResult.Ok)
							{
								switch (_userService.ApplicationSettings.SberbankSettings.WayToCutCheckCopy)
								{
									case SberbankWayToCutCheckCopy.None:
										checkPrintingResult1 = await _cydevelFiscalService.PrintPaymentSlip(secondCheck)
											.ConfigureAwait(false);
										break;
									case SberbankWayToCutCheckCopy.Knife:
										await _cydevelFiscalService.CutCheck().ConfigureAwait(false);
										checkPrintingResult1 = await _cydevelFiscalService.PrintPaymentSlip(secondCheck)
											.ConfigureAwait(false);
										break;
									case SberbankWayToCutCheckCopy.Delay:
										await Task.Delay(2500);
										checkPrintingResult1 = await _cydevelFiscalService.PrintPaymentSlip(secondCheck)
											.ConfigureAwait(false);
										break;
									default:
										break;
								}

								return new PilotNt.CheckPrintingResult()
								{
									CheckPrintingSuccess = checkPrintingResult1.Success &&
																   checkPrintingResult1.Value == PrintCheckResult.Ok,
									CheckPrintingData = checkPrintingResult1
								};
							}
							else
							{
								return new PilotNt.CheckPrintingResult()
								{
									CheckPrintingSuccess = checkPrintingResult1.Success &&
																   checkPrintingResult1.Value == PrintCheckResult.Ok,
									CheckPrintingData = checkPrintingResult1
								};
							}
						// An unknown slip count prints nothing and reports failure.
						default:
							return new PilotNt.CheckPrintingResult
							{
								CheckPrintingSuccess = false,
								CheckPrintingData = null
							};
					}
				}, transactionNumber ?? _sale.PaymentTransactionNumber);
			// Hidden before any dialog below, so it does not cover that dialog.
			ProgressBar = null;
			//обработка ошибки от фискального регистратора, при попытке печати чека
			var printCheckResult = sberbankResult.Result?.PrintCheckResult?.CheckPrintingData as Result<PrintCheckResult>;
			// Checked before Success. An OverSession result from the printer shows the Z-report
			// dialog, and this method then registers nothing, even when the card refund itself
			// succeeded.
			if (printCheckResult?.Value == PrintCheckResult.OverSession)
			{
				ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(tag: _fiscalOverSessionDialodTag,
					FiscalResources.OverSessionDialogText,
					confirmText: CommonResources.common_yes_yes,
					cancelText: CommonResources.common_no_no,
					cancelable: true));
			}
			else
			if (sberbankResult.Success)
			{
				// The card refund is done but the slip failed. The cashier can reprint through
				// TryPrintCheck or register without the slip.
				if (!sberbankResult.Result.PrintCheckResult.CheckPrintingSuccess)
				{
					ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs(
						tag: _bankCheckPrintingErrorTag,
						message: CommonResources.bank_refund_success_printing_error,
						cancelable: true,
						confirmText: CommonResources.common_repeat,
						cancelText: CommonResources.common_cancel));

					return;
				}

				// This method's name is the retry tag, which ConfirmDialogResultCommand maps to a
				// repeat of CydevelRefundImpl alone.
				var refundResult = await CydevelRefundImpl(nameof(RefundWithSberbankTerminal));
				if (refundResult.Success)
					WindowCloseRequested.OnNext(refundResult.Value);
			}
			else
			{
				// Terminal failure: its error message is shown and nothing is registered.
				ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs("cashlessOperationResult",
					sberbankResult.ErrorMessage, cancelable: true));
			}
		}

		/// <summary>
		/// UCS counterpart of RefundWithSberbankTerminal, with the same cash check, slip printing
		/// and registration. The differences: the amount is converted with ToInt32 and passed twice
		/// to the UCS call, and the OverSession result is looked at only when the UCS refund fails.
		/// </summary>
		private async Task RefundWithUcsTerminal(string transactionNumber = null)
		{
			ProgressBar =
				new ProgressBarInfo(CommonResources.common_loading, ProgressBarInfo.ProgressBarType.Dialog);

			if (_refund.Value.Payment.Cash > 0m)
			{
				var cashInBoxResult = await _cydevelFiscalService.GetMoneyBoxSumm();
				if (cashInBoxResult.Failure)
				{
					ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs("cashInBox", cashInBoxResult.Error,
						cancelable: true));
					ProgressBar = null;
					return;
				}

				if (cashInBoxResult.Success && cashInBoxResult.Value < _refund.Value.Payment.Cash)
				{
					ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs("cashInBox",
						CommonResources.error_summ_in_cashbox_less,
						cancelable: true));
					ProgressBar = null;
					return;
				}
			}

			_ucsBankCheck = string.Empty;
			// As with Sberbank, 150.25 is sent as 15025.
			var ucsResult = await _ucsService.Value.Refund(
				decimal.ToInt32(_refund.Value.Payment.Cashless * 100), async s =>
				{
					_ucsBankCheck = s;

					switch (_userService.ApplicationSettings.UcsSettings.PinpadChecksCount)
					{
						case UcsPinpadChecksCount.One:
							if (_userService.ApplicationSettings.UcsSettings.PrintBankCheckCopy)
							{
								var checkPrintingResult = await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);

								if (checkPrintingResult.Success && checkPrintingResult.Value == PrintCheckResult.Ok)
								{
									switch (_userService.ApplicationSettings.UcsSettings.WayToCutCheckCopy)
									{
										case UcsWayToCutCheckCopy.None:
											checkPrintingResult = await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);
											break;
										case UcsWayToCutCheckCopy.Knife:
											await _cydevelFiscalService.CutCheck().ConfigureAwait(false);
											checkPrintingResult = await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);
											break;
										case UcsWayToCutCheckCopy.Delay:
											await Task.Delay(2500);
											checkPrintingResult = await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);
											break;
										default:
											break;
									}

									return new CheckPrintingResult
									{
										CheckPrintingSuccess = checkPrintingResult.Success && checkPrintingResult.Value == PrintCheckResult.Ok,
										CheckPrintingData = checkPrintingResult
									};
								}
								else
								{
									return new CheckPrintingResult
									{
										CheckPrintingSuccess = checkPrintingResult.Success && checkPrintingResult.Value == PrintCheckResult.Ok,
										CheckPrintingData = checkPrintingResult
									};
								}
							}
							else
							{
								var checkPrintingResult = await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);

								return new CheckPrintingResult
								{
									CheckPrintingSuccess = checkPrintingResult.Success && checkPrintingResult.Value == PrintCheckResult.Ok,
									CheckPrintingData = checkPrintingResult
								};
							}
						case UcsPinpadChecksCount.Two:
							var firstCheck = s.Substring(0, s.Length / 2);
							var secondCheck = s.Substring(s.Length / 2, s.Length - s.Length / 2 - 1);
							var checkPrintingResult1 = await _cydevelFiscalService.PrintPaymentSlip(firstCheck).ConfigureAwait(false);

							if (checkPrintingResult1.Success && checkPrintingResult1.Value == PrintCheckResult.Ok)
							{
								switch (_userService.ApplicationSettings.UcsSettings.WayToCutCheckCopy)
								{
									case UcsWayToCutCheckCopy.None:
										checkPrintingResult1 = await _cydevelFiscalService.PrintPaymentSlip(secondCheck)
											.ConfigureAwait(false);
										break;
									case UcsWayToCutCheckCopy.Knife:
										await _cydevelFiscalService.CutCheck().ConfigureAwait(false);
										checkPrintingResult1 = await _cydevelFiscalService.PrintPaymentSlip(secondCheck)
											.ConfigureAwait(false);
										break;
									case UcsWayToCutCheckCopy.Delay:
										await Task.Delay(2500);
										checkPrintingResult1 = await _cydevelFiscalService.PrintPaymentSlip(secondCheck)
											.ConfigureAwait(false);
										break;
									default:
										break;
								}

								return new CheckPrintingResult
								{
									CheckPrintingSuccess = checkPrintingResult1.Success && checkPrintingResult1.Value == PrintCheckResult.Ok,
									CheckPrintingData = checkPrintingResult1
								};
							}
							else
							{
								return new CheckPrintingResult
								{
									CheckPrintingSuccess = checkPrintingResult1.Success && checkPrintingResult1.Value == PrintCheckResult.Ok,
									CheckPrintingData = checkPrintingResult1
								};
							}
						default:
							return new CheckPrintingResult
							{
								CheckPrintingSuccess = false,
								CheckPrintingData = null
							};
					}
				}, transactionNumber ?? _sale.PaymentTransactionNumber, decimal.ToInt32(_refund.Value.Payment.Cashless * 100));
			// Hidden before the result dialogs below.
			ProgressBar = null;

			if (ucsResult.Success)
			{
				// The card refund is done but the slip failed. The cashier can reprint through
				// TryPrintUcsCheck or register without the slip.
				if (!ucsResult.Result.PrintCheckResult.CheckPrintingSuccess)
				{
					ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs(
						tag: _ucsBankCheckPrintingErrorTag,
						message: CommonResources.bank_refund_success_printing_error,
						cancelable: true,
						confirmText: CommonResources.common_repeat,
						cancelText: CommonResources.common_cancel));

					return;
				}

				var result = await CydevelRefundImpl(nameof(RefundWithUcsTerminal));
				if (result.Success)
					WindowCloseRequested.OnNext(result.Value);
			}
			else
			{
				// On failure, an OverSession printer result gets the Z-report dialog. Otherwise
				// the UCS Data text is shown, or a generic error when that text is blank.
				var printCheckResult = ucsResult.Result?.PrintCheckResult?.CheckPrintingData as Result<PrintCheckResult>;
				if (printCheckResult?.Value == PrintCheckResult.OverSession)
				{
					ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(tag: _fiscalOverSessionDialodTag,
						FiscalResources.OverSessionDialogText,
						confirmText: CommonResources.common_yes_yes,
						cancelText: CommonResources.common_no_no,
						cancelable: true));
				}
				else
					ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs("cashlessOperationResult",
						string.IsNullOrWhiteSpace(ucsResult.Data) ? CommonResources.common_error : ucsResult.Data,
						cancelable: true));
			}
		}

		/// <summary>
		/// Reprints the stored Sberbank slip. On failure it raises a repeat dialog that leads back
		/// here through _repeatCheckPrintingErrorTag. It does not register the refund.
		/// </summary>
		public async Task RepeatBankCheckPrinting()
		{
			var bankCheckResult = await _cydevelFiscalService.PrintPaymentSlip(_bankCheck).ConfigureAwait(false);

			if (bankCheckResult.Success) return;

			ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs(
				tag: _repeatCheckPrintingErrorTag,
				message: CommonResources.error_bank_check_printing,
				cancelable: true,
				confirmText: CommonResources.common_repeat,
				cancelText: CommonResources.common_cancel));
		}

		/// <summary>
		/// Final step of every registration path: prints the fiscal refund receipt when needed,
		/// then calls SendRefund. repeatActionTag is the name of the calling flow and becomes the
		/// tag of any retry dialog. Returns the sale from the service on success, or a failed
		/// result after showing its dialog. Requires _refund to have a value.
		/// </summary>
		private async Task<Result<StatisticSale>> CydevelRefundImpl(string repeatActionTag)
		{
			ProgressBar = new ProgressBarInfo(CommonResources.refund_refund_in_process, ProgressBarInfo.ProgressBarType.Dialog);

			try
			{
				// The receipt is skipped when printing is off, in demo mode, or for the six listed
				// other-payment types; those cases go straight to SendRefund.
				if (_cydevelFiscalService.CheckPrintingEnabled && !_accountContext.IsDemoMode && _refund.Value.Payment.OtherPaymentType != OtherPaymentType.YandexEda && _refund.Value.Payment.OtherPaymentType != OtherPaymentType.DeliveryClub && _refund.Value.Payment.OtherPaymentType != OtherPaymentType.OkoloCheremushki && _refund.Value.Payment.OtherPaymentType != OtherPaymentType.DD
															 && _refund.Value.Payment.OtherPaymentType != OtherPaymentType.Foodport && _refund.Value.Payment.OtherPaymentType != OtherPaymentType.Megamarket)
				{
					// Builds the fiscal sale from the split and any scanned components, prints it
					// with the sale number, and applies the print-on-request answer.
					var checkPrintingResult = await _cydevelFiscalService.PrintRefundCheck(_refundService.GetRefundDomainSaleForFiscal(_sale, _saleItem, _refund.Value, _components), _sale.Number.ToString(), _needPrintReceipt);

					if (checkPrintingResult.Failure)
					{
						// The caller's own name is used as the dialog tag.
						// ConfirmDialogResultCommand maps each such tag back to a retry of the
						// receipt and the registration.
						ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(tag: repeatActionTag,
							message: string.Format(FiscalResources.CheckPrintingError, checkPrintingResult.Error),
							cancelable: true,
							confirmText: CommonResources.common_repeat,
							cancelText: CommonResources.common_cancel));

						// The failure is carried into a Result<StatisticSale> with no value, so
						// callers only need to test Success.
						return checkPrintingResult.ChangeValue<StatisticSale>(default(StatisticSale));
					}

					// OverSession means the printer needs a Z report first. The refund is not
					// sent, and the Z-report dialog is raised instead.
					if (checkPrintingResult.Value == PrintCheckResult.OverSession)
					{
						ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(tag: _fiscalOverSessionDialodTag,
							message: FiscalResources.OverSessionDialogText,
							cancelable: true,
							confirmText: CommonResources.common_yes_yes,
							cancelText: CommonResources.common_no_no));

						return Result.Fail<StatisticSale>(FiscalResources.OverSessionDialogText);
					}
				}

				// Reached only when the receipt printed or was not needed; a receipt failure
				// returns before this call.
				var result = await _refundService.SendRefund(_sale, _saleItem, _refund.Value).ConfigureAwait(false);
				if (result.Failure)
				{
					ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(tag: repeatActionTag,
						message: string.IsNullOrWhiteSpace(result.Error) ? CommonResources.common_error : result.Error,
						cancelable: true,
						confirmText: CommonResources.common_repeat,
						cancelText: CommonResources.common_cancel));
				}
				else
				{
					// The window is closed by the caller, not here.
					ToastRequested.OnNext(new ToastRequestedArgs(CommonResources.refund_registered));
				}

				return result;
			}
			finally
			{
				// Cleared on every exit, including exceptions.
				ProgressBar = null;
			}
		}

		/// <summary>
		/// Closes the fiscal day with a Z report, printing it unless needPrint is false, and logs
		/// the outcome. A failure raises an error dialog with a repeat button.
		/// </summary>
		private async Task FiscalReportZ(bool needPrint = true)
		{
			ProgressBar = new ProgressBarInfo(CommonResources.refund_refund_in_process, ProgressBarInfo.ProgressBarType.Dialog);
			try
			{
				var fiscalDayEnd = await _cydevelFiscalService.ReportZ(needPrint);
				_logger.Log("Report-Z from RefundItemViewModel");
				if (fiscalDayEnd.Failure)
				{
					_logger.Log("Report-Z from RefundItemViewModel FAILED");
					ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(tag: _fiscalErrorDialogTag,
						message: string.Format(FiscalResources.CheckPrintingError, fiscalDayEnd.Error),
						cancelable: true,
						confirmText: CommonResources.common_repeat,
						cancelText: CommonResources.common_cancel));
				}
				else
				{
					_logger.Log("Report-Z from RefundItemViewModel SUCCESS");
				}
			}
			finally
			{
				ProgressBar = null;
			}
		}

		/// <summary>
		/// Switches between the amount page (None) and the payment page (a split). Clears Inactive
		/// and raises a change for each property that reads _refund; any new property that depends
		/// on _refund needs its name added here.
		/// </summary>
		private void SetRefund(Maybe<Cydevel.Core.Api.Cydevel.Data.Refund> refund)
		{
			Inactive = false;
			_refund = refund;

			OnPropertyChanged(nameof(Title));
			OnPropertyChanged(nameof(BonusRefund));
			OnPropertyChanged(nameof(CashRefund));
			OnPropertyChanged(nameof(CashlessRefund));
			OnPropertyChanged(nameof(Page));
			OnPropertyChanged(nameof(LeftButtonTitle));
			OnPropertyChanged(nameof(RightButtonTitle));
			OnPropertyChanged(nameof(BonusRefundLayoutVisible));
			OnPropertyChanged(nameof(AdditionalRefund));
			OnPropertyChanged(nameof(AdditionalPaymentBoxTitle));
			OnPropertyChanged(nameof(SaleAdditionalPaymentBoxVisible));
			OnPropertyChanged(nameof(ElectronicCheckVisible));
		}

		/// <summary>
		/// Cash plus cashless plus other, without bonus: 300 + 200 + 0 shows as 500 with the
		/// tenant's currency symbol.
		/// </summary>
		private string GetTotalRefund()
		{
			return _refund.HasNoValue
				? string.Empty
				: ValuesConverter.GetFormatPriceWithCurrency(_refund.Value.Payment.Cash + _refund.Value.Payment.Cashless + _refund.Value.Payment.Other, _tenantContext.Tenant.GetCurrencySymbol());
		}

		/// <summary>
		/// Answer from the Evotor payback screen. A cancel does nothing, a failure shows its error,
		/// and a success registers the refund through CydevelRefund, which reads the split stored
		/// in _refund.
		/// </summary>
		public async Task OpenEvotorPaybackRequestResult(Result result, bool canceled)
		{
			if (canceled)
				return;

			if (result.Failure)
			{
				ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(tag: _evotorOpenSaleErrorDialogTag,
					message: result.Error,
					cancelable: true));
			}
			else
			{
				await CydevelRefund();
			}
		}
	}
}
