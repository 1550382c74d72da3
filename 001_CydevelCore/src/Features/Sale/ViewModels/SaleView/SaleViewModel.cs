/*
 * Drives the sale screen. It shows the current sale or a deferred sale as formatted strings and
 * flags, lets the cashier edit discount, bonus, comment and the payment split, and runs checkout:
 * an optional card-terminal payment, the fiscal check and registration of the sale. Every read
 * goes through _trueSale, and every change to the sale goes through ICurrentSaleService, whose
 * SaleChanged event pushes property-change notifications back to the view. The view receives
 * one-way signals through the ViewRequest properties and answers through result commands; dialog
 * answers are routed by tag string in OnConfirmDialogResult. The host calls an Init overload, then
 * OnCreate, then StartCommand to subscribe to service events, and StopCommand to unsubscribe.
 * Inactive acts as a busy latch: commands set it before a dialog or a long operation and return
 * early while it is set, and result handlers or failure paths clear it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Database.AccountDatabase.Entities;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Helpers;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.User;
using Cydevel.Core.Features.Sale.Domain;
using PilotNt;
using Cydevel.Core.Features.Evotor;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using PilotNt.PilotNtApi;
using Tools;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Api;
using System.Runtime.CompilerServices;
using Cydevel.Core.Features.Referral;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Features.Tenant;
using MethodBoundaryAspect.Fody.Attributes;
using PrintCheckResult = Cydevel.Core.Features.Fiscal.PrintCheckResult;
using SaleItem = Cydevel.Core.Database.AccountDatabase.Entities.SaleItem;
using DiscountType = Cydevel.Core.Features.Sale.Domain.DiscountType;
using OtherPaymentType = Cydevel.Core.Features.Sale.Domain.OtherPaymentType;
using Ucs;

namespace Cydevel.Core.Features.Sale.ViewModels.SaleView
{
	/// <summary>
	/// Keeps no copy of sale amounts, only text-field buffers. Totals, discount and payment parts
	/// are read from the sale on every property get, so one PropertyChanged with an empty name is
	/// enough to refresh the whole screen.
	/// </summary>
	public sealed class SaleViewModel : NotifyObject
	{
		private readonly IEvotorService _evotorService;
		private readonly ICurrentSaleService _currentSaleService;
		private readonly IPriceList _priceList;
		private readonly ITimeConverter _timeConverter;
		private readonly ICydevelFiscalService _cydevelFiscalService;
		private readonly IReferralService _referralService;
		private readonly IAppDeviceService _appDeviceService;
		private readonly ICashAmountSuggestionsService _cashAmountSuggestionsService;
		private readonly IPhoneNumberService _phoneNumberService;
		private readonly IUserService _userService;
		private readonly ISberbankPaymentService _sberbankPaymentService;
		/// <summary>
		/// Lazy, so the Ucs service is resolved only when UcsPayment or UcsPaymentWithoutPrintSale
		/// first reads Value; screens that never use that terminal never obtain it.
		/// </summary>
		private readonly Lazy<IUcsService> _ucsPaymentService;
		private readonly IGlobalAlertDialogService _globalAlertDialogService;
		private readonly AccountContext _accountContext;
		private readonly TenantContext _tenantContext;
		private readonly IAnalyticsService _analyticsService;
		private readonly Cydevel.Core.Features.Analytics.ILogger _logger;
		/// <summary>
		/// Backing field for Inactive, the busy latch that most commands check before doing
		/// anything.
		/// </summary>
		private bool _inactive;
		/// <summary>
		/// Read by OnCreate to choose the item source. The Init overloads set it: true follows the
		/// service's live current-sale item collection, false follows the deferred sale through
		/// DeferredSaleItemsCollectionChanged.
		/// </summary>
		private bool _useCurrentSale = true;
		/// <summary>
		/// Changed only through the SalePage setter, so registration of the barcode handler stays
		/// in step with the visible page.
		/// </summary>
		private SalePage _salePage;
		private Maybe<ProgressBarInfo> _progressBar;
		/// <summary>
		/// When true, the split-screen layout rules are ignored: IsSplitScreenMode reports false
		/// and ScreenOrientationChangedCommand does nothing.
		/// </summary>
		private bool _forcePhoneMode;
		/// <summary>
		/// Dialog tags identify which dialog a ConfirmDialogButton answer belongs to in
		/// OnConfirmDialogResult. Each value equals its own name. Because they are switch case
		/// labels, two tags sharing a value would not compile.
		/// </summary>
		private const string _fiscalOverSessionDialogTag = "_fiscalOverSessionDialogTag";
		private const string _fiscalReportZErrorDialog = "_fiscalReportZErrorDialog";
		private const string _fiscalPrintCheckErrorDialog = "_fiscalPrintCheckErrorDialog";
		private const string _deleteSaleConfirmDialogTag = "_deleteSaleConfirmDialogTag";
		private const string _referralSessionExpiredDialogTag = "_referralSessionExpiredDialogTag";
		private const string _referralBalanceErrorDialogTag = "_referralBalanceErrorDialogTag";
		private const string _referralErrorDialogTag = "_referralErrorDialogTag";
		private const string _evotorOpenSaleErrorDialogTag = "_evotorOpenSaleErrorDialogTag";
		/// <summary>
		/// Raised by ClockClickedCommand when a deferred sale cannot replace a non-empty current
		/// sale. OnConfirmDialogResult has no case for it, so the answer leads to no action.
		/// </summary>
		private const string _deferSaleErrorConfirmDialogTag = "_deferSaleErrorConfirmDialogTag";
		private const string _repeatCheckPrintingErrorTag = "_repeatCheckPrintingErrorTag";
		private const string _fiscalOverSessionWhenAcquiringDialogTag = "_fiscalOverSessionWhenAcquiringDialogTag";
		private const string _repeatSaleCheckPrintingErrorTag = "_repeatSaleCheckPrintingErrorTag";
		private const string _evotorActivityCanceledTag = "_evotorActivityCanceledTag";
		private const string _printZReportDialogTag = "_printZReportDialogTag";
		private const string _printZReportWhenAcquiringDialogTag = "_printZReportWhenAcquiringDialogTag";
		private const string _printReceiptDialogTag = "_printReceiptDialogTag";
		private const string CashlessWithoutPrintDialogTag = "CashlessWithoutPrintDialogTag";
		private const string CashlessWithPrintDialogTag = "CashlessWithPrintDialogTag";
		/// <summary>
		/// Domain snapshot of a deferred sale. While it is non-null, _trueSale returns it instead
		/// of searching the service's Sales list again.
		/// </summary>
		private Cydevel.Core.Features.Sale.Domain.Sale _cachedDeferredSale;
		/// <summary>
		/// Guid.Empty means the screen works on the service's live CurrentSale. Any other value
		/// makes _trueSale resolve a deferred sale, and ClockClickedCommand then moves that sale
		/// back to current instead of deferring.
		/// </summary>
		private Guid _saleId;

		/// <summary>
		/// Each ViewRequest is a one-way signal to the view. The view performs the UI action and,
		/// where an answer is needed, calls back the matching result method on this class.
		/// </summary>
		public ViewRequest<ToastRequestedArgs> ToastRequested { get; } = new ViewRequest<ToastRequestedArgs>();

		public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequested { get; } = new ViewRequest<ConfirmDialogRequestedArgs>();

		public ViewRequest<EditSaleItemRequestedArgs> EditSaleItemRequested { get; } = new ViewRequest<EditSaleItemRequestedArgs>();

		public ViewRequest SelectSaleClosingTypeDialogRequested { get; } = new ViewRequest();

		public ViewRequest ShowDiscountDialogRequest { get; } = new ViewRequest();

		public ViewRequest<ReferralDialogOpenedFrom> SelectBonusCardTypeDialogRequested { get; } = new ViewRequest<ReferralDialogOpenedFrom>();

		public ViewRequest ReferralCardSessionExpiredDialogRequested { get; } = new ViewRequest();

		public ViewRequest<BonusCardInfoArgs> ShowBonusCardInfoRequested { get; } = new ViewRequest<BonusCardInfoArgs>();

		/// <summary>
		/// Raised when a sale is completed, deleted, deferred or refunded, from
		/// OnSafeInvokeException, and when the layout no longer fits.
		/// </summary>
		public ViewRequest WindowCloseRequested { get; } = new ViewRequest();

		/// <summary>
		/// Carries the sale with merged discount items for the Evotor sale screen; the outcome
		/// returns through OpenEvotorSaleRequestResult or EvotorActivityCanceled.
		/// </summary>
		public ViewRequest<IReadOnlySale> OpenEvotorSaleRequest { get; } = new ViewRequest<IReadOnlySale>();

		public ViewRequest ReferralGetCardByPhoneRequest { get; } = new ViewRequest();

		public ViewRequest ReferralScanCardRequest { get; } = new ViewRequest();

		public ViewRequest ReferralIssueCardRequest { get; } = new ViewRequest();

		public ViewRequest<string> ReferralGetCardByNumberRequest { get; } = new ViewRequest<string>();

		public ViewRequest MoveDeferredSaleToCurrentRequest { get; } = new ViewRequest();

		public ViewRequest ElectronicCheckDataChangedRequest { get; } = new ViewRequest();

		/// <summary>
		/// The view fills the passed object synchronously. ReferralScanCardCommand reads
		/// PermissionGranted right after OnNext returns, so the permission check must complete
		/// before OnNext returns.
		/// </summary>
		public ViewRequest<CheckPermissionRequestedResult> CheckPermissionRequested { get; } = new ViewRequest<CheckPermissionRequestedResult>();

		public ViewRequest ShowCameraPermissionDialogRequested { get; } = new ViewRequest();

		public ViewRequest SelectAcuiringDialogRequested { get; } = new ViewRequest();

		/// <summary>
		/// Carries display names only. The view answers with an index to
		/// AdditionalPaymentDialogResultCommand, which indexes
		/// ApplicationSettings.AdditionalPaymentTypes, so the names array and the types array must
		/// stay in the same order.
		/// </summary>
		public ViewRequest<string[]> AdditionalPaymentDialogRequested { get; } = new ViewRequest<string[]>();

		/// <summary>
		/// Raised only by PrintSaleCheck, and only when the fiscal result is Success with
		/// PrintCheckResult.Ok; it passes the printed sale's Id.
		/// </summary>
		public ViewRequest<Guid> SaveLastPrintedSaleIdRequested { get; } = new ViewRequest<Guid>();

		/// <summary>
		/// Every dependency is required, and a null argument throws ArgumentNullException.
		/// TimeConverter and PriceList are also exposed as public properties for the view's item
		/// rendering.
		/// </summary>
		public SaleViewModel(
			ICurrentSaleService currentSaleService,
			IPriceList priceList,
			ICydevelFiscalService cydevelFiscalService,
			ITimeConverter timeConverter,
			IPhoneNumberService phoneNumberService,
			IReferralService referralService,
			IAppDeviceService appDeviceService,
			ICashAmountSuggestionsService cashAmountSuggestionsService,
			IEvotorService evotorService,
			IUserService userService,
			ISberbankPaymentService sberbankPaymentService,
			IGlobalAlertDialogService globalAlertDialogService,
			AccountContext accountContext,
			IAnalyticsService analyticsService,
			Lazy<IUcsService> ucsPaymentService,
			Cydevel.Core.Features.Analytics.ILogger logger,
			TenantContext tenantContext)
		{
			_sberbankPaymentService = sberbankPaymentService
			                          ?? throw new ArgumentNullException(nameof(sberbankPaymentService));
			_globalAlertDialogService = globalAlertDialogService
			                            ?? throw new ArgumentNullException(nameof(globalAlertDialogService));
			_accountContext = accountContext ?? throw new ArgumentNullException(nameof(accountContext));
			_analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
			_ucsPaymentService = ucsPaymentService ?? throw new ArgumentNullException(nameof(ucsPaymentService));
			_evotorService = evotorService ?? throw new ArgumentNullException(nameof(evotorService));
			_currentSaleService = currentSaleService ?? throw new ArgumentNullException(nameof(currentSaleService));
			_priceList = priceList ?? throw new ArgumentNullException(nameof(priceList));
			_timeConverter = timeConverter ?? throw new ArgumentNullException(nameof(timeConverter));
			_cydevelFiscalService = cydevelFiscalService ?? throw new ArgumentNullException(nameof(cydevelFiscalService));
			_referralService = referralService ?? throw new ArgumentNullException(nameof(referralService));
			_appDeviceService = appDeviceService ?? throw new ArgumentNullException(nameof(appDeviceService));
			_cashAmountSuggestionsService = cashAmountSuggestionsService ??
			                                throw new ArgumentNullException(nameof(cashAmountSuggestionsService));
			_phoneNumberService = phoneNumberService ?? throw new ArgumentNullException(nameof(phoneNumberService));
			_userService = userService ?? throw new ArgumentNullException(nameof(userService));
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
			_tenantContext = tenantContext ?? throw new ArgumentNullException(nameof(tenantContext));
			TimeConverter = timeConverter;
			PriceList = priceList;
		}

		/// <summary>
		/// Reports the exception to analytics and shows its text in the global alert dialog. Any
		/// failure while reporting is swallowed, and the finally block always asks the view to
		/// close the window, so an exception handled here ends the sale screen.
		/// </summary>
		[OnExceptionAspect]
		void OnSafeInvokeException(MethodExecutionArgs args)
		{
			try
			{
				_analyticsService.Error(args.Exception, false);
				_globalAlertDialogService.ShowDialog(args.Exception?.ToString());
			}
			catch
			{
				//ignored
			}
			finally
			{
				WindowCloseRequested.OnNext(null);
			}
		}

		/// <summary>
		/// Entry point for the current sale. It does not reset _saleId, so _trueSale returns
		/// CurrentSale only while _saleId is still Guid.Empty.
		/// </summary>
		public void Init(bool forcePhoneMode)
		{
			_forcePhoneMode = forcePhoneMode;
			_useCurrentSale = true;
		}

		/// <summary>
		/// Entry point for a deferred sale. It must run before OnCreate, because _useCurrentSale,
		/// set here to false, decides which item source OnCreate wires.
		/// </summary>
		public void Init(Guid saleId, bool forcePhoneMode)
		{
			if (saleId != Guid.Empty)
				_cachedDeferredSale = _currentSaleService.Sales.FirstOrDefault(t => t.Id == _saleId)?.ToDomain();
			_saleId = saleId;
			_forcePhoneMode = forcePhoneMode;
			_useCurrentSale = false;
		}

		private Cydevel.Core.Features.Sale.Domain.Sale _trueSale
		{
			get
			{
				if(_saleId == Guid.Empty)
					return _currentSaleService.CurrentSale;
				else return _cachedDeferredSale ??
				            _currentSaleService.Sales.FirstOrDefault(t => t.Id == _saleId)?.ToDomain();
			}
		}

		/// <summary>
		/// The split-screen layout is used only when the device reports it and the screen was not
		/// opened in forced phone mode.
		/// </summary>
		private bool IsSplitScreenMode => !_forcePhoneMode && _appDeviceService.IsSplitScreenMode;

		/// <summary>
		/// Amount before the discount: payment total plus the absolute discount. For example, a
		/// total of 900 with a 100 discount shows 1000 followed by the tenant's currency symbol.
		/// </summary>
		public string SubTotal => (_trueSale.Payment.Total + _trueSale.AbsoluteDiscount).
			GetFormatPriceWithCurrency(_tenantContext.Tenant.GetCurrencySymbol());

		/// <summary>
		/// Counts item lines, not unit quantities: two lines of three units each show "2".
		/// </summary>
		public string SaleAmount => _trueSale.Items.Count.ToString();

		/// <summary>
		/// Amount still to collect after bonus points. Total 1000 with Bonus 150 gives 850. The
		/// sale is read once, so both numbers come from the same object. The payment buttons and
		/// AdditionalPaymentButtonVisible use this value.
		/// </summary>
		private decimal ToPaymentDecimal {
			get {
				var sale = _trueSale;

				return sale.Payment.Total - sale.Payment.Bonus;
			}
		}

		public string ToPayment => ToPaymentDecimal.GetFormatPriceWithCurrency(_tenantContext.Tenant.GetCurrencySymbol());

		public ITimeConverter TimeConverter { get; }

		public IPriceList PriceList { get; }

		/// <summary>
		/// Converts the sale to a database entity on every read, for views that need the stored
		/// form.
		/// </summary>
		public Cydevel.Core.Database.AccountDatabase.Entities.Sale Sale => _trueSale.ToEntity();

		private string _comment;

		/// <summary>
		/// Only a changed value is sent to the service and announced. StartCommand fills _comment
		/// straight from the sale and so skips this setter, which avoids writing the same comment
		/// back.
		/// </summary>
		public string Comment
		{
			get { return _comment; }
			set
			{
				if (_comment == value)
					return;

				_comment = value;
				_currentSaleService.SetCommentForSale(_trueSale, _comment);
				OnPropertyChanged(nameof(Comment));
			}
		}

		public bool Inactive
		{
			get => _inactive;
			private set
			{
				if (_inactive == value)
					return;

				_inactive = value;
				OnPropertyChanged();
			}
		}

		public bool PhoneTabletModeOn => _userService.ApplicationSettings.PhoneTabletModeOn;

		/// <summary>
		/// Some(info) shows a bar in the given style; the code sets null throughout to hide it. An
		/// equal value is ignored, so no change event is raised.
		/// </summary>
		public Maybe<ProgressBarInfo> ProgressBar
		{
			get => _progressBar;
			private set
			{
				if (_progressBar == value)
					return;

				_progressBar = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// async void, so the view's call returns at the first await and exceptions from awaited
		/// work do not reach the caller. A tag with no case here is ignored.
		/// </summary>
		public async void OnConfirmDialogResult(string tag, ConfirmDialogButton confirmDialogButton)
		{
			switch (tag)
			{
				// Repeat button after a failed fiscal print. PrintSaleCheck is called without
				// needPrint, so in print-on-request mode the receipt question is asked again.
				case _fiscalPrintCheckErrorDialog:
					if (confirmDialogButton != ConfirmDialogButton.Confirm)
						return;
					await PrintSaleCheck();
					break;
				// Any button reopens the bonus-card picker for the payment page, after clearing
				// the busy latch.
				case _referralSessionExpiredDialogTag:
					Inactive = false;
					SelectBonusCardTypeDialogRequested.OnNext(ReferralDialogOpenedFrom.FullSale);
					break;
				// Inactive is set and not cleared here. The service's SaleChanged with IsRemoved
				// shows the toast and closes the window, which ends the latch.
				case _deleteSaleConfirmDialogTag:
					if (confirmDialogButton != ConfirmDialogButton.Confirm)
						return;
					if (Inactive)
						return;
					Inactive = true;
					await _currentSaleService.DeleteSale(_trueSale).ConfigureAwait(false);
					break;
				// Answer to the print-Z-report question. Confirm prints the report and any other
				// button passes false to ReportZ. A failure is shown in a cancelable error dialog,
				// and the progress bar is hidden either way.
				case _printZReportDialogTag:
					ProgressBar = new ProgressBarInfo(FiscalResources.ReportZPrinting, ProgressBarInfo.ProgressBarType.Dialog);
					var resultReportZ = await _cydevelFiscalService.ReportZ(confirmDialogButton == ConfirmDialogButton.Confirm);
					_logger.Log("Report-Z from SaleViewModel - _fiscalOverSessionDialogTag");
					if (resultReportZ.Failure)
					{
						_logger.Log("Report-Z from SaleViewModel - _fiscalOverSessionDialogTag FAILED");
						ConfirmDialogRequested.OnNext(
							new ConfirmDialogRequestedArgs(
								_fiscalReportZErrorDialog,
								resultReportZ.Error,
								cancelable: true));
					}
					else
					{
						_logger.Log("Report-Z from SaleViewModel - _fiscalOverSessionDialogTag SUCCESS");
					}

					ProgressBar = null;
					break;
				// Answer to the receipt question asked by PrintSaleCheck. The button becomes
				// needPrint, so the second pass skips the question and prints or not as chosen.
				case _printReceiptDialogTag:
					await PrintSaleCheck(confirmDialogButton == ConfirmDialogButton.Confirm);
					break;
				// The fiscal shift has expired and the cashier agreed to close it. In
				// print-on-request mode the cashier is first asked whether to print the Z report;
				// otherwise the report is printed right away with printing on.
				case _fiscalOverSessionDialogTag:
					if (confirmDialogButton != ConfirmDialogButton.Confirm)
						return;
					if (_userService.IsPrintingByRequest())
					{
						ConfirmDialogRequested.OnNext(
							new ConfirmDialogRequestedArgs(
								_printZReportDialogTag,
								CommonResources.need_print_z_receipt,
								null,
								CommonResources.need_print_receipt_yes,
								CommonResources.need_print_receipt_no,
								true));
					}
					else
					{
						ProgressBar = new ProgressBarInfo(FiscalResources.ReportZPrinting, ProgressBarInfo.ProgressBarType.Dialog);
						var reportZResult = await _cydevelFiscalService.ReportZ(true);
						_logger.Log("Report-Z from SaleViewModel - _fiscalOverSessionDialogTag");
						if (reportZResult.Failure)
						{
							_logger.Log("Report-Z from SaleViewModel - _fiscalOverSessionDialogTag FAILED");
							ConfirmDialogRequested.OnNext(
								new ConfirmDialogRequestedArgs(
									_fiscalReportZErrorDialog,
									reportZResult.Error,
									cancelable: true));
						}
						else
						{
							_logger.Log("Report-Z from SaleViewModel - _fiscalOverSessionDialogTag SUCCESS");
						}

						ProgressBar = null;
					}

					break;
				// Same as the plain Z-report answer, but on success the cashier is offered a
				// repeat of the sale check, since this flow starts after a card terminal has
				// already taken the payment.
				case _printZReportWhenAcquiringDialogTag:
					ProgressBar = new ProgressBarInfo(FiscalResources.ReportZPrinting, ProgressBarInfo.ProgressBarType.Dialog);
					var reportZ = await _cydevelFiscalService.ReportZ(confirmDialogButton == ConfirmDialogButton.Confirm);
					_logger.Log("Report-Z from SaleViewModel - _fiscalOverSessionWhenAcquiringDialogTag");
					if (reportZ.Failure)
					{
						_logger.Log("Report-Z from SaleViewModel - _fiscalOverSessionWhenAcquiringDialogTag FAILED");
						ConfirmDialogRequested.OnNext(
							new ConfirmDialogRequestedArgs(
								_fiscalReportZErrorDialog,
								reportZ.Error,
								cancelable: true));
					}
					else
					{
						_logger.Log("Report-Z from SaleViewModel - _fiscalOverSessionWhenAcquiringDialogTag SUCCESS");
						ConfirmDialogRequested.OnNext(
							new ConfirmDialogRequestedArgs(
								_repeatSaleCheckPrintingErrorTag,
								CommonResources.repeat_check_printing,
								null,
								CommonResources.common_yes_yes,
								CommonResources.common_no_no,
								true));
					}

					ProgressBar = null;
					break;
				// Unlike _fiscalOverSessionDialogTag, this case does not look at which button was
				// pressed, so the Z-report flow starts on any answer.
				case _fiscalOverSessionWhenAcquiringDialogTag:
					if (_userService.IsPrintingByRequest())
					{
						ConfirmDialogRequested.OnNext(
							new ConfirmDialogRequestedArgs(
								_printZReportWhenAcquiringDialogTag,
								CommonResources.need_print_z_receipt,
								null,
								CommonResources.need_print_receipt_yes,
								CommonResources.need_print_receipt_no,
								true));
					}
					else
					{
						ProgressBar = new ProgressBarInfo(FiscalResources.ReportZPrinting, ProgressBarInfo.ProgressBarType.Dialog);
						var reportZ2 = await _cydevelFiscalService.ReportZ(true);
						_logger.Log("Report-Z from SaleViewModel - _fiscalOverSessionWhenAcquiringDialogTag");
						if (reportZ2.Failure)
						{
							_logger.Log("Report-Z from SaleViewModel - _fiscalOverSessionWhenAcquiringDialogTag FAILED");
							ConfirmDialogRequested.OnNext(
								new ConfirmDialogRequestedArgs(
									_fiscalReportZErrorDialog,
									reportZ2.Error,
									cancelable: true));
						}
						else
						{
							_logger.Log("Report-Z from SaleViewModel - _fiscalOverSessionWhenAcquiringDialogTag SUCCESS");
							ConfirmDialogRequested.OnNext(
								new ConfirmDialogRequestedArgs(
									_repeatSaleCheckPrintingErrorTag,
									CommonResources.repeat_check_printing,
									null,
									CommonResources.common_yes_yes,
									CommonResources.common_no_no,
									true));
						}

						ProgressBar = null;
					}

					break;
				// Confirm prints the sale check again after the shift was closed during a card
				// payment. Any other answer leaves the sale unregistered.
				case _repeatSaleCheckPrintingErrorTag:
					if (confirmDialogButton != ConfirmDialogButton.Confirm)
						return;
					await PrintSaleCheck();
					break;
				// Repeat button from RepeatSberbankCheckPrinting. Confirm reprints the stored
				// terminal slip, which may raise this same dialog again if printing fails again.
				case _repeatCheckPrintingErrorTag:
					if (confirmDialogButton != ConfirmDialogButton.Confirm)
						return;

					await RepeatSberbankCheckPrinting();

					break;
				// Answer to the notice that no terminal took the card part. Confirm registers the
				// sale without a fiscal check. Cancel returns; ShowDialogWhenNoAcquiringDevices
				// already cleared Inactive.
				case CashlessWithoutPrintDialogTag:
					if (confirmDialogButton == ConfirmDialogButton.Confirm)
						RegisterCurrentSale();
					else if (confirmDialogButton == ConfirmDialogButton.Cancel)
						return;

					break;
				// Same notice when fiscal printing is on: Confirm prints the fiscal check, which
				// registers the sale on success.
				case CashlessWithPrintDialogTag:
					if (confirmDialogButton == ConfirmDialogButton.Confirm)
						await PrintSaleCheck();
					else if (confirmDialogButton == ConfirmDialogButton.Cancel)
						return;

					break;
				// Confirm means the cashier states the split payment was completed, so the sale is
				// sent again through SendSaleCommand.
				case _evotorActivityCanceledTag:
					if (confirmDialogButton == ConfirmDialogButton.Confirm)
						SendSaleCommand();
					break;
			}
		}

		/// <summary>
		/// For the current sale it defers the sale and closes. For a deferred sale it moves that
		/// sale back to current, unless the current sale already has items, in which case only a
		/// warning dialog is shown and the window stays open.
		/// </summary>
		public void ClockClickedCommand()
		{	
			if (_saleId == Guid.Empty)
			{
				_currentSaleService.DeferCurrentSale();
				WindowCloseRequested?.OnNext(null);
			}
			else
			{
				if(_currentSaleService.CurrentSale.Items.Count > 0)
				{
					ConfirmDialogRequested.OnNext(
						new ConfirmDialogRequestedArgs(
							_deferSaleErrorConfirmDialogTag,
							CommonResources.defer_existing_sale,
							cancelable: true));
					return;
				}
				_currentSaleService.MoveDeferSaleToCurrent(_saleId);
				ToastRequested?.OnNext(new ToastRequestedArgs(CommonResources.sale_moved_to_current));
				WindowCloseRequested?.OnNext(null);
			}
		}

		/// <summary>
		/// Inverse of ParseMoneyField; the formatted text is what the money fields show and later
		/// parse.
		/// </summary>
		private static string ToMoneyField(decimal money) => money.GetFormatPrice(true);

		/// <summary>
		/// Blank or whitespace text counts as 0. Any other text goes to decimal.Parse with the
		/// current culture, which throws FormatException on text that is not a number; the IsValid
		/// methods exist for the view to check input first.
		/// </summary>
		private static decimal ParseMoneyField(string money)
		{
			if (string.IsNullOrWhiteSpace(money))
				return 0;

			return decimal.Parse(money);
		}

		/// <summary>
		/// Null until OnCreate runs; the view must not bind it earlier.
		/// </summary>
		public IListData<SaleItem> SaleItems { get; private set; }

		/// <summary>
		/// Guid.Empty throws ArgumentException, and an id not in SaleItems makes First throw
		/// InvalidOperationException. Items whose product has no price-list entry are ignored. On
		/// success Inactive stays set until the view calls EditSaleItemRequestComplete.
		/// </summary>
		public void SaleItemClickedCommand(Guid saleItemId)
		{
			if(saleItemId == Guid.Empty)
			{
				throw new ArgumentException(nameof(saleItemId));
			}
			var item = SaleItems.First(t => t.Id == saleItemId);
			var priceListItem = _priceList.GetPriceListItemByServerId(item.ProductServerId);
			if (priceListItem == null)
				return;
			if (Inactive)
				return;

			Inactive = true;

			EditSaleItemRequested.OnNext(
				new EditSaleItemRequestedArgs(
					saleItemId,
					item.UnitTitle,
					item.BaseToUnitRatio,
					item.Components.ToList()));
		}

		/// <summary>
		/// On the items page the label depends on the layout: split screen offers deleting the
		/// check, full screen offers closing the sale. Every other page shows "back".
		/// </summary>
		public string BackButtonText {
			get {
				switch (SalePage)
				{
					case SalePage.Items:
						return IsSplitScreenMode
							? CommonResources.dialog_delete_check
							: FromAndroidResources.sale_close_button;

					case SalePage.FullSale:
						return FromAndroidResources.back;

					case SalePage.Payment:
						return FromAndroidResources.back;

					default:
						return FromAndroidResources.back;
				}
			}
		}

		/// <summary>
		/// A cross only on the items page, matching BackCommand, which leaves the sale there; every
		/// other page steps back with an arrow.
		/// </summary>
		public BackButtonIcon BackButtonIcon {
			get {
				switch (SalePage)
				{
					case SalePage.Items:
						return BackButtonIcon.Cross;
					case SalePage.FullSale:
					case SalePage.Payment:
					default:
						return BackButtonIcon.Arrow;
				}
			}
		}

		/// <summary>
		/// Steps back one page: Payment goes to FullSale, and FullSale goes to Items. On Items it
		/// either asks to delete the sale (split screen) or asks how to close it. An unknown page
		/// throws.
		/// </summary>
		public void BackCommand()
		{
			if (Inactive)
				return;

			switch (SalePage)
			{
				case SalePage.Items:
					if (IsSplitScreenMode)
						DeleteSaleCommand();
					else
						SelectSaleClosingTypeDialogRequested.OnNext(EventArgs.Empty);
					break;

				case SalePage.FullSale:
					SalePage = SalePage.Items;
					break;

				case SalePage.Payment:
					SalePage = SalePage.FullSale;
					break;

				default:
					throw new ArgumentOutOfRangeException("unknown SalePage");
			}
		}

		/// <summary>
		/// Hide closes the window and leaves Inactive set, since the screen goes away. Delete only
		/// asks for confirmation; the deletion itself happens in OnConfirmDialogResult. Unselected
		/// does nothing, and any other value throws.
		/// </summary>
		public void SelectSaleClosingTypeDialogResultCommand(SaleClosingType saleClosingType)
		{
			switch (saleClosingType)
			{
				case SaleClosingType.Hide:
					if (Inactive)
						return;
					Inactive = true;

					WindowCloseRequested.OnNext(null);
					break;
				case SaleClosingType.Delete:
					DeleteSaleCommand();
					break;
				case SaleClosingType.Unselected: break;
				default:
					throw new ArgumentOutOfRangeException(nameof(saleClosingType), saleClosingType, null);
			}
		}

		/// <summary>
		/// Confirm and cancel buttons are delete and cancel. The answer arrives under
		/// _deleteSaleConfirmDialogTag.
		/// </summary>
		private void DeleteSaleCommand()
		{
			ConfirmDialogRequested.OnNext(
				new ConfirmDialogRequestedArgs(
					_deleteSaleConfirmDialogTag,
					FromAndroidResources.sale_delete_sale_question,
					null,
					CommonResources.common_delete,
					CommonResources.common_cancel,
					true));
		}

		/// <summary>
		/// Main reaction to sale updates from the service. A removed, completed or deferred sale
		/// ends the screen with a matching toast. Otherwise every binding is refreshed and the
		/// tendered cash is kept at no less than the amount due.
		/// </summary>
		private void CurrentSaleServiceOnCurrentSaleChanged(object sender, SaleChangedArgs eventArgs)
		{
			var sale = eventArgs.Sale;
			// Any sale change hides the refund button that PrintFiscalCheckRequestCompleted may
			// have shown after a failed print.
			CashlessRefundVisible = false;
			OnPropertyChanged(nameof(CashlessRefundVisible));
			if (eventArgs.IsRemoved)
			{
				ToastRequested.OnNext(new ToastRequestedArgs(CommonResources.sale_deleted));
				WindowCloseRequested.OnNext(null);
			}
			else
			{
				if (sale.IsCompleted)
				{
					ToastRequested.OnNext(new ToastRequestedArgs(CommonResources.sale_registered));
					WindowCloseRequested.OnNext(null);
				}
				else
				{
					if (eventArgs.IsDeferred)
					{
						ToastRequested.OnNext(new ToastRequestedArgs(CommonResources.sale_deferred));
						WindowCloseRequested.OnNext(null);
					}
					else
					{
						// A deferred sale that can no longer be found makes _trueSale null; the
						// screen closes instead of reading a missing sale.
						var trueSale = _trueSale;
						if (trueSale == null)
						{
							WindowCloseRequested.OnNext(null);
							return;
						}
						// Keeps the cash-only tendered amount at least the amount due. With 850
						// due and 500 typed, the field becomes the formatted 850. With 1000 typed,
						// the value is kept, so Odd can show 150 change.
						if (ParseMoneyField(CashOnlyCash) < (trueSale.Payment.Total - trueSale.Payment.Bonus))
							CashOnlyCash = ToMoneyField(trueSale.Payment.Total - trueSale.Payment.Bonus);
						// An empty property name tells bindings that every property changed, which
						// refreshes all the computed strings at once.
						OnPropertyChanged(string.Empty);
						// In deferred mode OnCreate wired SaleItems to this event, so raising it
						// makes the list reload; the args are null.
						if (sale.IsDeferred)
							DeferredSaleItemsCollectionChanged?.Invoke(sale, null);
					}
				}
			}
		}

		private void CydevelFiscalServiceOnCheckPrintingEnabledChanged(object sender, EventArgs eventArgs)
		{
			OnPropertyChanged(nameof(ElectronicCheckVisible));
		}

		/// <summary>
		/// A scan already handled elsewhere is ignored. Otherwise the scan is claimed by setting
		/// Handled, and the barcode value is treated as a bonus card number. Inactive stays set
		/// until ReferralGetCardByNumberResultCommand clears it.
		/// </summary>
		private void CydevelFiscalServiceOnBarcodeScanned(object sender, BarcodeArgs barcodeScannedArgs)
		{
			if (barcodeScannedArgs.Handled)
				return;

			barcodeScannedArgs.Handled = true;

			if (Inactive)
				return;

			Inactive = true;

			ReferralGetCardByNumberRequest?.OnNext(barcodeScannedArgs.Barcode.BarcodeValue.Value);
		}

		/// <summary>
		/// Turning referral cards on or off changes the card-adding layout, and may prefill or
		/// clear the electronic check contact from the attached card.
		/// </summary>
		private void ReferralServiceOnReferralEnabledChanged(object sender, EventArgs eventArgs)
		{
			OnPropertyChanged(nameof(BonusCardAddingLayoutVisible));
			SetReferralOwnerToElectronicCheck();
		}

		/// <summary>
		/// Builds SaleItems once per screen. Current-sale mode converts the service's live
		/// SaleItems and listens to its CollectionChanged. Deferred mode converts _trueSale.Items
		/// and listens to DeferredSaleItemsCollectionChanged. Must follow an Init call, since
		/// _useCurrentSale picks the branch; the loader reads the sale when it is invoked, not when
		/// it is built.
		/// </summary>
		public void OnCreate()
		{
			SaleItems = _useCurrentSale ? new ListDataProxy<SaleItem>(
				() => _currentSaleService
					.SaleItems.Select(x => x.ToEntity(_currentSaleService.CurrentSale.Id))
					.ToList(),
				handler => _currentSaleService.SaleItems.CollectionChanged += handler,
				handler => _currentSaleService.SaleItems.CollectionChanged -= handler)
				: new ListDataProxy<SaleItem>(
					() => _trueSale.Items.Select(x => x.ToEntity(_trueSale.Id)).ToList(),
					handler => DeferredSaleItemsCollectionChanged += handler,
					handler => DeferredSaleItemsCollectionChanged -= handler);
		}

		/// <summary>
		/// Subscribes to service events and must be paired with StopCommand. The barcode handler is
		/// not added here; the SalePage setter adds it on FullSale only. The text buffers are
		/// seeded from the sale without calling the setters, so nothing is written back to the
		/// service.
		/// </summary>
		public void StartCommand()
		{
			_currentSaleService.ItemAddedToSale += CurrentSaleServiceOnItemAddedToSale;
			_currentSaleService.SaleChanged += CurrentSaleServiceOnCurrentSaleChanged;
			_referralService.ReferralEnabledChanged += ReferralServiceOnReferralEnabledChanged;
			_cydevelFiscalService.CheckPrintingEnabledChanged += CydevelFiscalServiceOnCheckPrintingEnabledChanged;
			_cashAmountSuggestionsService.CurrentSuggestionsChanged += CashAmountSuggestionsServiceOnCurrentSuggestionsChanged;
			_discount = ToMoneyField(_trueSale.Discount);
			_mixedCash = ToMoneyField(_trueSale.Payment.Cash);
			_mixedCashless = ToMoneyField(_trueSale.Payment.Cashless);
			_comment = _trueSale.Comment;
			OnPropertyChanged(nameof(Comment));
		}

		/// <summary>
		/// Adding an item hides the refund button and returns to the items page, which also drops
		/// the barcode handler.
		/// </summary>
		private void CurrentSaleServiceOnItemAddedToSale(object sender, EventArgs e)
		{
			CashlessRefundVisible = false;
			OnPropertyChanged(nameof(CashlessRefundVisible));
			SalePage = SalePage.Items;
		}

		/// <summary>
		/// Mirrors StartCommand and also removes the barcode handler that the SalePage setter may
		/// have added. The SaleItems proxy subscription is not released here.
		/// </summary>
		public void StopCommand()
		{
			_currentSaleService.ItemAddedToSale -= CurrentSaleServiceOnItemAddedToSale;
			_currentSaleService.SaleChanged -= CurrentSaleServiceOnCurrentSaleChanged;
			_referralService.ReferralEnabledChanged -= ReferralServiceOnReferralEnabledChanged;
			_cydevelFiscalService.CheckPrintingEnabledChanged -= CydevelFiscalServiceOnCheckPrintingEnabledChanged;
			_cydevelFiscalService.RemoveBarcodeScannedHandler(CydevelFiscalServiceOnBarcodeScanned);
			_cashAmountSuggestionsService.CurrentSuggestionsChanged -= CashAmountSuggestionsServiceOnCurrentSuggestionsChanged;
		}

		/// <summary>
		/// On small tablets the screen closes once the device enters split screen; forced phone
		/// mode ignores orientation entirely.
		/// </summary>
		public void ScreenOrientationChangedCommand()
		{
			if (_forcePhoneMode)
				return;

			if (_appDeviceService.DeviceSize == DeviceSize.SmallTablet
				|| _appDeviceService.DeviceSize == DeviceSize.PhoneSmallTablet)
			{
				if (_appDeviceService.IsSplitScreenMode)
				{
					WindowCloseRequested.OnNext(null);
				}
			}
		}

		/// <summary>
		/// Suggestion values and visibilities are read live from the service, so announcing the six
		/// names is enough to redraw the buttons.
		/// </summary>
		private void CashAmountSuggestionsServiceOnCurrentSuggestionsChanged(object sender, EventArgs eventArgs)
		{
			OnPropertyChanged(nameof(CashSuggestion1));
			OnPropertyChanged(nameof(CashSuggestion2));
			OnPropertyChanged(nameof(CashSuggestion3));

			OnPropertyChanged(nameof(CashSuggestion1Visibility));
			OnPropertyChanged(nameof(CashSuggestion2Visibility));
			OnPropertyChanged(nameof(CashSuggestion3Visibility));
		}

		/// <summary>
		/// Discount text as the cashier typed it, in display units (percent points or money).
		/// </summary>
		private string _discount;

		/// <summary>
		/// The sale stores a percent discount as a fraction, so the UI scales it by 100: 0.15 shows
		/// as 15. The getter keeps the typed text while it still parses to the stored value, so
		/// 15.0 is not reformatted during typing. An empty buffer with zero discount shows an empty
		/// field.
		/// </summary>
		public string Discount
		{
			get
			{
				var actualDiscount = _trueSale.Discount * (_trueSale.DiscountType == DiscountType.Percent ? 100 : 1);

				return !string.IsNullOrEmpty(_discount) || actualDiscount != 0 ?
						actualDiscount == ParseMoneyField(_discount) ? _discount : ToMoneyField(actualDiscount)
					: string.Empty;
			}
			set
			{
				var sale = _trueSale;
				// Typing 15 in percent mode gives 0.15 and typing 15 in absolute mode gives 15.
				// The service is called when the value changes and also whenever it is zero, so
				// clearing the field always writes 0.
				var discount = ParseMoneyField(value) / (sale.DiscountType == DiscountType.Percent ? 100 : 1);
				_discount = value;

				if (sale.Discount != discount || discount == 0)
					_currentSaleService.SetDiscountForSale(_trueSale, discount);
			}
		}

		/// <summary>
		/// Leaving the field empty writes the formatted 0 through the setter, so the sale gets an
		/// explicit zero discount.
		/// </summary>
		public void DiscountLostFocusCommand()
		{
			if (string.IsNullOrEmpty(_discount))
				Discount = ToMoneyField(0);
		}

		/// <summary>
		/// Shows both forms of the discount. The percent type gives "15 % (150 symbol)" and the
		/// absolute type gives "150 symbol (15 %)"; PercentDiscount is also a fraction and is
		/// scaled by 100.
		/// </summary>
		public string DiscountWithUnit
		{
			get
			{
				var sale = _trueSale;
				var absoluteDiscount = ToMoneyField(sale.AbsoluteDiscount);
				var percentDiscount = ToMoneyField(sale.PercentDiscount * 100);
				switch (sale.DiscountType)
				{
					// Every type except Absolute shows percent first, with the absolute amount in
					// brackets.
					default:
						return $"{percentDiscount} {CommonResources.common_percent_sign} ({absoluteDiscount} {_tenantContext.Tenant.GetCurrencySymbol()})";
					case DiscountType.Absolute:
						return $"{absoluteDiscount} {_tenantContext.Tenant.GetCurrencySymbol()} ({percentDiscount} {CommonResources.common_percent_sign})";
				}
			}
		}

		/// <summary>
		/// Uses the same percent scaling as the Discount setter and leaves the range rule to the
		/// sale's own IsValidDiscount. Text that cannot be parsed is invalid.
		/// </summary>
		public bool IsValidDiscount(string discount)
		{
			if (discount.TryParsePrice(out var actualDiscount))
				return _trueSale.IsValidDiscount(actualDiscount / (_trueSale.DiscountType == DiscountType.Percent ? 100 : 1));

			return false;
		}

		public bool OddVisible => PaymentMode == PaymentMode.CashOnly || PaymentMode == PaymentMode.Mixed;

		/// <summary>
		/// Setting the type goes straight to the service; the resulting SaleChanged refreshes
		/// Discount and DiscountWithUnit.
		/// </summary>
		public DiscountType DiscountType
		{
			get => _trueSale.DiscountType;
			set
			{
				_currentSaleService.SetDiscountTypeForSale(_trueSale, value);
			}
		}

		public void DiscountEnterCommand() => ShowDiscountDialogRequest.OnNext(default);

		/// <summary>
		/// Cash part of a mixed payment as typed. Its setter does not write to the sale;
		/// SetFullMixedCashCommand and choosing PaymentMode.Mixed do.
		/// </summary>
		private string _mixedCash;

		public string MixedCash
		{
			get
			{
				return !string.IsNullOrEmpty(_mixedCash) || _trueSale.Payment.Cash != 0 ?
						_trueSale.Payment.Cash == ParseMoneyField(_mixedCash) ? _mixedCash : _mixedCash
					: string.Empty;
			}
			// Setting it only refreshes Odd and CompleteSaleButtonEnabled, which parse this text
			// directly.
			set
			{
				_mixedCash = value;
				OnPropertyChanged(nameof(Odd));
				OnPropertyChanged(nameof(CompleteSaleButtonEnabled));
			}
		}

		public void MixedCashLostFocusCommand()
		{
			if (string.IsNullOrEmpty(_mixedCash))
				MixedCash = ToMoneyField(0);
		}

		/// <summary>
		/// Any parseable amount of zero or more passes; an amount above the due sum is allowed, and
		/// the difference becomes change.
		/// </summary>
		public bool IsValidMixedCash(string cash)
		{
			return cash.TryParsePrice(out var actualCash)
			       && actualCash >= 0;
		}

		public bool MixedCashVisible => PaymentMode == PaymentMode.Mixed;

		/// <summary>
		/// Cash covers whatever the card part and bonus leave. With Total 1000, Bonus 100 and
		/// Cashless 300, cash becomes 600; it is written to the sale and shown in the field.
		/// </summary>
		public void SetFullMixedCashCommand()
		{
			var payment = _trueSale.Payment;
			_currentSaleService.SetCashPaymentForSale(_trueSale, payment.Total - payment.Bonus - payment.Cashless);
			MixedCash = ToMoneyField(payment.Total - payment.Bonus - payment.Cashless);
		}

		/// <summary>
		/// Card part of a mixed payment as typed, kept so the getter can show unfinished input.
		/// </summary>
		private string _mixedCashless;

		/// <summary>
		/// Keeps the typed text while it parses to the stored card amount; otherwise it shows the
		/// sale's value, for example after SetFullMixedCashlessCommand writes a new amount.
		/// </summary>
		public string MixedCashless
		{
			get
			{
				return !string.IsNullOrEmpty(_mixedCashless) || _trueSale.Payment.Cashless != 0 ?
						_trueSale.Payment.Cashless == ParseMoneyField(_mixedCashless) ? _mixedCashless : ToMoneyField(_trueSale.Payment.Cashless)
					: string.Empty;
			}
			// Writes to the sale only outside the items page, and only on a change or when the
			// value is zero, the same rule as Discount and Bonus.
			set
			{
				var sale = _trueSale;
				var mixedCashless = ParseMoneyField(value);

				_mixedCashless = value;

				if(SalePage != SalePage.Items)
					if (sale.Payment.Cashless != mixedCashless || mixedCashless == 0)
					{
						_currentSaleService.SetCashlessPaymentForSale(_trueSale, mixedCashless);
					}
			}
		}

		public void MixedCashlessLostFocusCommand()
		{
			if (string.IsNullOrEmpty(_mixedCashless))
				MixedCashless = ToMoneyField(0);
		}

		/// <summary>
		/// The card part must lie between 0 and the amount due after bonus. With 850 due, 900 is
		/// rejected and 850 is accepted.
		/// </summary>
		public bool IsValidMixedCashless(string cashless)
		{
			var sale = _trueSale;
			return cashless.TryParsePrice(out var cashlessCash) &&
					cashlessCash >= 0 &&
					cashlessCash <= (sale.Payment.Total - sale.Payment.Bonus);
		}

		/// <summary>
		/// In CashlessOnly mode the card field is shown but disabled (see MixedCashlessEnabled),
		/// since PaymentMode already put the whole amount due on the card.
		/// </summary>
		public bool MixedCashlessVisible => PaymentMode == PaymentMode.Mixed || PaymentMode == PaymentMode.CashlessOnly;

		public bool MixedCashlessEnabled => PaymentMode != PaymentMode.CashlessOnly;

		/// <summary>
		/// The card takes the remainder after the typed cash, with cash capped at the amount due.
		/// With 850 due, 300 cash gives a card part of 550, and 1000 cash gives 0. Only the sale is
		/// updated; the getter then shows the new value.
		/// </summary>
		public void SetFullMixedCashlessCommand()
		{
			var payment = _trueSale.Payment;
			var mixedCash = ParseMoneyField(_mixedCash);

			if (mixedCash > payment.Total - payment.Bonus) mixedCash = payment.Total - payment.Bonus;

			_currentSaleService.SetCashlessPaymentForSale(_trueSale, payment.Total - payment.Bonus - mixedCash);
		}

		private string _cashOnlyCash;

		/// <summary>
		/// Tendered cash in cash-only mode. It stays local and is passed to the fiscal print as the
		/// cash amount. Set only raises change events on a real change.
		/// </summary>
		public string CashOnlyCash
		{
			get => _cashOnlyCash;
			set
			{
				if (Set(ref _cashOnlyCash, value))
				{
					OnPropertyChanged(nameof(Odd));
					OnPropertyChanged(nameof(CompleteSaleButtonEnabled));
				}
			}
		}

		/// <summary>
		/// Only checks that the text parses as a price; the coverage rule is enforced by
		/// CompleteSaleButtonEnabled.
		/// </summary>
		public bool IsValidCashOnlyCash(string cash) => cash.TryParsePrice(out _);

		/// <summary>
		/// In CashOnly and Mixed the entered amounts must cover the amount due. For example, with
		/// 850 due, mixed cash 300 plus card 500 gives 800 and keeps the button off. In other modes
		/// PaymentMode already set the amounts, so the button is always on.
		/// </summary>
		public bool CompleteSaleButtonEnabled
		{
			get
			{
				var sale = _trueSale;
				switch (PaymentMode)
				{
					case PaymentMode.CashOnly:
						return ParseMoneyField(CashOnlyCash) >= (sale.Payment.Total - sale.Payment.Bonus);
					case PaymentMode.Mixed:
						return ParseMoneyField(MixedCash) + ParseMoneyField(MixedCashless) >= (sale.Payment.Total - sale.Payment.Bonus);
					default:
						return true;
				}
			}
		}

		public bool CashOnlyCashVisible => PaymentMode == PaymentMode.CashOnly;

		/// <summary>
		/// Change to hand back. Cash-only: tendered minus due, 1000 − 850 = 150. Mixed: cash minus
		/// what the card and bonus leave, so Total 1000, Cashless 600, Bonus 0 and 500 cash give
		/// 100. Negative results show as 0. Other modes return "0" without a currency symbol.
		/// </summary>
		public string Odd
		{
			get
			{
				var sale = _trueSale;
				switch (PaymentMode)
				{
					case PaymentMode.CashOnly:
						var odd = string.IsNullOrWhiteSpace(CashOnlyCash) ? 0 : decimal.Parse(CashOnlyCash) - (sale.Payment.Total - sale.Payment.Bonus);
						return (odd < 0 ? 0 : odd).GetFormatPriceWithCurrency(_tenantContext.Tenant.GetCurrencySymbol());
					case PaymentMode.Mixed:
						odd = string.IsNullOrWhiteSpace(MixedCash) ? 0 : decimal.Parse(MixedCash) - (sale.Payment.Total - sale.Payment.Cashless - sale.Payment.Bonus);
						return (odd < 0 ? 0 : odd).GetFormatPriceWithCurrency(_tenantContext.Tenant.GetCurrencySymbol());
					default:
						return "0";
				}
			}
		}

		/// <summary>
		/// Index 0 and 1 pick the first two suggestions, and any other index picks the third. A
		/// missing suggestion becomes 0. Choosing the value already in the field does nothing.
		/// </summary>
		public void SuggestionClickCommand(int suggestionIndex)
		{
			var suggestionClicked = suggestionIndex == 0
				? _cashAmountSuggestionsService.CurrentSuggestions.Item1
				: suggestionIndex == 1
					? _cashAmountSuggestionsService.CurrentSuggestions.Item2
					: _cashAmountSuggestionsService.CurrentSuggestions.Item3;
			var formattedSuggestion = suggestionClicked.GetValueOrDefault().GetFormatPrice(true);
			if (CashOnlyCash == formattedSuggestion)
				return;
			CashOnlyCash = formattedSuggestion;
			OnPropertyChanged(nameof(CashOnlyCash));
			OnPropertyChanged(nameof(Odd));
		}

		/// <summary>
		/// A suggestion button is shown only when the service supplied a value for that slot.
		/// </summary>
		public bool CashSuggestion1Visibility => _cashAmountSuggestionsService.CurrentSuggestions.Item1.HasValue;

		public bool CashSuggestion2Visibility => _cashAmountSuggestionsService.CurrentSuggestions.Item2.HasValue;

		public bool CashSuggestion3Visibility => _cashAmountSuggestionsService.CurrentSuggestions.Item3.HasValue;

		public string CashSuggestion1 => _cashAmountSuggestionsService.CurrentSuggestions.Item1.GetValueOrDefault().GetFormatPrice();

		public string CashSuggestion2 => _cashAmountSuggestionsService.CurrentSuggestions.Item2.GetValueOrDefault().GetFormatPrice();

		public string CashSuggestion3 => _cashAmountSuggestionsService.CurrentSuggestions.Item3.GetValueOrDefault().GetFormatPrice();

		/// <summary>
		/// Read-only display of the card amount that PaymentMode.CashlessOnly assigned.
		/// </summary>
		public string CashlessOnlyCashless => ToMoneyField(_trueSale.Payment.Cashless);

		public bool CashlessOnlyCashlessVisible => PaymentMode == PaymentMode.CashlessOnly;

		/// <summary>
		/// Choosing a mode asks the service to assign the whole amount due (Total − Bonus) to that
		/// method. For example, Total 1000 with Bonus 100 puts 900 on cash, on the card or on the
		/// matching OtherPaymentType. Cash and Mixed also prefill their text field. The setter runs
		/// fully even when the same mode is chosen again, throws for an unknown mode, and refreshes
		/// every binding.
		/// </summary>
		public PaymentMode PaymentMode
		{
			get => _paymentMode;
			set
			{
				_paymentMode = value;
				var sale = _trueSale;

				switch (_paymentMode)
				{
					case PaymentMode.CashOnly:
						CashOnlyCash = ToMoneyField(sale.Payment.Total - sale.Payment.Bonus);
						_currentSaleService.SetCashPaymentForSale(_trueSale, sale.Payment.Total - sale.Payment.Bonus);
						break;
					case PaymentMode.CashlessOnly:
						_currentSaleService.SetCashlessPaymentForSale(_trueSale, sale.Payment.Total - sale.Payment.Bonus);
						break;
					case PaymentMode.Mixed:
						MixedCash = ToMoneyField(sale.Payment.Total - sale.Payment.Bonus);
						_currentSaleService.SetCashPaymentForSale(_trueSale, sale.Payment.Total - sale.Payment.Bonus);
						break;
					case PaymentMode.Advance:
						_currentSaleService.SetOtherPaymentForSale(_trueSale, sale.Payment.Total - sale.Payment.Bonus, OtherPaymentType.Advance);
						break;
					case PaymentMode.Credit:
						_currentSaleService.SetOtherPaymentForSale(_trueSale, sale.Payment.Total - sale.Payment.Bonus, OtherPaymentType.Credit);
						break;
					case PaymentMode.Other:
						_currentSaleService.SetOtherPaymentForSale(_trueSale, sale.Payment.Total - sale.Payment.Bonus, OtherPaymentType.Other);
						break;
					case PaymentMode.YandexEda:
						_currentSaleService.SetOtherPaymentForSale(_trueSale, sale.Payment.Total - sale.Payment.Bonus, OtherPaymentType.YandexEda);
						break;
					case PaymentMode.DeliveryClub:
						_currentSaleService.SetOtherPaymentForSale(_trueSale, sale.Payment.Total - sale.Payment.Bonus, OtherPaymentType.DeliveryClub);
						break;
					case PaymentMode.OkoloCheremushki:
						_currentSaleService.SetOtherPaymentForSale(_trueSale, sale.Payment.Total - sale.Payment.Bonus, OtherPaymentType.OkoloCheremushki);
						break;
					case PaymentMode.DD:
						_currentSaleService.SetOtherPaymentForSale(_trueSale, sale.Payment.Total - sale.Payment.Bonus, OtherPaymentType.DD);
						break;
					case PaymentMode.Foodport:
						_currentSaleService.SetOtherPaymentForSale(_trueSale, sale.Payment.Total - sale.Payment.Bonus, OtherPaymentType.Foodport);
						break;
					case PaymentMode.Megamarket:
						_currentSaleService.SetOtherPaymentForSale(_trueSale, sale.Payment.Total - sale.Payment.Bonus, OtherPaymentType.Megamarket);
						break;
					default:
						throw new ArgumentOutOfRangeException("unknown PaymentMode");
				}

				OnPropertyChanged(string.Empty);
				OnPropertyChanged(nameof(OddVisible));
			}
		}

		/// <summary>
		/// Only a real change goes on, because Set returns false otherwise. The barcode handler is
		/// registered only on FullSale, where scans are read as bonus cards. It is removed first
		/// there, so it is never added twice, and every other page removes it. An unknown page
		/// throws.
		/// </summary>
		public SalePage SalePage
		{
			get => _salePage;
			set
			{
				if (!Set(ref _salePage, value))
					return;

				switch (value)
				{
					case SalePage.Items:
						_cydevelFiscalService.RemoveBarcodeScannedHandler(CydevelFiscalServiceOnBarcodeScanned);
						break;
					case SalePage.FullSale:
						_cydevelFiscalService.RemoveBarcodeScannedHandler(CydevelFiscalServiceOnBarcodeScanned);
						_cydevelFiscalService.AddBarcodeScannedHandler(CydevelFiscalServiceOnBarcodeScanned,
							FiscalBarcodeHandlerPriority.CurrentSalePaymentTab);
						break;
					case SalePage.Payment:
						_cydevelFiscalService.RemoveBarcodeScannedHandler(CydevelFiscalServiceOnBarcodeScanned);
						break;
					default:
						throw new ArgumentOutOfRangeException(nameof(value), value, null);
				}

				OnPropertyChanged(nameof(ToolbarTitle));
				OnPropertyChanged(nameof(BackButtonIcon));
				OnPropertyChanged(nameof(BackButtonText));
			}
		}

		/// <summary>
		/// Items and FullSale have fixed titles. On the payment page the title follows the payment
		/// mode, and Mixed, with no case of its own, falls through to MixedButton.
		/// </summary>
		public string ToolbarTitle
		{
			get
			{
				switch (SalePage)
				{
					case SalePage.Items:
						return CommonResources.sale;

					case SalePage.FullSale:
						return CommonResources.payment;

					case SalePage.Payment:
					default:
						switch (_paymentMode)
						{
							case PaymentMode.CashOnly:
								return SaleResources.CashButton;
							case PaymentMode.CashlessOnly:
								return SaleResources.CashlessButton;
							case PaymentMode.Advance:
								return CommonResources.additional_payment_advance;
							case PaymentMode.Credit:
								return CommonResources.additional_payment_credit;
							case PaymentMode.Other:
								return CommonResources.additional_payment_other;
							case PaymentMode.YandexEda:
								return CommonResources.additional_payment_yandex_eda;
							case PaymentMode.DeliveryClub:
								return CommonResources.additional_payment_delivery_club;
							case PaymentMode.OkoloCheremushki:
								return CommonResources.additional_payment_okolo_cheremushki;
							case PaymentMode.DD:
								return CommonResources.additional_payment_dd;
							case PaymentMode.Foodport:
								return CommonResources.additional_payment_foodport;
							case PaymentMode.Megamarket:
								return CommonResources.additional_payment_megamarket;
						}
						return SaleResources.MixedButton;
				}
			}
		}

		public string SellerTitle => CommonResources.seller_title;

		public string TradepointTitle => CommonResources.common_tradepoint;

		public string TradePointPricesListTitle => CommonResources.drawer_trade_point_price_lists_title;

		public string Seller => _userService.User.FullName;

		public string Tradepoint => _userService.CurrentDepartment.Title;

		public CheckViewType CheckViewType => _userService.ApplicationSettings.CheckViewType;

		/// <summary>
		/// Prefers the price list selected for the department and falls back to the department's
		/// default list. It is null when neither id matches a known list.
		/// </summary>
		public string TradePointPricesList =>
			_userService.PricesLists.FirstOrDefault(t => t.Id == _userService.CurrentDepartmentPriceList)?.Title
			?? _userService.PricesLists.FirstOrDefault(x => x.Id == _userService.CurrentDepartment.PriceListId)?.Title;

		/// <summary>
		/// True after the deferred Init overload; it controls the defer button's meaning together
		/// with DeferButtonTitle.
		/// </summary>
		public bool SaleIsDeferred => !_useCurrentSale;

		public string DeferButtonTitle =>
			_useCurrentSale ? CommonResources.delay_sale_button : CommonResources.back_deferred_sale;

		/// <summary>
		/// With several configured types the title is a generic label; with exactly one, it is that
		/// type's name. Both are upper-cased. With none, the title is empty and
		/// AdditionalPaymentButtonVisible hides the button.
		/// </summary>
		public string AdditionalPaymentButtonTitle
		{
			get
			{
				if (_userService.ApplicationSettings.AdditionalPaymentTypes.Length > 1)
					return CommonResources.additional_payment_button_title.ToUpper();

				if (_userService.AdditionalPaymentTypesNames.Length != 0)
					return _userService.AdditionalPaymentTypesNames[0].ToUpper();

				return string.Empty;

			}
		}

		public enum AdditionalPaymentColor
		{
			Default,
			Yellow,
			Green,
			Black
		}

		/// <summary>
		/// Only a single configured type gets a brand color. It is matched by comparing its display
		/// name with the entries of AllAdditionalPaymentTypes, and two of the types map to Black.
		/// Everything else uses Default.
		/// </summary>
		public AdditionalPaymentColor AdditionalPaymentButtonColor
		{
			get
			{
				if (_userService.AdditionalPaymentTypesNames.Length == 1)
				{
					if (_userService.AdditionalPaymentTypesNames[0] ==
					    _userService.AllAdditionalPaymentTypes[AdditionalPaymentType.YandexEda])
						return AdditionalPaymentColor.Yellow;
					if (_userService.AdditionalPaymentTypesNames[0] ==
					    _userService.AllAdditionalPaymentTypes[AdditionalPaymentType.DeliveryClub])
						return AdditionalPaymentColor.Green;
					if (_userService.AdditionalPaymentTypesNames[0] ==
					    _userService.AllAdditionalPaymentTypes[AdditionalPaymentType.OkoloCheremushki])
						return AdditionalPaymentColor.Black;
					if (_userService.AdditionalPaymentTypesNames[0] ==
					    _userService.AllAdditionalPaymentTypes[AdditionalPaymentType.DD])
						return AdditionalPaymentColor.Black;
				}

				return AdditionalPaymentColor.Default;
			}
		}

		public bool SellerInfoIsVisible => _userService.ApplicationSettings.ShowSellerInfo;

		/// <summary>
		/// Bonus points text as typed, handled like _discount and _mixedCashless.
		/// </summary>
		private string _bonus;

		/// <summary>
		/// Keeps the typed text while it parses to the stored bonus. The setter calls the service
		/// on a change or when the value is zero, so clearing the field removes any spent bonus.
		/// </summary>
		public string Bonus
		{
			get
			{
				return !string.IsNullOrEmpty(_bonus) || _trueSale.Payment.Bonus != 0 ?
						_trueSale.Payment.Bonus == ParseMoneyField(_bonus) ? _bonus : ToMoneyField(_trueSale.Payment.Bonus)
					: string.Empty;
			}
			set
			{
				var sale = _trueSale;
				var bonus = ParseMoneyField(value);

				_bonus = value;

				if (sale.Payment.Bonus != bonus || bonus == 0)
					_currentSaleService.SetBonusPaymentForSale(_trueSale, bonus);
			}
		}

		/// <summary>
		/// Leaving the field empty writes the formatted 0, so the sale spends no points.
		/// </summary>
		public void BonusLostFocusCommand()
		{
			if (string.IsNullOrEmpty(_bonus))
				Bonus = ToMoneyField(0);
		}

		/// <summary>
		/// The bonus must not exceed either the card balance or the sale total. Balance 500 with
		/// total 300 allows up to 300. Without a card the limit is Math.Min(0, total), so only 0
		/// passes.
		/// </summary>
		public bool IsValidBonus(string bonus)
		{
			var sale = _trueSale;
			return bonus.TryParsePrice(out var bonusValue) &&
					bonusValue >= 0 &&
					bonusValue <= Math.Min(sale.Referral.HasNoValue ? 0 : sale.Referral.Value.Card.Balance,
						_trueSale.Payment.Total);
		}

		public bool BonusVisible => _trueSale.Referral.HasValue;

		/// <summary>
		/// Spends as much of the balance as the total allows: balance 500 with total 300 spends
		/// 300. Without a card, or while busy, it does nothing.
		/// </summary>
		public void SetFullBonusCommand()
		{
			if (Inactive)
				return;

			var sale = _trueSale;
			if (sale.Referral.HasNoValue)
				return;

			_currentSaleService.SetBonusPaymentForSale(_trueSale,
				Math.Min(sale.Referral.Value.Card.Balance, sale.Payment.Total));
		}

		public bool ScanBonusCardNumberButtonVisible => _appDeviceService.HasCamera;

		public bool BonusCardLayoutVisible => _referralService.ReferralEnabled;

		/// <summary>
		/// The add-card area appears only when referrals are on and no card is attached yet;
		/// BonusCardInfoLayoutVisible takes over once a card is set.
		/// </summary>
		public bool BonusCardAddingLayoutVisible => _referralService.ReferralEnabled && _trueSale.Referral.HasNoValue;

		public bool BonusCardInfoLayoutVisible => _trueSale.Referral.HasValue;

		public bool BonusCardIssueButtonVisible => _trueSale.Referral.HasNoValue;

		public bool BonusCardOwnerVisible => !string.IsNullOrWhiteSpace(BonusCardOwner);

		public bool CheckCommentVisible => _userService.ApplicationSettings.CheckCommentEnabled;

		public string BonusCardOwnerTitle => ReferralResources.client_title;

		public string BonusCardBalanceTitle => SaleResources.Balance.FirstCharToUpper();
		public string BonusCardDiscountTitle => SaleResources.Discount.FirstCharToUpper();

		/// <summary>
		/// First and last name are joined by a space only when both are present, so a missing part
		/// leaves no stray space. The result is empty when there is no card or no client profile.
		/// </summary>
		public string BonusCardOwner => _trueSale.Referral.Let(r => r.HasNoValue || r.Value.Client?.Profile == null ? 
			string.Empty : r.Value.Client?.Profile.Let(p => p.FirstName + (!string.IsNullOrWhiteSpace(p.LastName) && !string.IsNullOrWhiteSpace(p.FirstName) ? " " : 
				"") + p.LastName));

		public string BonusCardBalance
		{
			get
			{
				var sale = _trueSale;
				// Shows 0 with the currency symbol when no card is attached, so the field is never
				// blank.
				return (sale.Referral.HasValue ? sale.Referral.Value.Card.Balance : 0).GetFormatPriceWithCurrency(_tenantContext.Tenant.GetCurrencySymbol()) ?? "";
			}
		}

		public string CurrencySymbol => _tenantContext.Tenant.GetCurrencySymbol();

		public string BonusCardButtonText
		{
			get
			{
				return _trueSale.Referral.HasValue
					? ReferralResources.ShowBonusCardButton.ToUpper()
					: ReferralResources.AddBonusCardButton.ToUpper();
			}
		}

		/// <summary>
		/// The card strategy's discount with a percent sign, or "0 %" without a card.
		/// </summary>
		public string BonusCardDiscountString
		{
			get
			{
				var sale = _trueSale;
				return (sale.Referral.HasValue ? sale.Referral.Value.CardStrategy.Discount : 0).GetFormatPrice()
					+ " %";
			}
		}

		/// <summary>
		/// Without a card it opens the picker and leaves Inactive clear. With a card it shows the
		/// card info with removal allowed and stays busy until ReferralCardInfoRequestResult.
		/// </summary>
		public void AddBonusCardCommand()
		{
			if (Inactive)
				return;

			var referral = _trueSale.Referral;
			if (referral.HasNoValue)
			{
				SelectBonusCardTypeDialogRequested.OnNext(ReferralDialogOpenedFrom.FullSale);
				return;
			}

			Inactive = true;
			ShowBonusCardInfoRequested.OnNext(new BonusCardInfoArgs(referral.Value, removeButtonEnabled: true));
		}

		/// <summary>
		/// Shows the attached card's info with the remove button enabled.
		/// ReferralCardInfoRequestResult clears the busy latch when the dialog returns.
		/// </summary>
		public void ShowBonusCardInfoCommand()
		{
			if (Inactive)
				return;

			var referral = _trueSale.Referral;
			Inactive = true;

			if (referral.HasNoValue)
				return;

			ShowBonusCardInfoRequested.OnNext(new BonusCardInfoArgs(referral.Value, removeButtonEnabled: true));
		}

		public string ElectronCheckTitle => ElectronicCheckEnabled
			? CommonResources.EnterEmailOrPhone
			: CommonResources.ElectronicCheck;

		public string ElectronCheckHint => CommonResources.EmailOrPhone;

		/// <summary>
		/// Hidden for the delivery-service modes. Otherwise it is shown when fiscal check printing
		/// is on, or on an Evotor device with the Evotor sale-activity feature off. Because
		/// &amp;&amp; binds tighter than ||, the Evotor pair forms one alternative.
		/// </summary>
		public bool ElectronicCheckVisible => PaymentMode != PaymentMode.DeliveryClub
		                                      && PaymentMode != PaymentMode.YandexEda
		                                      && PaymentMode != PaymentMode.OkoloCheremushki
		                                      && PaymentMode != PaymentMode.DD
		                                      && PaymentMode != PaymentMode.Foodport
		                                      && PaymentMode != PaymentMode.Megamarket
			&& (
				_cydevelFiscalService.CheckPrintingEnabled
					||
				_appDeviceService.DeviceType == DeviceType.Evotor
					&& !Config.EvotorSaleActivityFeature);

		private bool _electronicCheckEnabled;
		private string _phoneError;
		private string _emailError;

		/// <summary>
		/// Changing it refreshes every binding, because the title and several visibilities depend
		/// on it.
		/// </summary>
		public bool ElectronicCheckEnabled
		{
			get => _electronicCheckEnabled;
			set
			{
				if(_electronicCheckEnabled == value)
					return;
				_electronicCheckEnabled = value;
				OnPropertyChanged(string.Empty);
			}
		}

		/// <summary>
		/// Typing clears both error labels; validation happens only when the sale is sent.
		/// </summary>
		public void ElectronicCheckEmailOrPhoneTextChangedCommand()
		{
			EmailError = PhoneError = null;
			ElectronicCheckDataChangedRequest?.OnNext(null);
		}

		/// <summary>
		/// Prefills the electronic-check contact from the attached card's client, email first, then
		/// phone. It skips when the field is hidden or already holds text, so a cashier's entry is
		/// never replaced. Without a card it writes an empty contact.
		/// </summary>
		private void SetReferralOwnerToElectronicCheck()
		{
			if (!ElectronicCheckVisible ||
				ElectronicCheckVisible && !string.IsNullOrWhiteSpace(ElectronicCheckEmailOrPhone))
				return;

			if (_trueSale.Referral.HasNoValue)
			{
				ElectronicCheckEmailOrPhone = string.Empty;
				return;
			}
				
			ElectronicCheckEmailOrPhone = _trueSale.Referral.HasValue 
				? string.IsNullOrWhiteSpace(_trueSale.Referral.Value.Client?.Profile?.Email)
					? string.IsNullOrWhiteSpace(_trueSale.Referral.Value.Client?.Profile?.Phone)
						? string.Empty
						: _trueSale.Referral.Value.Client?.Profile?.Phone
				: _trueSale.Referral.Value.Client?.Profile?.Email
			: string.Empty;
		}

		/// <summary>
		/// Stored on the sale itself rather than in this class, so a deferred sale keeps its
		/// contact. Each set also signals the view that the data changed.
		/// </summary>
		public string ElectronicCheckEmailOrPhone
		{
			get => _trueSale.CustomerEmailOrPhone;
			set
			{
				_currentSaleService.SetCustomerEmailOrPhone(_trueSale, value);
				ElectronicCheckDataChangedRequest?.OnNext(null);
			}
		}

		/// <summary>
		/// Empty text counts as valid. A valid number is rewritten in the service's canonical
		/// format, and that write goes through the setter and signals the view. An invalid number
		/// sets PhoneError and shows a toast.
		/// </summary>
		private bool ValidatePhone()
		{
			var phoneValid = string.IsNullOrEmpty(ElectronicCheckEmailOrPhone) ||  _phoneNumberService.IsPhoneValid(ElectronicCheckEmailOrPhone);
			PhoneError = phoneValid ? null : ReferralResources.InvalidPhone;
			if (!phoneValid)
			{
				ToastRequested.OnNext(new ToastRequestedArgs(ReferralResources.InvalidPhone));
			}
			else
			{
				ElectronicCheckEmailOrPhone = _phoneNumberService.FormatPhoneNumber(ElectronicCheckEmailOrPhone);
			}
			return phoneValid;
		}

		/// <summary>
		/// Empty text counts as valid. Unlike ValidatePhone, a valid address is left as typed.
		/// </summary>
		private bool ValidateEmail()
		{
			var emailValid = string.IsNullOrEmpty(ElectronicCheckEmailOrPhone) || ElectronicCheckEmailOrPhone.IsValidEMail();
			EmailError = emailValid ? null : ReferralResources.InvalidEmail;
			if (!emailValid)
			{
				ToastRequested.OnNext(new ToastRequestedArgs(ReferralResources.InvalidEmail));
			}
			return emailValid;
		}
		public string PhoneError
		{
			get => _phoneError;
			set => Set(ref _phoneError, value);
		}

		public string EmailError
		{
			get => _emailError;
			set => Set(ref _emailError, value); 
		}

		/// <summary>
		/// The three payment-method buttons and the zero-payment button are mutually exclusive.
		/// </summary>
		public bool ToMixedButtonVisible => !ToZeroPaymentButtonVisible;
		public bool ToCashButtonVisible => !ToZeroPaymentButtonVisible;
		public bool ToCashlessButtonVisible => !ToZeroPaymentButtonVisible;
		/// <summary>
		/// Shown only when something is still due and at least one additional payment type is
		/// configured, which SelectAdditionalPaymentType relies on.
		/// </summary>
		public bool AdditionalPaymentButtonVisible => ToPaymentDecimal > 0 && _userService.ApplicationSettings.AdditionalPaymentTypes.Length != 0;

		/// <summary>
		/// Shown when nothing is due, and always on Evotor with the sale-activity feature on, where
		/// ToZeroPaymentCommand hands the sale to OpenEvotorSaleRequest instead of the local
		/// payment pages.
		/// </summary>
		public bool ToZeroPaymentButtonVisible => (_appDeviceService.DeviceType == DeviceType.Evotor &&
													Config.EvotorSaleActivityFeature) ||
													ToPaymentDecimal == 0;

		/// <summary>
		/// The electronic check field on the full-sale page is needed only when the payment page is
		/// skipped through the zero-payment button.
		/// </summary>
		public bool FullSaleElectronicCheckVisible => ElectronicCheckVisible && ToZeroPaymentButtonVisible;

		public bool SoftKeyboardOn => _userService.ApplicationSettings.SoftKeyboardOn;

		public string ToPaymentButtonText => CommonResources.select_payment_method;
		private PaymentMode _paymentMode;

		/// <summary>
		/// Saves the sale to the database before leaving the items page, so the payment steps start
		/// from a stored sale; the page change also registers the bonus-card barcode handler.
		/// </summary>
		public void ToFullSalePageCommand()
		{
			if (Inactive)
				return;

			_currentSaleService.UpdateSaleInDatabase(_trueSale);
			SalePage = SalePage.FullSale;
		}

		/// <summary>
		/// A cancelled Evotor screen returns without action. A failure shows the device's error,
		/// and success continues with SendSaleCommand.
		/// </summary>
		public void OpenEvotorSaleRequestResult(Result<EvotorSaleResult> result, bool canceled)
		{
			if (canceled)
				return;

			if (result.Failure)
			{
				ConfirmDialogRequested.OnNext(
					new ConfirmDialogRequestedArgs(
						tag: _evotorOpenSaleErrorDialogTag,
						message: result.Error,
						cancelable: true));
			}
			else
			{
				SendSaleCommand();
			}
		}

		/// <summary>
		/// Reads the service's CurrentSale rather than _trueSale. When its cash differs from the
		/// amount due (for example Total 1000, Bonus 0, Cash 600), the cashier must confirm that
		/// payment with several types was made; Confirm resends the sale.
		/// </summary>
		public void EvotorActivityCanceled()
		{
			if (_currentSaleService.CurrentSale.Payment.Cash != _currentSaleService.CurrentSale.Payment.Total - _currentSaleService.CurrentSale.Payment.Bonus)
			{
				ConfirmDialogRequested.OnNext(
					new ConfirmDialogRequestedArgs(
						tag: _evotorActivityCanceledTag,
						message: "ВАЖНО! Была проведена оплата несколькими типами?",
						cancelable: false,
						confirmText: "Да, оплачено",
						cancelText: "Отмена"
					));
			}
		}

		/// <summary>
		/// Resumes the action that opened the bonus-card offer, now without a card. FullSale has
		/// nothing to resume.
		/// </summary>
		public void OfferReferralDialogWasCancelledCommand(ReferralDialogOpenedFrom cancelledFrom)
		{
			switch (cancelledFrom)
			{
				case ReferralDialogOpenedFrom.CashPayment:
					PaymentMode = PaymentMode.CashOnly;
					SalePage = SalePage.Payment;
					break;
				case ReferralDialogOpenedFrom.CashlessPayment:
					PaymentMode = PaymentMode.CashlessOnly;
					SalePage = SalePage.Payment;
					break;
				case ReferralDialogOpenedFrom.MixedPayment:
					PaymentMode = PaymentMode.Mixed;
					SalePage = SalePage.Payment;
					break;
				case ReferralDialogOpenedFrom.AdditionalPayment:
					SelectAdditionalPaymentType();
					break;
				case ReferralDialogOpenedFrom.ZeroPayment:
					// The same Evotor branch as ToZeroPaymentCommand, but without the three-second
					// latch: the amount due is booked as cash before the Evotor screen opens.
					if (_appDeviceService.DeviceType == DeviceType.Evotor && Config.EvotorSaleActivityFeature && !_accountContext.IsDemoMode)
					{
						_currentSaleService.SetCashPaymentForSale(_trueSale, _trueSale.Payment.Total - _trueSale.Payment.Bonus);
						OpenEvotorSaleRequest?.OnNext(_trueSale.GetSaleWithMergedDiscountItems(true));
					}
					else
						SendSaleCommand();
					break;
				case ReferralDialogOpenedFrom.FullSale:
					break;
			}
		}

		/// <summary>
		/// When referral offers are on and no card is attached, the card picker opens first, tagged
		/// CashPayment. If it is cancelled, OfferReferralDialogWasCancelledCommand finishes the
		/// switch, so the mode and page steps below must stay in step with that method.
		/// </summary>
		public void ToCashOnlyPaymentCommand()
		{
			if (Inactive)
				return;

			if (_referralService.ReferralEnabled && _userService.ApplicationSettings.OfferReferralOn)
			{
				if (_trueSale.Referral.HasNoValue)
				{
					SelectBonusCardTypeDialogRequested.OnNext(ReferralDialogOpenedFrom.CashPayment);
					return;
				}
			}

			PaymentMode = PaymentMode.CashOnly;
			SalePage = SalePage.Payment;
		}

		/// <summary>
		/// Same referral offer as the other payment buttons. SelectAdditionalPaymentType then
		/// either applies the single type or asks the view to choose one.
		/// </summary>
		public void ToAdditionalPaymentCommand()
		{
			if (Inactive)
				return;

			if (_referralService.ReferralEnabled && _userService.ApplicationSettings.OfferReferralOn)
			{
				if (_trueSale.Referral.HasNoValue)
				{
					SelectBonusCardTypeDialogRequested.OnNext(ReferralDialogOpenedFrom.AdditionalPayment);
					return;
				}
			}

			SelectAdditionalPaymentType();
		}

		/// <summary>
		/// The index must be within ApplicationSettings.AdditionalPaymentTypes, or indexing throws
		/// IndexOutOfRangeException. A type without a case leaves PaymentMode unchanged but still
		/// moves to the payment page.
		/// </summary>
		public void AdditionalPaymentDialogResultCommand(int index)
		{
			switch (_userService.ApplicationSettings.AdditionalPaymentTypes[index])
			{
				case AdditionalPaymentType.Advance: PaymentMode = PaymentMode.Advance; break;
				case AdditionalPaymentType.Credit: PaymentMode = PaymentMode.Credit; break;
				case AdditionalPaymentType.Other: PaymentMode = PaymentMode.Other; break;
				case AdditionalPaymentType.YandexEda: PaymentMode = PaymentMode.YandexEda; break;
				case AdditionalPaymentType.DeliveryClub: PaymentMode = PaymentMode.DeliveryClub; break;
				case AdditionalPaymentType.OkoloCheremushki: PaymentMode = PaymentMode.OkoloCheremushki; break;
				case AdditionalPaymentType.DD: PaymentMode = PaymentMode.DD; break;
				case AdditionalPaymentType.Foodport: PaymentMode = PaymentMode.Foodport; break;
				case AdditionalPaymentType.Megamarket: PaymentMode = PaymentMode.Megamarket; break;
			}

			SalePage = SalePage.Payment;
		}

		/// <summary>
		/// With more than one type the view is asked to choose. With one, it is applied directly,
		/// and unknown types fall back to Other. Index 0 requires at least one configured type,
		/// which AdditionalPaymentButtonVisible ensures before the button is shown.
		/// </summary>
		private void SelectAdditionalPaymentType()
		{
			if (_userService.ApplicationSettings.AdditionalPaymentTypes.Length > 1)
			{
				AdditionalPaymentDialogRequested.OnNext(_userService.AdditionalPaymentTypesNames);
			}
			else
			{
				switch (_userService.ApplicationSettings.AdditionalPaymentTypes[0])
				{
					case AdditionalPaymentType.Advance: PaymentMode = PaymentMode.Advance; break;
					case AdditionalPaymentType.Credit: PaymentMode = PaymentMode.Credit; break;
					case AdditionalPaymentType.Other: PaymentMode = PaymentMode.Other; break;
					case AdditionalPaymentType.YandexEda: PaymentMode = PaymentMode.YandexEda; break;
					case AdditionalPaymentType.DeliveryClub: PaymentMode = PaymentMode.DeliveryClub; break;
					case AdditionalPaymentType.OkoloCheremushki: PaymentMode = PaymentMode.OkoloCheremushki; break;
					case AdditionalPaymentType.DD: PaymentMode = PaymentMode.DD; break;
					case AdditionalPaymentType.Foodport: PaymentMode = PaymentMode.Foodport; break;
					case AdditionalPaymentType.Megamarket: PaymentMode = PaymentMode.Megamarket; break;
					default: PaymentMode = PaymentMode.Other; break;
				}

				SalePage = SalePage.Payment;
			}
		}

		/// <summary>
		/// Same referral offer as ToCashOnlyPaymentCommand, tagged CashlessPayment; cancelling it
		/// comes back as CashlessOnly on the payment page.
		/// </summary>
		public void ToCashlessOnlyPaymentCommand()
		{
			if (Inactive)
				return;

			if (_referralService.ReferralEnabled && _userService.ApplicationSettings.OfferReferralOn)
			{
				if (_trueSale.Referral.HasNoValue)
				{
					SelectBonusCardTypeDialogRequested.OnNext(ReferralDialogOpenedFrom.CashlessPayment);
					return;
				}
			}

			PaymentMode = PaymentMode.CashlessOnly;
			SalePage = SalePage.Payment;
		}

		/// <summary>
		/// Same referral offer as ToCashOnlyPaymentCommand, tagged MixedPayment; cancelling it
		/// comes back as Mixed on the payment page.
		/// </summary>
		public void ToMixedPaymentCommand()
		{
			if (Inactive)
				return;
			
			if (_referralService.ReferralEnabled && _userService.ApplicationSettings.OfferReferralOn)
			{
				if (_trueSale.Referral.HasNoValue)
				{
					SelectBonusCardTypeDialogRequested.OnNext(ReferralDialogOpenedFrom.MixedPayment);
					return;
				}
			}

			PaymentMode = PaymentMode.Mixed;
			SalePage = SalePage.Payment;
		}

		/// <summary>
		/// Unlike the other payment buttons, it checks the referral offer before the busy latch. On
		/// Evotor with the sale-activity feature outside demo mode, the amount due is booked as
		/// cash and the sale with merged discount items goes to the Evotor screen. Inactive is held
		/// for three seconds, so repeated taps are ignored. Otherwise the sale goes straight to
		/// SendSaleCommand.
		/// </summary>
		public async void ToZeroPaymentCommand()
		{
			if (_userService.ApplicationSettings.OfferReferralOn && _referralService.ReferralEnabled)
			{
				if (_trueSale.Referral.HasNoValue)
				{
					SelectBonusCardTypeDialogRequested.OnNext(ReferralDialogOpenedFrom.ZeroPayment);
					return;
				}
			}

			if (_appDeviceService.DeviceType == DeviceType.Evotor && Config.EvotorSaleActivityFeature && !_accountContext.IsDemoMode)
			{
				if (Inactive)
					return;

				InactiveFor3Seconds();
				await _currentSaleService.SetCashPaymentForSale(_trueSale, _trueSale.Payment.Total - _trueSale.Payment.Bonus)
					.ConfigureAwait(false);
				OpenEvotorSaleRequest?.OnNext(_trueSale.GetSaleWithMergedDiscountItems(true));
			}
			else
				SendSaleCommand();
		}

		/// <summary>
		/// async void, so the caller continues at once. After 3000 ms the latch is cleared
		/// regardless of what other code has done to it in the meantime.
		/// </summary>
		private async void InactiveFor3Seconds()
		{
			Inactive = true;
			await Task.Delay(3000);
			Inactive = false;
		}

		/// <summary>
		/// Called by the view after the item editor closes; it ends the latch set by
		/// SaleItemClickedCommand.
		/// </summary>
		public void EditSaleItemRequestComplete() => Inactive = false;

		/// <summary>
		/// Entry point for completing the sale. It sets the latch and, when the electronic check is
		/// on and has text, validates the contact: text containing "@" as an email, anything else
		/// as a phone. On failure it clears the latch and stops. SendSaleImpl then continues
		/// asynchronously.
		/// </summary>
		public void SendSaleCommand()
		{
			if (Inactive)
				return;

			Inactive = true;

			if (ElectronicCheckEnabled && !string.IsNullOrWhiteSpace(ElectronicCheckEmailOrPhone))
			{
				if (!(ElectronicCheckEmailOrPhone.Contains("@") ? ValidateEmail() : ValidatePhone()))
				{
					Inactive = false;
					return;
				}
			}

			SendSaleImpl();
		}

		/// <summary>
		/// Requires referral to hold a value, which SendSaleImpl ensures. A NotConfirmed session
		/// needs a decision from the cashier, so the expiry dialog opens. Any other status is
		/// renewed through SetBonusCardSession with a progress bar, which is hidden even if renewal
		/// throws, before payment proceeds. Inactive is cleared at the end of both paths.
		/// </summary>
		private async Task SendSaleOnCardSessionExpired(Maybe<Features.Sale.Domain.Referral> referral)
		{
			if (referral.Value.Session.Status == ReferralSessionStatus.NotConfirmed)
			{
				ReferralCardSessionExpiredDialogRequested.OnNext(null);
			}
			else
			{
				ProgressBar = new ProgressBarInfo(ReferralResources.ObtainingCardInformation);
				try
				{
					await _currentSaleService.SetBonusCardSession(_trueSale);
				}
				finally
				{
					ProgressBar = null;
				}

				await SendSaleProceedToPayment(referral);
			}
			Inactive = false;
		}

		/// <summary>
		/// Checks the card first: it is reloaded, and a failure, or a balance below the bonus being
		/// spent, stops with a dialog; a low balance also reloads the card data. Then it routes:
		/// demo mode goes to the no-terminal path without printing, fiscal printing goes to a
		/// terminal followed by the check, and everything else goes to a terminal without a fiscal
		/// check.
		/// </summary>
		private async Task SendSaleProceedToPayment(Maybe<Features.Sale.Domain.Referral> referral)
		{
			if (referral.HasValue)
			{
				var getCardResult = await _referralService.GetReferralCard(referral.Value.Session);
				if (getCardResult.Code != ReferralCode.Ok)
				{
					ConfirmDialogRequested.OnNext(
						new ConfirmDialogRequestedArgs(
							_referralErrorDialogTag,
							getCardResult.Message,
							cancelable: true));
					Inactive = false;
					return;
				}

				if (getCardResult.Response.Balance < _trueSale.Payment.Bonus)
				{
					ConfirmDialogRequested.OnNext(
						new ConfirmDialogRequestedArgs(
							_referralBalanceErrorDialogTag,
							CommonResources.referral_balance_error,
							cancelable: true));

					await RefreshReferralData(referral.Value.Session);
					Inactive = false;
					return;
				}
			}

			if (_accountContext.IsDemoMode)
			{
				ShowDialogWhenNoAcquiringDevices(false);
			}
			else if (_cydevelFiscalService.CheckPrintingEnabled ||
					 _appDeviceService.DeviceType == DeviceType.Evotor &&
					 !Config.EvotorSaleActivityFeature)
			{
				// Both terminals are enabled and there is a card part, so the view asks which to
				// use; the answer arrives at AcquiringSelectedCommand.
				if (_userService.ApplicationSettings.SberbankPaymentOn && _userService.ApplicationSettings.UcsPaymentOn
					&& _trueSale.Payment.Cashless > 0)
				{
					SelectAcuiringDialogRequested.OnNext(null);
					Inactive = false;
				}
				else if (_userService.ApplicationSettings.SberbankPaymentOn && _trueSale.Payment.Cashless > 0)
				{
					// The slip buffer is cleared before a new payment, so
					// RepeatSberbankCheckPrinting never reprints a previous sale's slip.
					_sberbankCheck = string.Empty;
					SberbankPayment();
				}
				else if (_userService.ApplicationSettings.UcsPaymentOn && _trueSale.Payment.Cashless > 0)
				{
					_ucsCheck = string.Empty;
					UcsPayment();
				}	
				else
				{
					// No terminal takes the card part; true tells ShowDialogWhenNoAcquiringDevices
					// that a fiscal check should be printed.
					ShowDialogWhenNoAcquiringDevices(true);
				}
			}
			else
			{
				if (_userService.ApplicationSettings.SberbankPaymentOn && _userService.ApplicationSettings.UcsPaymentOn)
				{
					SelectAcuiringDialogRequested.OnNext(null);
					Inactive = false;
				}
				else if (_userService.ApplicationSettings.SberbankPaymentOn && _trueSale.Payment.Cashless > 0)
				{
					_sberbankCheck = string.Empty;
					SberbankPaymentWithoutPrintSale();
				}
				else if (_userService.ApplicationSettings.UcsPaymentOn && _trueSale.Payment.Cashless > 0)
				{
					_ucsCheck = string.Empty;
					UcsPaymentWithoutPrintSale();
				}
				else
				{
					ShowDialogWhenNoAcquiringDevices(false);
				}
			}
		}

		/// <summary>
		/// The card session counts as expired 100 seconds before its Expires time, so a session
		/// ending at 12:00:00 is treated as expired from 11:58:20. Local time is converted to UTC
		/// for the comparison.
		/// </summary>
		private async void SendSaleImpl()
		{
			var utcNow = new DateTimeOffset(_timeConverter.ToUtc(DateTime.Now));

			if (_trueSale.Referral.HasValue && _trueSale.Referral.Value.Session.Expires.AddSeconds(-100) <= utcNow)
			{
				await SendSaleOnCardSessionExpired(_trueSale.Referral);
				return;
			}

			await SendSaleProceedToPayment(_trueSale.Referral);
		}

		/// <summary>
		/// Finishes a sale with no terminal involved. withCheckPrint matters only for the Mixed and
		/// default (card-only) modes. Cash and Advance/Credit/Other decide printing from the fiscal
		/// settings themselves. The delivery-service modes are always registered without a check.
		/// </summary>
		private async void ShowDialogWhenNoAcquiringDevices(bool withCheckPrint)
		{
			switch (PaymentMode)
			{
				case PaymentMode.CashOnly:
					if (_cydevelFiscalService.CheckPrintingEnabled
					    || _appDeviceService.DeviceType == DeviceType.Evotor &&
					    !Config.EvotorSaleActivityFeature)
					{
						await PrintSaleCheck();
					}
					else
					{
						RegisterCurrentSale();
					}
					break;
				case PaymentMode.Mixed:
					// A card part with no terminal. When ShowExternalPaymentNotice is on, the
					// cashier must confirm that the card part was taken elsewhere; the answer goes
					// through CashlessWith/WithoutPrintDialogTag.
					if (_trueSale.Payment.Cashless > 0)
					{
						if (!_userService.ApplicationSettings.ShowExternalPaymentNotice)
						{
							if (withCheckPrint)
							{
								await PrintSaleCheck();
							}
							else
							{
								RegisterCurrentSale();
							}
						}
						else
						{
							ConfirmDialogRequested.OnNext(
								new ConfirmDialogRequestedArgs(
									withCheckPrint ? CashlessWithPrintDialogTag : CashlessWithoutPrintDialogTag,
									CommonResources.sale_no_acquiring_devices_mixed_payment_method_message,
									null,
									CommonResources.sale_no_acquiring_confirm_label,
									CommonResources.common_cancel,
									cancelable: true));
							Inactive = false;
						}
					}
					else
					{
						if (_cydevelFiscalService.CheckPrintingEnabled
						    || _appDeviceService.DeviceType == DeviceType.Evotor &&
						    !Config.EvotorSaleActivityFeature)
						{
							await PrintSaleCheck();
						}
						else
						{
							RegisterCurrentSale();
						}
					}

					break;
				case PaymentMode.Advance:
				case PaymentMode.Credit:
				case PaymentMode.Other:
					if (_cydevelFiscalService.CheckPrintingEnabled
					    || _appDeviceService.DeviceType == DeviceType.Evotor &&
					    !Config.EvotorSaleActivityFeature)
					{
						await PrintSaleCheck();
					}
					else
					{
						RegisterCurrentSale();
					}
					break;
				case PaymentMode.YandexEda:
				case PaymentMode.DeliveryClub:
				case PaymentMode.OkoloCheremushki:
				case PaymentMode.DD:
				case PaymentMode.Foodport:
				case PaymentMode.Megamarket:
					// Registers the sale without printing and consults fiscal status only to
					// manage the shift. An open but expired shift asks to close it, and a closed
					// shift is opened first. A status failure or any exception still registers the
					// sale.
					try
					{
						var status = await _cydevelFiscalService.GetStatus();
						if (status.Failure)
						{
							RegisterCurrentSale();
						}
						else
						{
							if (status.Value.SessionOpened)
							{
								var shiftExpiredTime = await _cydevelFiscalService.GetShiftExpiredTime()
									.ConfigureAwait(false);
								if (shiftExpiredTime.Success &&
								    shiftExpiredTime.Value < DateTime.Now)
								{
									Inactive = false;

									ConfirmDialogRequested.OnNext(
										new ConfirmDialogRequestedArgs(
											_fiscalOverSessionDialogTag,
											FiscalResources.OverSessionDialogText,
											null,
											CommonResources.common_yes_yes,
											CommonResources.common_no_no,
											true));
								}
								else
								{
									RegisterCurrentSale();
								}
							}
							else
							{
								await _cydevelFiscalService.OpenSession(false).ConfigureAwait(false);
								RegisterCurrentSale();
							}
						}
					}
					catch (Exception)
					{
						RegisterCurrentSale();
					}
					break;
				// The remaining modes (card-only) follow the same notice rule as a mixed payment
				// with a card part, but with the plain no-terminal message.
				default:
					if (!_userService.ApplicationSettings.ShowExternalPaymentNotice)
					{
						if (withCheckPrint)
						{
							await PrintSaleCheck();
						}
						else
						{
							RegisterCurrentSale();
						}
					}
					else
					{
						ConfirmDialogRequested.OnNext(
							new ConfirmDialogRequestedArgs(
								withCheckPrint ? CashlessWithPrintDialogTag : CashlessWithoutPrintDialogTag,
								CommonResources.sale_no_acquiring_devices_message,
								null,
								CommonResources.sale_no_acquiring_confirm_label,
								CommonResources.common_cancel,
								true));
						Inactive = false;
					}
					break;
			}
		}

		/// <summary>
		/// Answer to the terminal-choice dialog. The printing variant depends only on
		/// CheckPrintingEnabled, not on the Evotor alternative used in SendSaleProceedToPayment.
		/// </summary>
		public void AcquiringSelectedCommand(AcquiringType type)
		{
			switch (type)
			{
				case AcquiringType.Sberbank:
					if (_cydevelFiscalService.CheckPrintingEnabled)
					{
						SberbankPayment();
					}
					else
					{
						SberbankPaymentWithoutPrintSale();
					}
					break;
				case AcquiringType.Ucs:
					if (_cydevelFiscalService.CheckPrintingEnabled)
					{
						UcsPayment();
					}
					else
					{
						UcsPaymentWithoutPrintSale();
					}
					break;
			}
		}

		/// <summary>
		/// Charges the card part through the Ucs service. The callback prints the terminal slips
		/// while the payment runs. On success the transaction RRN is stored and the fiscal check
		/// printed. If the slip print reports OverSession, the cashier is asked to close the shift.
		/// Other failures show the service's message and clear the latch.
		/// </summary>
		private async void UcsPayment()
		{
			try
			{
				ProgressBar = new ProgressBarInfo(
					CommonResources.ucs_progress_title,
					ProgressBarInfo.ProgressBarType.FullScreen,
					CommonResources.common_cancel);

				// The amount is sent in hundredths as an int: Cashless 123.45 becomes 12345, and
				// the cast drops any further fraction.
				var result = await _ucsPaymentService.Value.Payment((int) (_trueSale.Payment.Cashless * 100), async s =>
				{
					// Called by the payment service with the slip text, which is kept in
					// _ucsCheck. With one slip and the copy option on, the slip is printed, then,
					// only if that print succeeded, separated by WayToCutCheckCopy (nothing, a
					// knife cut, or a 2.5 s pause) and printed again. The returned result reflects
					// the last print.
					_ucsCheck = s;
					switch (_userService.ApplicationSettings.UcsSettings.PinpadChecksCount)
					{
						case UcsPinpadChecksCount.One:
							if (_userService.ApplicationSettings.UcsSettings.PrintBankCheckCopy)
							{
								var printBankCheckCopyResult = await _cydevelFiscalService.PrintPaymentSlip(s)
									.ConfigureAwait(false);
								if (printBankCheckCopyResult.Success && printBankCheckCopyResult.Value == PrintCheckResult.Ok)
								{
									switch (_userService.ApplicationSettings.UcsSettings.WayToCutCheckCopy)
									{
										case UcsWayToCutCheckCopy.None:
											printBankCheckCopyResult = await _cydevelFiscalService.PrintPaymentSlip(s)
												.ConfigureAwait(false);
											break;
										case UcsWayToCutCheckCopy.Knife:
											await _cydevelFiscalService.CutCheck().ConfigureAwait(false);
											printBankCheckCopyResult = await _cydevelFiscalService.PrintPaymentSlip(s)
												.ConfigureAwait(false);
											break;
										case UcsWayToCutCheckCopy.Delay:
											await Task.Delay(2500);
											printBankCheckCopyResult = await _cydevelFiscalService.PrintPaymentSlip(s)
												.ConfigureAwait(false);
											break;
									}
								}

								return new Ucs.CheckPrintingResult()
								{
									CheckPrintingSuccess = printBankCheckCopyResult.Success &&
																			printBankCheckCopyResult.Value ==
																			PrintCheckResult.Ok,
									CheckPrintingData = printBankCheckCopyResult
								};
							}

							// With the copy option off, the slip is printed once, and that print
							// alone decides CheckPrintingSuccess.
							var printBankCheckResult = await _cydevelFiscalService.PrintPaymentSlip(s)
								.ConfigureAwait(false);

							return new Ucs.CheckPrintingResult()
							{
								CheckPrintingSuccess = printBankCheckResult.Success &&
																		printBankCheckResult.Value ==
																		PrintCheckResult.Ok,
								CheckPrintingData = printBankCheckResult
							};
						// The text is split at its midpoint: first s.Length/2 characters, then the
						// rest minus its final character. For length 11 the parts are indexes 0–4
						// and 5–9. The second part is printed only if the first one printed Ok.
						case UcsPinpadChecksCount.Two:
							var firstCheck = s.Substring(0, s.Length/2);
							var secondCheck = s.Substring(s.Length/2, s.Length - s.Length/2 - 1);
							var printFirstCheckCopyResult = await _cydevelFiscalService.PrintPaymentSlip(firstCheck)
								.ConfigureAwait(false);
							if (printFirstCheckCopyResult.Success && printFirstCheckCopyResult.Value == PrintCheckResult.Ok)
							{
								switch (_userService.ApplicationSettings.UcsSettings.WayToCutCheckCopy)
								{
									case UcsWayToCutCheckCopy.None:
										printFirstCheckCopyResult = await _cydevelFiscalService
											.PrintPaymentSlip(secondCheck).ConfigureAwait(false);
										break;
									case UcsWayToCutCheckCopy.Knife:
										await _cydevelFiscalService.CutCheck().ConfigureAwait(false);
										printFirstCheckCopyResult = await _cydevelFiscalService
											.PrintPaymentSlip(secondCheck).ConfigureAwait(false);
										break;
									case UcsWayToCutCheckCopy.Delay:
										await Task.Delay(2500);
										printFirstCheckCopyResult = await _cydevelFiscalService
											.PrintPaymentSlip(secondCheck).ConfigureAwait(false);
										break;
								}
							}

							return new Ucs.CheckPrintingResult()
							{
								CheckPrintingSuccess = printFirstCheckCopyResult.Success &&
																		printFirstCheckCopyResult.Value ==
																		PrintCheckResult.Ok,
								CheckPrintingData = printFirstCheckCopyResult
							};
						// An unrecognised slip count prints nothing and reports failure with no
						// data, so no OverSession check can match.
						default:
							return new Ucs.CheckPrintingResult()
							{
								CheckPrintingSuccess = false,
								CheckPrintingData = null
							};
					}
				
				});

				// The progress bar is hidden before any follow-up dialog, so the dialog is not
				// covered.
				ProgressBar = null;

				if (result.Success)
				{
					await _currentSaleService.SetTransactionInfoForSale(
						_trueSale,
						new TransactionInfo(result.Result.Rrn));

					await PrintSaleCheck().ConfigureAwait(false);
				}
				else
				{
					// Recovers the fiscal print result passed back through CheckPrintingData. Only
					// a Result<PrintCheckResult> holding OverSession leads to the shift dialog;
					// anything else shows the service's text or a generic error.
					var printCheckResult = result?.Result?.PrintCheckResult?.CheckPrintingData as Result<PrintCheckResult>;
					if (printCheckResult != null && printCheckResult.Value == PrintCheckResult.OverSession)
					{
						ConfirmDialogRequested.OnNext(
							new ConfirmDialogRequestedArgs(
								_fiscalOverSessionWhenAcquiringDialogTag,
								FiscalResources.OverSessionDialogText,
								null,
								CommonResources.common_yes_yes,
								CommonResources.common_no_no,
								true));
					}
					else
					{
						ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs("cashlessOperationResult",
							string.IsNullOrWhiteSpace(result.Data) ? CommonResources.common_error : result.Data));
						Inactive = false;
					}
				}
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Same terminal flow as UcsPayment, but success registers the sale without a fiscal check.
		/// OverSession is tested before Success, and it uses the plain over-session tag, whose
		/// answer flow does not offer a check reprint.
		/// </summary>
		private async void UcsPaymentWithoutPrintSale()
		{
			try
			{
				_ucsCheck = string.Empty;
				ProgressBar = new ProgressBarInfo(
					CommonResources.ucs_progress_title,
					ProgressBarInfo.ProgressBarType.FullScreen,
					CommonResources.common_cancel);

				var result = await _ucsPaymentService.Value.Payment((int) (_trueSale.Payment.Cashless * 100), async s =>
				{
					_ucsCheck = s;
					switch (_userService.ApplicationSettings.UcsSettings.PinpadChecksCount)
					{
						case UcsPinpadChecksCount.One:
							if (_userService.ApplicationSettings.UcsSettings.PrintBankCheckCopy)
							{
								var printBankCheckCopyResult = await _cydevelFiscalService.PrintPaymentSlip(s)
									.ConfigureAwait(false);
								if (printBankCheckCopyResult.Success &&
									printBankCheckCopyResult.Value == PrintCheckResult.Ok)
								{
									switch (_userService.ApplicationSettings.UcsSettings.WayToCutCheckCopy)
									{
										case UcsWayToCutCheckCopy.None:
											printBankCheckCopyResult = await _cydevelFiscalService.PrintPaymentSlip(s)
												.ConfigureAwait(false);
											break;
										case UcsWayToCutCheckCopy.Knife:
											await _cydevelFiscalService.CutCheck().ConfigureAwait(false);
											printBankCheckCopyResult = await _cydevelFiscalService.PrintPaymentSlip(s)
												.ConfigureAwait(false);
											break;
										case UcsWayToCutCheckCopy.Delay:
											await Task.Delay(2500);
											printBankCheckCopyResult = await _cydevelFiscalService.PrintPaymentSlip(s)
												.ConfigureAwait(false);
											break;
									}
								}

								return new Ucs.CheckPrintingResult()
								{
									CheckPrintingSuccess = printBankCheckCopyResult.Success &&
															printBankCheckCopyResult.Value ==
															PrintCheckResult.Ok,
									CheckPrintingData = printBankCheckCopyResult
								};
							}

							var printBankCheckResult = await _cydevelFiscalService.PrintPaymentSlip(s)
								.ConfigureAwait(false);

							return new Ucs.CheckPrintingResult()
							{
								CheckPrintingSuccess = printBankCheckResult.Success &&
														printBankCheckResult.Value ==
														PrintCheckResult.Ok,
								CheckPrintingData = printBankCheckResult
							};
						case UcsPinpadChecksCount.Two:
							var firstCheck = s.Substring(0, s.Length/2);
							var secondCheck = s.Substring(s.Length/2, s.Length - s.Length/2 - 1);
							var printFirstCheckCopyResult = await _cydevelFiscalService.PrintPaymentSlip(firstCheck)
								.ConfigureAwait(false);
							if (printFirstCheckCopyResult.Success &&
								printFirstCheckCopyResult.Value == PrintCheckResult.Ok)
							{
								switch (_userService.ApplicationSettings.UcsSettings.WayToCutCheckCopy)
								{
									case UcsWayToCutCheckCopy.None:
										printFirstCheckCopyResult = await _cydevelFiscalService
											.PrintPaymentSlip(secondCheck).ConfigureAwait(false);
										break;
									case UcsWayToCutCheckCopy.Knife:
										await _cydevelFiscalService.CutCheck().ConfigureAwait(false);
										printFirstCheckCopyResult = await _cydevelFiscalService
											.PrintPaymentSlip(secondCheck).ConfigureAwait(false);
										break;
									case UcsWayToCutCheckCopy.Delay:
										await Task.Delay(2500);
										printFirstCheckCopyResult = await _cydevelFiscalService
											.PrintPaymentSlip(secondCheck).ConfigureAwait(false);
										break;
								}
							}

							return new Ucs.CheckPrintingResult()
							{
								CheckPrintingSuccess = printFirstCheckCopyResult.Success &&
														printFirstCheckCopyResult.Value ==
														PrintCheckResult.Ok,
								CheckPrintingData = printFirstCheckCopyResult
							};
						default:
							return new Ucs.CheckPrintingResult()
							{
								CheckPrintingSuccess = false,
								CheckPrintingData = null
							};
					}
				});

				ProgressBar = null;
				// A slip print that hit an expired shift takes priority over the payment result,
				// so the shift dialog appears even when the charge itself succeeded.
				var printCheckResult = result.Result?.PrintCheckResult?.CheckPrintingData as Result<PrintCheckResult>;
				if (printCheckResult != null && printCheckResult.Value == PrintCheckResult.OverSession)
				{
					ConfirmDialogRequested.OnNext(
						new ConfirmDialogRequestedArgs(
							_fiscalOverSessionDialogTag,
							FiscalResources.OverSessionDialogText,
							null,
							CommonResources.common_yes_yes,
							CommonResources.common_no_no,
							true));
				}
				else if (result.Success)
				{
					await _currentSaleService.SetTransactionInfoForSale(
						_trueSale,
						new TransactionInfo(result.Result.Rrn));

					RegisterCurrentSale();
				}
				else
				{
					ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs("cashlessOperationResult",
						string.IsNullOrWhiteSpace(result.Data) ? CommonResources.common_error : result.Data));
					Inactive = false;
				}
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// PilotNt-based twin of UcsPayment. The amount goes as a uint in hundredths, and the
		/// continuation resumes on the captured context because of ConfigureAwait(true). Failure
		/// shows ErrorMessage from the result.
		/// </summary>
		private async void SberbankPayment()
		{
			try
			{
				ProgressBar = new ProgressBarInfo(
					CommonResources.sberbank_progress_title,
					ProgressBarInfo.ProgressBarType.FullScreen,
					CommonResources.common_cancel);

				var result = await _sberbankPaymentService.Payment((uint) (_trueSale.Payment.Cashless * 100),
					async s =>
					{
						// Kept so RepeatSberbankCheckPrinting can reprint this slip later.
						_sberbankCheck = s;
						switch (_userService.ApplicationSettings.SberbankSettings.PinpadChecksCount)
						{
							case SberbankPinpadChecksCount.One:
								if (_userService.ApplicationSettings.SberbankSettings.PrintBankCheckCopy)
								{
									var printBankCheckCopyResult = await _cydevelFiscalService.PrintPaymentSlip(s)
										.ConfigureAwait(false);
									if (printBankCheckCopyResult.Success && printBankCheckCopyResult.Value == PrintCheckResult.Ok)
									{
										switch (_userService.ApplicationSettings.SberbankSettings.WayToCutCheckCopy)
										{
											case SberbankWayToCutCheckCopy.None:
												printBankCheckCopyResult =
													await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);
												break;
											case SberbankWayToCutCheckCopy.Knife:
												await _cydevelFiscalService.CutCheck().ConfigureAwait(false);
												printBankCheckCopyResult =
													await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);
												break;
											case SberbankWayToCutCheckCopy.Delay:
												await Task.Delay(2500);
												printBankCheckCopyResult =
													await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);
												break;
										}
									}

									return new PilotNt.CheckPrintingResult()
									{
										CheckPrintingSuccess = printBankCheckCopyResult.Success &&
																printBankCheckCopyResult.Value ==
																PrintCheckResult.Ok,
										CheckPrintingData = printBankCheckCopyResult
									};
								}

								var printBankCheckResult =
									await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);

								return new PilotNt.CheckPrintingResult()
								{
									CheckPrintingSuccess = printBankCheckResult.Success &&
															printBankCheckResult.Value ==
															PrintCheckResult.Ok,
									CheckPrintingData = printBankCheckResult
								};
							case SberbankPinpadChecksCount.Two:
								var firstCheck = s.Substring(0, s.Length/2);
								var secondCheck = s.Substring(s.Length/2, s.Length - s.Length/2 - 1);
								var printFirstCheckCopyResult =
									await _cydevelFiscalService.PrintPaymentSlip(firstCheck).ConfigureAwait(false);
								if (printFirstCheckCopyResult.Success &&
								    printFirstCheckCopyResult.Value == PrintCheckResult.Ok)
								{
									switch (_userService.ApplicationSettings.SberbankSettings.WayToCutCheckCopy)
									{
										case SberbankWayToCutCheckCopy.None:
											printFirstCheckCopyResult =
												await _cydevelFiscalService.PrintPaymentSlip(secondCheck)
													.ConfigureAwait(false);
											break;
										case SberbankWayToCutCheckCopy.Knife:
											await _cydevelFiscalService.CutCheck().ConfigureAwait(false);
											printFirstCheckCopyResult =
												await _cydevelFiscalService.PrintPaymentSlip(secondCheck)
													.ConfigureAwait(false);
											break;
										case SberbankWayToCutCheckCopy.Delay:
											await Task.Delay(2500);
											printFirstCheckCopyResult =
												await _cydevelFiscalService.PrintPaymentSlip(secondCheck)
													.ConfigureAwait(false);
											break;
									}
								}

								return new PilotNt.CheckPrintingResult()
								{
									CheckPrintingSuccess = printFirstCheckCopyResult.Success &&
															printFirstCheckCopyResult.Value ==
															PrintCheckResult.Ok,
									CheckPrintingData = printFirstCheckCopyResult
								};
							default:
								return new PilotNt.CheckPrintingResult()
								{
									CheckPrintingSuccess = false,
									CheckPrintingData = null
								};
						}

					}).ConfigureAwait(true);

				ProgressBar = null;
				// Same OverSession-first rule as UcsPaymentWithoutPrintSale, here with the
				// when-acquiring tag, whose flow offers to repeat the sale check after the Z
				// report.
				var printCheckResult = result.Result?.PrintCheckResult?.CheckPrintingData as Result<PrintCheckResult>;
				if (printCheckResult != null && printCheckResult.Value == PrintCheckResult.OverSession)
				{
					ConfirmDialogRequested.OnNext(
						new ConfirmDialogRequestedArgs(
							_fiscalOverSessionWhenAcquiringDialogTag,
							FiscalResources.OverSessionDialogText,
							null,
							CommonResources.common_yes_yes,
							CommonResources.common_no_no,
							true));
				}
				else if (result.Success)
				{
					await _currentSaleService.SetTransactionInfoForSale(
						_trueSale,
						new TransactionInfo(result.Result.Rrn));

					await PrintSaleCheck().ConfigureAwait(false);
				}
				else
				{
					ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs("cashlessOperationResult",
						result.ErrorMessage));
					Inactive = false;
				}
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// PilotNt-based twin of UcsPaymentWithoutPrintSale: success stores the RRN and registers
		/// the sale without a fiscal check.
		/// </summary>
		private async void SberbankPaymentWithoutPrintSale()
		{
			try
			{
				_sberbankCheck = string.Empty;
				ProgressBar = new ProgressBarInfo(
					CommonResources.sberbank_progress_title,
					ProgressBarInfo.ProgressBarType.FullScreen,
					CommonResources.common_cancel);

				var result = await _sberbankPaymentService.Payment((uint) (_trueSale.Payment.Cashless * 100),
					async s =>
					{
						_sberbankCheck = s;
						switch (_userService.ApplicationSettings.SberbankSettings.PinpadChecksCount)
						{
							case SberbankPinpadChecksCount.One:
								if (_userService.ApplicationSettings.SberbankSettings.PrintBankCheckCopy)
								{
									var printBankCheckCopyResult = await _cydevelFiscalService.PrintPaymentSlip(s)
										.ConfigureAwait(false);
									if (printBankCheckCopyResult.Success && printBankCheckCopyResult.Value == PrintCheckResult.Ok)
									{
										switch (_userService.ApplicationSettings.SberbankSettings.WayToCutCheckCopy)
										{
											case SberbankWayToCutCheckCopy.None:
												printBankCheckCopyResult =
													await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);
												break;
											case SberbankWayToCutCheckCopy.Knife:
												await _cydevelFiscalService.CutCheck().ConfigureAwait(false);
												printBankCheckCopyResult =
													await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);
												break;
											case SberbankWayToCutCheckCopy.Delay:
												await Task.Delay(2500);
												printBankCheckCopyResult =
													await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);
												break;
										}
									}

									return new PilotNt.CheckPrintingResult()
									{
										CheckPrintingSuccess = printBankCheckCopyResult.Success &&
																printBankCheckCopyResult.Value ==
																PrintCheckResult.Ok,
										CheckPrintingData = printBankCheckCopyResult
									};
								}

								var printBankCheckResult =
									await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);

								return new PilotNt.CheckPrintingResult()
								{
									CheckPrintingSuccess = printBankCheckResult.Success &&
															printBankCheckResult.Value ==
															PrintCheckResult.Ok,
									CheckPrintingData = printBankCheckResult
								};
							case SberbankPinpadChecksCount.Two:
								var firstCheck = s.Substring(0, s.Length/2);
								var secondCheck = s.Substring(s.Length/2, s.Length - s.Length/2 - 1);
								var printFirstCheckCopyResult =
									await _cydevelFiscalService.PrintPaymentSlip(firstCheck).ConfigureAwait(false);
								if (printFirstCheckCopyResult.Success &&
								    printFirstCheckCopyResult.Value == PrintCheckResult.Ok)
								{
									switch (_userService.ApplicationSettings.SberbankSettings.WayToCutCheckCopy)
									{
										case SberbankWayToCutCheckCopy.None:
											printFirstCheckCopyResult =
												await _cydevelFiscalService.PrintPaymentSlip(secondCheck)
													.ConfigureAwait(false);
											break;
										case SberbankWayToCutCheckCopy.Knife:
											await _cydevelFiscalService.CutCheck().ConfigureAwait(false);
											printFirstCheckCopyResult =
												await _cydevelFiscalService.PrintPaymentSlip(secondCheck)
													.ConfigureAwait(false);
											break;
										case SberbankWayToCutCheckCopy.Delay:
											await Task.Delay(2500);
											printFirstCheckCopyResult =
												await _cydevelFiscalService.PrintPaymentSlip(secondCheck)
													.ConfigureAwait(false);
											break;
									}
								}

								return new PilotNt.CheckPrintingResult()
								{
									CheckPrintingSuccess = printFirstCheckCopyResult.Success &&
															printFirstCheckCopyResult.Value ==
															PrintCheckResult.Ok,
									CheckPrintingData = printFirstCheckCopyResult
								};
							default:
								return new PilotNt.CheckPrintingResult()
								{
									CheckPrintingSuccess = false,
									CheckPrintingData = null
								};
						}
					});

				ProgressBar = null;
				var printCheckResult = result.Result?.PrintCheckResult?.CheckPrintingData as Result<PrintCheckResult>;
				if (printCheckResult != null && printCheckResult.Value == PrintCheckResult.OverSession)
				{
					ConfirmDialogRequested.OnNext(
						new ConfirmDialogRequestedArgs(
							_fiscalOverSessionDialogTag,
							FiscalResources.OverSessionDialogText,
							null,
							CommonResources.common_yes_yes,
							CommonResources.common_no_no,
							true));
				}
				else if (result.Success)
				{
					await _currentSaleService.SetTransactionInfoForSale(
						_trueSale,
						new TransactionInfo(result.Result.Rrn));

					RegisterCurrentSale();
				}
				else
				{
					ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs("cashlessOperationResult",
						result.ErrorMessage));
					Inactive = false;
				}
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Reprints the last slip kept in _sberbankCheck and does nothing when it is blank. Any
		/// failed print raises _repeatCheckPrintingErrorTag, whose Confirm calls this method again.
		/// The first print must succeed with Ok before the copy is printed; the copy is judged by
		/// Success alone.
		/// </summary>
		public async Task RepeatSberbankCheckPrinting()
		{
			if (string.IsNullOrWhiteSpace(_sberbankCheck))
			{
				return;
			}

			var s = _sberbankCheck;
			switch (_userService.ApplicationSettings.SberbankSettings.PinpadChecksCount)
			{
				case SberbankPinpadChecksCount.One:
					if (_userService.ApplicationSettings.SberbankSettings.PrintBankCheckCopy)
					{
						var printBankCheckCopyResult = await _cydevelFiscalService.PrintPaymentSlip(s)
							.ConfigureAwait(false);
						if (!printBankCheckCopyResult.Success || printBankCheckCopyResult.Value != PrintCheckResult.Ok)
						{
							ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs(
								_repeatCheckPrintingErrorTag,
								CommonResources.error_bank_check_printing,
								null,
								CommonResources.common_repeat,
								CommonResources.common_cancel,
								true));
							return;
						}

						switch (_userService.ApplicationSettings.SberbankSettings.WayToCutCheckCopy)
						{
							case SberbankWayToCutCheckCopy.None:
								printBankCheckCopyResult = await _cydevelFiscalService.PrintPaymentSlip(s)
									.ConfigureAwait(false);
								break;
							case SberbankWayToCutCheckCopy.Knife:
								await _cydevelFiscalService.CutCheck().ConfigureAwait(false);
								printBankCheckCopyResult = await _cydevelFiscalService.PrintPaymentSlip(s)
									.ConfigureAwait(false);
								break;
							case SberbankWayToCutCheckCopy.Delay:
								await Task.Delay(2500);
								printBankCheckCopyResult = await _cydevelFiscalService.PrintPaymentSlip(s)
									.ConfigureAwait(false);
								break;
						}

						if (!printBankCheckCopyResult.Success)
						{
							ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs(
								_repeatCheckPrintingErrorTag,
								CommonResources.error_bank_check_printing,
								null,
								CommonResources.common_repeat,
								CommonResources.common_cancel,
								true));
						}
					}
					else
					{
						var printBankCheckCopyResult = await _cydevelFiscalService.PrintPaymentSlip(s)
							.ConfigureAwait(false);
						if (!printBankCheckCopyResult.Success)
						{
							ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs(
								_repeatCheckPrintingErrorTag,
								CommonResources.error_bank_check_printing,
								null,
								CommonResources.common_repeat,
								CommonResources.common_cancel,
								true));
						}
					}

					break;
				case SberbankPinpadChecksCount.Two:
					// Same midpoint split as the payment callbacks, so a repeat prints exactly the
					// same two parts.
					var firstCheck = s.Substring(0, s.Length/2);
					var secondCheck = s.Substring(s.Length/2, s.Length - s.Length/2 - 1);
					var printFirstCheckCopyResult = await _cydevelFiscalService.PrintPaymentSlip(firstCheck)
						.ConfigureAwait(false);
					if (!printFirstCheckCopyResult.Success || printFirstCheckCopyResult.Value != PrintCheckResult.Ok)
					{
						ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs(
							_repeatCheckPrintingErrorTag,
							CommonResources.error_bank_check_printing,
							null,
							CommonResources.common_repeat,
							CommonResources.common_cancel,
							true));
						return;
					}

					switch (_userService.ApplicationSettings.SberbankSettings.WayToCutCheckCopy)
					{
						case SberbankWayToCutCheckCopy.None:
							printFirstCheckCopyResult =
								await _cydevelFiscalService.PrintPaymentSlip(secondCheck).ConfigureAwait(false);
							break;
						case SberbankWayToCutCheckCopy.Knife:
							await _cydevelFiscalService.CutCheck().ConfigureAwait(false);
							printFirstCheckCopyResult =
								await _cydevelFiscalService.PrintPaymentSlip(secondCheck).ConfigureAwait(false);
							break;
						case SberbankWayToCutCheckCopy.Delay:
							await Task.Delay(2500);
							printFirstCheckCopyResult =
								await _cydevelFiscalService.PrintPaymentSlip(secondCheck).ConfigureAwait(false);
							break;
					}

					if (!printFirstCheckCopyResult.Success)
					{
						ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs(
							_repeatCheckPrintingErrorTag,
							CommonResources.error_bank_check_printing,
							null,
							CommonResources.common_repeat,
							CommonResources.common_cancel,
							true));
					}

					break;
			}
		}

		/// <summary>
		/// Refunds the card part through the PilotNt terminal, printing slips the same way as a
		/// payment. A null transactionNumber is sent as an empty string. Success closes the window;
		/// failure shows the terminal's error and leaves the screen open.
		/// </summary>
		private async Task RefundWithSberbankTerminal(string transactionNumber = null)
		{
			ProgressBar = new ProgressBarInfo(CommonResources.common_loading, ProgressBarInfo.ProgressBarType.Dialog);

			var result = await _sberbankPaymentService.Refund((uint) (_trueSale.Payment.Cashless * 100), async s =>
			{
				switch (_userService.ApplicationSettings.SberbankSettings.PinpadChecksCount)
				{
					case SberbankPinpadChecksCount.One:
					{
						if (_userService.ApplicationSettings.SberbankSettings.PrintBankCheckCopy)
						{
							var printBankCheckCopyResult = await _cydevelFiscalService.PrintPaymentSlip(s)
								.ConfigureAwait(false);
							if (printBankCheckCopyResult.Success && printBankCheckCopyResult.Value == PrintCheckResult.Ok)
							{
								switch (_userService.ApplicationSettings.SberbankSettings.WayToCutCheckCopy)
								{
									case SberbankWayToCutCheckCopy.None:
										printBankCheckCopyResult =
											await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);
										break;
									case SberbankWayToCutCheckCopy.Knife:
										await _cydevelFiscalService.CutCheck().ConfigureAwait(false);
										printBankCheckCopyResult =
											await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);
										break;
									case SberbankWayToCutCheckCopy.Delay:
										await Task.Delay(2500);
										printBankCheckCopyResult =
											await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);
										break;
								}
							}

							return new PilotNt.CheckPrintingResult()
							{
								CheckPrintingSuccess = printBankCheckCopyResult.Success &&
														printBankCheckCopyResult.Value == PrintCheckResult.Ok,
								CheckPrintingData = printBankCheckCopyResult
							};
						}

						var printBankCheckResult =
							await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);

						return new PilotNt.CheckPrintingResult()
						{
							CheckPrintingSuccess = printBankCheckResult.Success &&
													printBankCheckResult.Value == PrintCheckResult.Ok,
							CheckPrintingData = printBankCheckResult
						};
					}
					case SberbankPinpadChecksCount.Two:
					{
						var firstCheck = s.Substring(0, s.Length/2);
						var secondCheck = s.Substring(s.Length/2, s.Length - s.Length/2 - 1);
						var printFirstCheckCopyResult =
							await _cydevelFiscalService.PrintPaymentSlip(firstCheck).ConfigureAwait(false);
						if (printFirstCheckCopyResult.Success &&
							printFirstCheckCopyResult.Value == PrintCheckResult.Ok)
						{
							switch (_userService.ApplicationSettings.SberbankSettings.WayToCutCheckCopy)
							{
								case SberbankWayToCutCheckCopy.None:
									printFirstCheckCopyResult =
										await _cydevelFiscalService.PrintPaymentSlip(secondCheck).ConfigureAwait(false);
									break;
								case SberbankWayToCutCheckCopy.Knife:
									await _cydevelFiscalService.CutCheck().ConfigureAwait(false);
									printFirstCheckCopyResult =
										await _cydevelFiscalService.PrintPaymentSlip(secondCheck).ConfigureAwait(false);
									break;
								case SberbankWayToCutCheckCopy.Delay:
									await Task.Delay(2500);
									printFirstCheckCopyResult =
										await _cydevelFiscalService.PrintPaymentSlip(secondCheck).ConfigureAwait(false);
									break;
							}
						}

						return new PilotNt.CheckPrintingResult()
						{
							CheckPrintingSuccess = printFirstCheckCopyResult.Success &&
													printFirstCheckCopyResult.Value == PrintCheckResult.Ok,
							CheckPrintingData = printFirstCheckCopyResult
						};
					}
					default:
						return new PilotNt.CheckPrintingResult()
						{
							CheckPrintingSuccess = false,
							CheckPrintingData = null
						};
				}
			}, transactionNumber ?? "");

			ProgressBar = null;

			if (result.Success)
			{
				WindowCloseRequested.OnNext(null);
			}
			else
			{
				ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs("cashlessOperationResult",
					result.ErrorMessage));
			}
		}

		/// <summary>
		/// Reloads the card, client and strategies in that order and stops at the first failure
		/// with an error dialog. The card's strategy must be among those returned. The rebuilt
		/// referral is then attached again, and any gift products its strategy lists are added.
		/// </summary>
		private async Task RefreshReferralData(ReferralSession session)
		{
			var getCardResult = await _referralService.GetReferralCard(session);
			if (getCardResult.Code != ReferralCode.Ok)
			{
				ConfirmDialogRequested.OnNext(
					new ConfirmDialogRequestedArgs(
						_referralErrorDialogTag,
						getCardResult.Message,
						cancelable: true));
				return;
			}

			var getClientResult = await _referralService.GetReferralClient(session);
			if (getClientResult.Code != ReferralCode.Ok)
			{
				ConfirmDialogRequested.OnNext(
					new ConfirmDialogRequestedArgs(
						_referralErrorDialogTag,
						getClientResult.Message,
						cancelable: true));
				return;
			}

			var getStrategiesResult = await _referralService.GetReferralCardStrategies();
			if (getStrategiesResult.Code != ReferralCode.Ok)
			{
				ConfirmDialogRequested.OnNext(
					new ConfirmDialogRequestedArgs(
						_referralErrorDialogTag,
						getStrategiesResult.Message,
						cancelable: true));
				return;
			}

			if (getStrategiesResult.Response.FirstOrDefault(t => t.Id == getCardResult.Response.CardStrategyId) == null)
			{
				ConfirmDialogRequested.OnNext(
					new ConfirmDialogRequestedArgs(
						_referralErrorDialogTag,
						getCardResult.Message,
						cancelable: true));
				return;
			}

			var referral = new Features.Sale.Domain.Referral(
				session,
				getCardResult.Response,
				getStrategiesResult.Response,
				getClientResult.Response);

			await _currentSaleService.SetBonusCardForSale(_trueSale, referral);

			if ((referral.CardStrategy.GiftProductsIds?.Length ?? 0) > 0)
			{
				await _currentSaleService.SetBonusCardGiftProducts(_trueSale, referral);
			}
		}

		/// <summary>
		/// Raised by CurrentSaleServiceOnCurrentSaleChanged for deferred sales; in deferred mode
		/// the SaleItems proxy listens to it.
		/// </summary>
		public event NotifyCollectionChangedEventHandler DeferredSaleItemsCollectionChanged;

		/// <summary>
		/// DetachCard removes the expired card. AddCard removes it and opens the picker so a fresh
		/// card can be attached. Cancel keeps the sale as it is, and other values throw.
		/// </summary>
		public async void ReferralSessionExpiredSelectionResult(RefferalCardExpiredSelection selectedVariant)
		{
			switch (selectedVariant)
			{
				case RefferalCardExpiredSelection.DetachCard:
					await _currentSaleService.SetBonusCardForSale(_trueSale, null);
					break;
				case RefferalCardExpiredSelection.AddCard:
					await _currentSaleService.SetBonusCardForSale(_trueSale, null);
					SelectBonusCardTypeDialogRequested.OnNext(ReferralDialogOpenedFrom.FullSale);
					break;
				case RefferalCardExpiredSelection.Cancel:
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(selectedVariant), selectedVariant, null);
			}
		}

		/// <summary>
		/// Clears the latch set by AddBonusCardCommand or ShowBonusCardInfoCommand. Removal
		/// detaches the card and refreshes the contact prefill. An edited referral replaces the
		/// card and adds gift products when its strategy lists any. A null edit changes nothing.
		/// </summary>
		public async Task ReferralCardInfoRequestResult(bool removeButtonClicked, Features.Sale.Domain.Referral editedReferral)
		{
			Inactive = false;
			if (removeButtonClicked)
			{
				await _currentSaleService.SetBonusCardForSale(_trueSale, null);
				SetReferralOwnerToElectronicCheck();
				return;
			}

			if (editedReferral != null)
			{
				await _currentSaleService.SetBonusCardForSale(_trueSale, editedReferral)
					.ConfigureAwait(false);

				if ((editedReferral.CardStrategy?.GiftProductsIds?.Length ?? 0) > 0)
				{
					await _currentSaleService.SetBonusCardGiftProducts(_trueSale, editedReferral);
				}
				SetReferralOwnerToElectronicCheck();
			}
		}

		/// <summary>
		/// The view asks for a phone number and returns a referral through
		/// ReferralGetCardByPhoneResultCommand, which clears the latch.
		/// </summary>
		public void ReferralGetCardByPhoneCommand()
		{
			if (Inactive)
				return;

			Inactive = true;
			ReferralGetCardByPhoneRequest.OnNext(null);
		}

		/// <summary>
		/// A cancelled result returns before result is used, so result may be null then. After the
		/// ConfigureAwait(false) await, the remaining steps may run off the UI thread.
		/// </summary>
		public async Task ReferralGetCardByPhoneResultCommand(bool cancelled, Features.Sale.Domain.Referral result)
		{
			Inactive = false;

			if (cancelled)
				return;

			await _currentSaleService.SetBonusCardForSale(_trueSale, result)
				.ConfigureAwait(false);

			if ((result.CardStrategy?.GiftProductsIds?.Length ?? 0) > 0)
			{
				await _currentSaleService.SetBonusCardGiftProducts(_trueSale, result);
			}
			SetReferralOwnerToElectronicCheck();
		}

		/// <summary>
		/// A null number tells the view to prompt for one. Barcode scans send the scanned value
		/// through the same request, and both paths end in ReferralGetCardByNumberResultCommand.
		/// </summary>
		public void ReferralGetCardByNumberCommand()
		{
			if (Inactive)
				return;

			Inactive = true;
			ReferralGetCardByNumberRequest?.OnNext(null);
		}

		/// <summary>
		/// Same attach sequence as the phone lookup: set the card, add gift products when the
		/// strategy lists any, then prefill the electronic-check contact.
		/// </summary>
		public async Task ReferralGetCardByNumberResultCommand(bool cancelled, Features.Sale.Domain.Referral result)
		{
			Inactive = false;

			if (cancelled)
				return;

			await _currentSaleService.SetBonusCardForSale(_trueSale, result)
				.ConfigureAwait(false);

			if ((result.CardStrategy?.GiftProductsIds?.Length ?? 0) > 0)
			{
				await _currentSaleService.SetBonusCardGiftProducts(_trueSale, result)
					.ConfigureAwait(false);
			}
			SetReferralOwnerToElectronicCheck();
		}

		/// <summary>
		/// Opens the flow for issuing a new card; ReferralIssueCardResultCommand attaches the
		/// issued card and clears the latch.
		/// </summary>
		public void ReferralIssueCardCommand()
		{
			if (Inactive)
				return;

			Inactive = true;
			ReferralIssueCardRequest.OnNext(null);
		}

		public async Task ReferralIssueCardResultCommand(bool cancelled, Features.Sale.Domain.Referral result)
		{
			Inactive = false;

			if (cancelled)
				return;

			await _currentSaleService.SetBonusCardForSale(_trueSale, result)
				.ConfigureAwait(false);

			if ((result.CardStrategy?.GiftProductsIds?.Length ?? 0) > 0)
			{
				await _currentSaleService.SetBonusCardGiftProducts(_trueSale, result);
			}
			SetReferralOwnerToElectronicCheck();
		}

		/// <summary>
		/// Asks the view to check camera permission synchronously. With permission the scanner
		/// opens; without it a permission dialog is shown. The latch is released in both cases,
		/// because the scan result arrives separately.
		/// </summary>
		public void ReferralScanCardCommand()
		{
			if (Inactive)
				return;

			Inactive = true;

			var result = new CheckPermissionRequestedResult();

			CheckPermissionRequested?.OnNext(result);

			if (result.PermissionGranted)
			{
				ReferralScanCardRequest.OnNext(null);
				Inactive = false;
				return;
			}

			ShowCameraPermissionDialogRequested.OnNext(null);
			Inactive = false;
		}

		/// <summary>
		/// An empty number, including a cancelled scan, ends here. Otherwise the number goes to the
		/// card-by-number lookup.
		/// </summary>
		public void ReferralScanCardResultCommand(bool cancelled, string cardNumber)
		{
			Inactive = false;

			if (!string.IsNullOrEmpty(cardNumber))
				ReferralGetCardByNumberRequest?.OnNext(cardNumber);
		}

		/// <summary>
		/// The progress bar's action button (cancel) hides the bar and frees the screen; the
		/// terminal operation itself is not cancelled here.
		/// </summary>
		public void ProgressBarActionButtonClickCommand()
		{
			Inactive = false;
			ProgressBar = null;
		}
		/// <summary>
		/// Public field, so every change is followed by a manual OnPropertyChanged. It is set after
		/// a failed print or an expired shift when a terminal took a card part, and cleared on
		/// success or on any sale change.
		/// </summary>
		public bool CashlessRefundVisible;
		private string _sberbankCheck;
		/// <summary>
		/// Slip text from the last Ucs callback, cleared before each new Ucs payment.
		/// </summary>
		private string _ucsCheck;

		/// <summary>
		/// Demo mode fakes an Ok result, which registers the sale. In print-on-request mode the
		/// first call asks the question and returns, and the answer re-enters with needPrint set.
		/// Evotor devices print through the Evotor service, and others through the fiscal service
		/// with the cash amount. The outcome goes to PrintFiscalCheckRequestCompleted.
		/// </summary>
		private async Task PrintSaleCheck(bool? needPrint = default(bool?))
		{
			if (_accountContext.IsDemoMode)
			{
				PrintFiscalCheckRequestCompleted(
					new Result<PrintCheckResult>(PrintCheckResult.Ok, true));
				return;
			}

			bool withPrint = true;
			if (_userService.IsPrintingByRequest())
			{
				if (!needPrint.HasValue)
				{
					ConfirmDialogRequested.OnNext(
						new ConfirmDialogRequestedArgs(
							_printReceiptDialogTag,
							CommonResources.need_print_receipt,
							null,
							CommonResources.need_print_receipt_yes,
							CommonResources.need_print_receipt_no,
							true));
					Inactive = false;
					return;
				}
				else
				{
					withPrint = needPrint.Value;
				}
			}
			_logger.Log($"FiscalCheck printing started");

			ProgressBar = new ProgressBarInfo(FiscalResources.CheckPrinting, ProgressBarInfo.ProgressBarType.Dialog);
			var sale = _trueSale;
			var result =
				_appDeviceService.DeviceType == DeviceType.Evotor
					? await _evotorService.PrintSaleOnEvotor(sale)
					: await _cydevelFiscalService.PrintSaleCheck(
						sale,
						PaymentMode == PaymentMode.CashOnly && !ToZeroPaymentButtonVisible ? ParseMoneyField(CashOnlyCash) : sale.Payment.Cash, withPrint);
			ProgressBar = null;

			// The sale id is reported before registration; RegisterCurrentSale runs inside
			// PrintFiscalCheckRequestCompleted afterwards.
			if (result.Success && result.Value == PrintCheckResult.Ok)
				SaveLastPrintedSaleIdRequested.OnNext(_trueSale.Id);
			
			PrintFiscalCheckRequestCompleted(result);			
		}

		/// <summary>
		/// Completion goes through the service. Its SaleChanged with IsCompleted shows the toast
		/// and closes the window.
		/// </summary>
		private void RegisterCurrentSale() => _currentSaleService.RegisterSale(_trueSale);

		/// <summary>
		/// On failure it tries to cancel the open fiscal check, except for one specific
		/// connection-error message. It shows the refund button when a terminal took a card part,
		/// then offers a repeat. Ok registers the sale. OverSession asks to close the shift. Any
		/// other value throws.
		/// </summary>
		private void PrintFiscalCheckRequestCompleted(Result<PrintCheckResult> fiscalResult)
		{
			_logger.Log("FiscalCheck printing resulted");
			if (fiscalResult.Success == false)
			{
				_logger.Log("FiscalCheck printing result NOT SUCCESS");
				_logger.Log("FiscalCheck printing ERROR: "+fiscalResult.Error);
				_logger.Log("FiscalCheck printing try CANCEL CHECK");
				if (fiscalResult.Error != "Нет связи с ВИКИ")
				{
					var cancelResult = _cydevelFiscalService.CancelCheck();
					_logger.Log(cancelResult.Result.Success ?
						"FiscalCheck printing CANCEL CHECK SUCCESS"
						: "FiscalCheck printing CANCEL CHECK ERROR: " + cancelResult.Result.Error);
					if (_trueSale.Payment.Cashless > 0)
					{
						if (_userService.ApplicationSettings.SberbankPaymentOn || _userService.ApplicationSettings.UcsPaymentOn)
						{
							CashlessRefundVisible = true;
							OnPropertyChanged(nameof(CashlessRefundVisible));
						}
					}
				}

				ConfirmDialogRequested.OnNext(
					new ConfirmDialogRequestedArgs(
						_fiscalPrintCheckErrorDialog,
						string.Format(FiscalResources.CheckPrintingError, fiscalResult.Error),
						null,
						CommonResources.common_repeat,
						CommonResources.common_cancel,
						true));
				Inactive = false;
			}
			else
			{
				switch (fiscalResult.Value)
				{
					case PrintCheckResult.Ok:
						_logger.Log("FiscalCheck printing result SUCCESS");
						CashlessRefundVisible = false;
						OnPropertyChanged(nameof(CashlessRefundVisible));
						RegisterCurrentSale();
						break;

					case PrintCheckResult.OverSession:
						if (_trueSale.Payment.Cashless > 0)
						{
							if (_userService.ApplicationSettings.SberbankPaymentOn || _userService.ApplicationSettings.UcsPaymentOn)
							{
								CashlessRefundVisible = true;
								OnPropertyChanged(nameof(CashlessRefundVisible));
							}
						}
						_logger.Log("FiscalCheck printing result OVERSESSION");
						ConfirmDialogRequested.OnNext(
							new ConfirmDialogRequestedArgs(
								_fiscalOverSessionDialogTag,
								FiscalResources.OverSessionDialogText,
								null,
								CommonResources.common_yes_yes,
								CommonResources.common_no_no,
								true));
						Inactive = false;
						break;

					default:
						throw new ArgumentOutOfRangeException("unknown PrintCheckResult");
				}
			}
		}

		/// <summary>
		/// A card part goes back through the PilotNt terminal when that terminal is on. With only
		/// the Ucs terminal, the cashier is directed to the separate refund screen. Otherwise a
		/// message says the check has no card payment or acquiring is off.
		/// </summary>
		public async void CashlessRefundClicked()
		{
			if (_userService.ApplicationSettings.SberbankPaymentOn && _trueSale.Payment.Cashless > 0)
			{
				await RefundWithSberbankTerminal();
			}
			else if (_userService.ApplicationSettings.UcsPaymentOn && _trueSale.Payment.Cashless > 0)
			{
				ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs("CashlessRefundClicked", "Оформите возврат на экране \"Оформить возврат\""));

			}
			else
			{
				ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs("CashlessRefundClicked", "Нет безналичной оплаты в чеке (или не включен эквайринг)"));
			}
		}

		/// <summary>
		/// Carried in the Result that the view passes to OpenEvotorSaleRequestResult; that method
		/// reads only Failure and Error, not these values.
		/// </summary>
		public sealed class EvotorSaleResult
		{
			public EvotorSaleResult(PaymentType payment, decimal paymentSumm)
			{
				Payment = payment;
				PaymentSumm = paymentSumm;
			}

			public PaymentType Payment { get; }

			public decimal PaymentSumm { get; }

			/// <summary>
			/// Explicit values 0 and 1; changing them would change the numbers any mapping of these
			/// members relies on.
			/// </summary>
			public enum PaymentType
			{
				Cash = 0,
				Cashless = 1
			}
		}
	}
}
