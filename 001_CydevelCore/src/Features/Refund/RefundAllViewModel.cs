/*
 * Drives a screen that refunds everything still unrefunded on one sale. It shows the sale's paid
 * and refunded totals, lets the cashier split the refund between cash and cashless, and then runs
 * the refund. The refund button first validates the e-receipt contact. It then either goes to a
 * card terminal (Sberbank or UCS), whose slip is printed through a callback, or asks the cashier
 * to confirm a plain registration. Every successful path ends in CydevelRefundImpl, which prints
 * the fiscal refund check when needed and sends the refund through IRefundService. The view is
 * reached only through the ViewRequest streams, and dialog answers come back through
 * ConfirmDialogResultCommand keyed by tag; InitNew or InitRestore must run before any property is
 * read, since nearly all of them dereference _sale or _refund.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using MethodBoundaryAspect.Fody.Attributes;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.AccountDatabase.Entities.Logic;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Features.Sale.ViewModels;
using Cydevel.Core.Features.Sale.ViewModels.SaleView;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Newtonsoft.Json;
using PilotNt;
using Ucs;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.User;

namespace Cydevel.Core.Features.Refund
{
    /// <summary>
    /// One instance serves one refund of one sale. Init sets _sale and _refund, and the commands
    /// below then change the refund in place until a successful send closes the screen with the
    /// updated sale.
    /// </summary>
    public sealed class RefundAllViewModel : NotifyObject
    {
        #region Constants

        private readonly ISberbankPaymentService _sberbankPaymentService;
        private readonly IGlobalAlertDialogService _globalAlertDialogService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IAppDeviceService _appDeviceService;
        private readonly IPhoneNumberService _phoneNumberService;
        private readonly ILogger _logger;

        /// <summary>
        /// Dialog tags. Each dialog raised through ConfirmDialogRequested carries one, the view
        /// hands it back to ConfirmDialogResultCommand, and that switch picks the follow-up action
        /// by it. A tag raised without a matching case in that switch produces a dialog whose
        /// answer does nothing.
        /// </summary>
        private const string _cydevelRefundConfirmDialogTag = "_cydevelRefundConfirmDialogTag";
        private const string _transactionRefundConfirmDialogTag = "_transactionRefundConfirmDialogTag";
        private const string _fiscalOverSessionDialodTag = "_fiscalOverSessionDialodTag";
        private const string _fiscalErrorDialogTag = "_fiscalErrorDialogTag";
        private const string _getRefundErrorDialogTag = "_getRefundErrorDialogTag";
        private const string _bankCheckPrintingErrorTag = "_bankCheckPrintingErrorTag";
        private const string _repeatCheckPrintingErrorTag = "_repeatCheckPrintingErrorTag";
        private const string _ucsBankCheckPrintingErrorTag = "_ucsBankCheckPrintingErrorTag";
        private const string _repeatUcsCheckPrintingErrorTag = "_repeatUcsCheckPrintingErrorTag";
        private const string _reportZDialogTag = "_reportZDialogTag";
        private const string _printReceiptDialogTag = "_printReceiptDialogTag";
        #endregion

        #region Services

        private readonly IRefundService _refundService;
        private readonly ICydevelFiscalService _cydevelFiscalService;
        private readonly IUserService _userService;
        private readonly IPriceList _priceList;

        #endregion

        #region Fields

        /// <summary>
        /// Short notices shown by the view: an invalid phone or email, and a registered refund.
        /// </summary>
        public ViewRequest<ToastRequestedArgs> ToastRequested { get; } =
            new ViewRequest<ToastRequestedArgs>();

        /// <summary>
        /// Asks the view to close the screen. On success the payload is the updated sale returned
        /// by SendRefundAll; it is null when the screen closes without a finished refund, as on the
        /// close button, a department change or an error caught by OnSafeInvokeException.
        /// </summary>
        public ViewRequest<Maybe<StatisticSale>> WindowCloseRequested { get; } =
            new ViewRequest<Maybe<StatisticSale>>();

        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequested { get; } =
            new ViewRequest<ConfirmDialogRequestedArgs>();

        /// <summary>
        /// Raised when the sale has no stored Sberbank transaction number; the number the view
        /// collects comes back through TransactionNumberEnteredCommand.
        /// </summary>
        public ViewRequest EnterTransactionNumberRequested { get; } = new ViewRequest();

        /// <summary>
        /// UCS counterpart of EnterTransactionNumberRequested; the answer comes back through
        /// UcsTransactionNumberEnteredCommand.
        /// </summary>
        public ViewRequest EnterUcsTransactionNumberRequested { get; } = new ViewRequest();

        /// <summary>
        /// Raised only when both terminals are enabled and the refund has a cashless part; the
        /// cashier's choice returns through AcquiringSelectedCommand.
        /// </summary>
        public ViewRequest SelectAcquiringTypeRequested { get; } = new ViewRequest();

        private StatisticSale _sale;
        /// <summary>
        /// Refund draft. The cash and cashless setters change it through IRefundService,
        /// CydevelRefundImpl sends it, and SaveStateCommand serializes only this object.
        /// </summary>
        private Api.Cydevel.Data.Refund _refund;
        private Maybe<ProgressBarInfo> _progressBar;
        /// <summary>
        /// Starts true, so the fiscal refund check is printed unless the cashier answers the
        /// print-on-request question from StartCommand with anything but Confirm. It is passed to
        /// PrintRefundCheck as the print flag.
        /// </summary>
        private bool _needPrintRefundReceipt = true;
        /// <summary>
        /// While true, the refund button ignores clicks. LeftButtonClickCommand sets it; SetRefund
        /// and CydevelRefundWithDialog clear it.
        /// </summary>
        private bool _inactive;
        private bool _electronicCheckEnabled;
        private string _phoneError;
        private string _emailError;
        /// <summary>
        /// Last slip text received from the Sberbank terminal callback. It is kept so that
        /// TryPrintCheck and RepeatBankCheckPrinting can reprint it without contacting the terminal
        /// again. It is reset to empty before each terminal refund, so empty means that no slip
        /// arrived.
        /// </summary>
        private string _bankCheck;
        /// <summary>
        /// Same role as _bankCheck for the UCS terminal, read by TryPrintUcsCheck and
        /// RepeatUcsBankCheckPrinting.
        /// </summary>
        private string _ucsBankCheck;
        /// <summary>
        /// Resolved on first access to Value, which only RefundWithUcsTerminal makes, so the UCS
        /// service is not created when the screen never uses that terminal.
        /// </summary>
        private Lazy<Ucs.IUcsService> _ucsService;
        private readonly AccountContext _accountContext;

        #endregion

        public RefundAllViewModel(
            IRefundService refundService,
            ICydevelFiscalService cydevelFiscalService,
            IUserService userService,
            IPriceList priceList,
            IPhoneNumberService phoneNumberService,
            IAppDeviceService appDeviceService,
			ISberbankPaymentService sberbankPaymentService,
            IGlobalAlertDialogService globalAlertDialogService,
            IAnalyticsService analyticsService,
            Lazy<IUcsService> ucsService,
            AccountContext accountContext,
            ILogger logger)
        {
            // Every dependency is required: a null argument fails here with its own name instead
            // of failing later at first use.
            _sberbankPaymentService = sberbankPaymentService ?? throw new ArgumentNullException(nameof(sberbankPaymentService));
            _globalAlertDialogService = globalAlertDialogService ?? throw new ArgumentNullException(nameof(globalAlertDialogService));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _ucsService = ucsService ?? throw new ArgumentNullException(nameof(ucsService));
            _accountContext = accountContext ?? throw new ArgumentNullException(nameof(accountContext));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _appDeviceService = appDeviceService ?? throw new ArgumentNullException(nameof(appDeviceService));
            _refundService = refundService ?? throw new ArgumentNullException(nameof(refundService));
            _cydevelFiscalService = cydevelFiscalService ?? throw new ArgumentNullException(nameof(cydevelFiscalService));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _priceList = priceList ?? throw new ArgumentNullException(nameof(priceList));
            _phoneNumberService = phoneNumberService ?? throw new ArgumentNullException(nameof(phoneNumberService));
        }

        /// <summary>
        /// Receives the failed call's exception through MethodExecutionArgs. The exception is
        /// reported to analytics and shown in the global alert. Anything either of those throws is
        /// swallowed, so the finally block still sends the close request with no sale.
        /// </summary>
        public void OnSafeInvokeException(MethodExecutionArgs args)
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
                WindowCloseRequested.OnNext(null);
            }
        }

        /// <summary>
        /// Starts a fresh refund screen with a refund draft built elsewhere.
        /// </summary>
        public void InitNew(StatisticSale sale, Api.Cydevel.Data.Refund refund)
        {
            Init(sale, refund);
        }

        /// <summary>
        /// prevState is the JSON written by SaveStateCommand. The sale is passed separately because
        /// only the refund is saved. The JSON text null deserializes to a null refund, so Init
        /// throws ArgumentNullException.
        /// </summary>
        public void InitRestore(StatisticSale sale, string prevState)
        {
            Init(sale, JsonConvert.DeserializeObject<Api.Cydevel.Data.Refund>(prevState));
        }

        private void Init(StatisticSale sale, Api.Cydevel.Data.Refund refund)
        {
            // The refund is checked before the sale, so when both are null the reported parameter
            // is refund.
            if (refund == null) throw new ArgumentNullException(nameof(refund));
            
            
            _sale = sale ?? throw new ArgumentNullException(nameof(sale));
            // SetRefund runs before the visibility flags are set, so the amount bindings already
            // read the new refund when the boxes appear.
            SetRefund(refund);
            // Chooses which entry boxes are shown. A sale paid partly by another payment type (for
            // example PaymentOther = 250) shows only the additional-refund box and hides cash and
            // cashless entry. A sale with PaymentOther = 0 shows cash and cashless entry and hides
            // the additional box.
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
        

        #region Properties

        public string BonusRefund
        {
            // Display only: bonus has no setter here, and it is not part of the total in Title.
            get { return _refund.Payment.Bonus.GetFormatPrice(true); }
        }

        /// <summary>
        /// Text bound to the cash entry. The getter formats with GetFormatPrice(true).
        /// </summary>
        public string CashRefund
        {
            get { return _refund.Payment.Cash.GetFormatPrice(true); }
            set
            {
                // Empty text means 0. Otherwise decimal.Parse uses the current culture, so the
                // culture decides the decimal separator, and text that is not a number throws
                // FormatException.
                var sum = string.IsNullOrEmpty(value) ? 0 : decimal.Parse(value);
                // The service receives the whole refund. Both amounts are raised afterwards, so
                // the view rereads the cash and the cashless figures from _refund after the call.
                _refundService.SetCashRefund(_refund, sum);
                OnPropertyChanged(nameof(CashRefund));
                OnPropertyChanged(nameof(CashlessRefund));
            }
        }

        public string AdditionalRefund
        {
            get { return _refund.Payment.Other.GetFormatPrice(true); }
        }

        /// <summary>
        /// Mirror of CashRefund for the cashless part, with the same parsing rules and the same
        /// pair of change notifications.
        /// </summary>
        public string CashlessRefund
        {
            get { return _refund.Payment.Cashless.GetFormatPrice(true); }
            set
            {
                var sum = string.IsNullOrEmpty(value) ? 0 : decimal.Parse(value);
                _refundService.SetCashlessRefund(_refund, sum);
                OnPropertyChanged(nameof(CashlessRefund));
                OnPropertyChanged(nameof(CashRefund));
            }
        }
        
        private bool _additionalRefundVisible;
        public bool AdditionalRefundVisible
        {
            get => _additionalRefundVisible;
            set => Set(ref _additionalRefundVisible, value);
        }

        private bool _cashRefundVisible;
        public bool CashRefundVisible
        {
            get => _cashRefundVisible;
            set => Set(ref _cashRefundVisible, value);
        }

        private bool _cashlessRefundVisible;
        public bool CashlessRefundVisible
        {
            get => _cashlessRefundVisible;
            set => Set(ref _cashlessRefundVisible, value);
        }
        /// <summary>
        /// Name of the refund's other payment type followed by a colon. The two Sale*Title
        /// properties below build the same text from the sale's payment type and the sale's refund
        /// type.
        /// </summary>
        public string AdditionalPaymentBoxTitle => _refund.Payment.OtherPaymentType.GetOtherPaymentTypeName() + ":";

        public string SaleAdditionalPaymentTitle => _sale.PaymentOtherPaymentType.GetOtherPaymentTypeName() + ":";
        public string SaleAdditionalRefundTitle => _sale.RefundOtherPaymentType.GetOtherPaymentTypeName() + ":";

        /// <summary>
        /// Heading with the refund total, for example cash 100 + cashless 50 + other 30 gives 180
        /// with the tenant's currency symbol. Bonus is left out of the sum.
        /// </summary>
        public string Title => FromAndroidResources.show_refund_item_summ_for_refund + ": " + GetTotalRefund();

        /// <summary>
        /// The bonus row is hidden only when bonus is exactly zero.
        /// </summary>
        public bool BonusRefundLayoutVisible => _refund.Payment.Bonus != 0;

        public bool SalePaymentBoxVisible
        {
            // Amounts above 0.00001 count as present, so zero, or a residue below that, hides the
            // box. For example 0 hides it and 0.01 shows it. The other Sale*BoxVisible flags apply
            // the same threshold to their own amount.
            get { return _sale.GetItemsTotalPrice() > 0.00001m; }
        }

        public bool SaleCashPaymentBoxVisible
        {
            get { return _sale.PaymentCash > 0.00001m; }
        }

        public bool SaleCashlessPaymentBoxVisible
        {
            get { return _sale.PaymentCashless > 0.00001m; }
        }

        public bool SaleAdditionalPaymentBoxVisible
        {
            get { return _sale.PaymentOther > 0.00001m; }
        }

        public bool SaleBonusPaymentBoxVisible
        {
            // The bonus payment box is always hidden, whatever PaymentBonus holds.
            get { return false; }
        }

        public bool SaleRefundBoxVisible
        {
            get { return _sale.GetRefundsPrice() > 0.00001m; }
        }

        public bool SaleCashRefundBoxVisible
        {
            get { return _sale.RefundCash > 0.00001m; }
        }

        public bool SaleCashlessRefundBoxVisible
        {
            get { return _sale.RefundCashless > 0.00001m; }
        }

        public bool SaleAdditionalRefundBoxVisible
        {
            get { return _sale.RefundOther > 0.00001m; }
        }

        public bool SoftKeyboardOn => _userService.ApplicationSettings.SoftKeyboardOn;

        /// <summary>
        /// Each Sale* amount below is formatted with the currency symbol of the current partner
        /// tenant, read again on every access.
        /// </summary>
        public string SaleTotalPayment =>
            _sale.GetItemsTotalPrice().GetFormatPriceWithCurrency(_priceList.PartnerService.Tenant.GetCurrencySymbol());

        public string SaleCashPayment =>
            _sale.PaymentCash.GetFormatPriceWithCurrency(_priceList.PartnerService.Tenant.GetCurrencySymbol());

        public string SaleCashlessPayment =>
            _sale.PaymentCashless.GetFormatPriceWithCurrency(_priceList.PartnerService.Tenant.GetCurrencySymbol());

        public string SaleBonusPayment =>
            _sale.PaymentBonus.GetFormatPriceWithCurrency(_priceList.PartnerService.Tenant.GetCurrencySymbol());

        public string SaleAdditionalPayment =>
            _sale.PaymentOther.GetFormatPriceWithCurrency(_priceList.PartnerService.Tenant.GetCurrencySymbol());

        public string SaleTotalRefund =>
            _sale.GetRefundsPrice().GetFormatPriceWithCurrency(_priceList.PartnerService.Tenant.GetCurrencySymbol());

        public string SaleCashRefund =>
            _sale.RefundCash.GetFormatPriceWithCurrency(_priceList.PartnerService.Tenant.GetCurrencySymbol());

        public string SaleCashlessRefund =>
            _sale.RefundCashless.GetFormatPriceWithCurrency(_priceList.PartnerService.Tenant.GetCurrencySymbol());

        public string SaleAdditionalRefund =>
            _sale.RefundOther.GetFormatPriceWithCurrency(_priceList.PartnerService.Tenant.GetCurrencySymbol());

        public string LeftButtonTitle => FromAndroidResources.sale_close_button;

        public string RightButtonTitle => CommonResources.refund_check;

        /// <summary>
        /// Null hides the progress dialog. Each long operation sets it when it starts and clears it
        /// on every exit path it has.
        /// </summary>
        public Maybe<ProgressBarInfo> ProgressBar
        {
            get { return _progressBar; }
            private set { Set(ref _progressBar, value); }
        }

        public bool Inactive
        {
            get { return _inactive; }
            private set { Set(ref _inactive, value); }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Subscribes to department changes, so switching department closes the screen. In
        /// print-on-request mode it also asks at once whether to print the refund receipt, and the
        /// answer sets _needPrintRefundReceipt. Each call must be paired with StopCommand, or the
        /// user service keeps a handler that references this instance.
        /// </summary>
        public void StartCommand()
        {
            _userService.CurrentDepartmentChanged += UserServiceOnCurrentDepartmentChanged;
            if (_userService.IsPrintingByRequest())
            {
                ConfirmDialogRequested.OnNext(
                    new ConfirmDialogRequestedArgs(_printReceiptDialogTag,
                        CommonResources.need_print_receipt,
                        confirmText: CommonResources.need_print_receipt_yes,
                        cancelText: CommonResources.need_print_receipt_no));
            }
        }

        /// <summary>
        /// Removes the handler added by StartCommand; calling it without a matching start has no
        /// effect on other handlers.
        /// </summary>
        public void StopCommand()
        {
            _userService.CurrentDepartmentChanged -= UserServiceOnCurrentDepartmentChanged;
        }

        /// <summary>
        /// Serializes only _refund, which InitRestore reads back. The customer's email or phone is
        /// stored on the sale, so it is not part of this state.
        /// </summary>
        public void SaveStateCommand([NotNull] Action<string> saveStateDelegate)
        {
            saveStateDelegate.Invoke(JsonConvert.SerializeObject(_refund));
        }

        public string ElectronCheckTitle =>
            ElectronicCheckEnabled ? CommonResources.EnterEmailOrPhone : CommonResources.ElectronicCheck;

        public string ElectronCheckHint => CommonResources.EmailOrPhone;

        /// <summary>
        /// The e-receipt entry is shown only when fiscal printing is on and the refund's other
        /// payment type is none of the six types listed. CydevelRefundImpl skips fiscal printing
        /// for the same six types, so the two lists have to change together.
        /// </summary>
        public bool ElectronicCheckVisible =>
            _cydevelFiscalService.CheckPrintingEnabled
            && _refund.Payment.OtherPaymentType != OtherPaymentType.DeliveryClub
            && _refund.Payment.OtherPaymentType != OtherPaymentType.YandexEda
            && _refund.Payment.OtherPaymentType != OtherPaymentType.OkoloCheremushki
            && _refund.Payment.OtherPaymentType != OtherPaymentType.DD
            && _refund.Payment.OtherPaymentType != OtherPaymentType.Foodport
            && _refund.Payment.OtherPaymentType != OtherPaymentType.Megamarket;

        /// <summary>
        /// An equal value raises nothing. A change also raises ElectronCheckTitle, whose text
        /// depends on this flag.
        /// </summary>
        public bool ElectronicCheckEnabled
        {
            get => _electronicCheckEnabled;
            set
            {
                if (_electronicCheckEnabled == value) return;
                _electronicCheckEnabled = value;
                OnPropertyChanged(nameof(ElectronicCheckEnabled));
                OnPropertyChanged(nameof(ElectronCheckTitle));
            }
        }

        /// <summary>
        /// Clears both errors on every edit, so a shown error disappears as soon as the user types.
        /// </summary>
        public void ElectronicCheckEmailOrPhoneTextChangedCommand()
        {
            EmailError = PhoneError = null;
        }

        /// <summary>
        /// Reads and writes the sale object passed to Init, not the refund.
        /// </summary>
        public string ElectronicCheckEmailOrPhone
        {
            get => _sale.CustomerEmailOrPhone;
            set => _sale.CustomerEmailOrPhone = value;
        }

        /// <summary>
        /// Empty text counts as valid. A valid number is rewritten in place into the service's
        /// formatted form. An invalid one sets PhoneError and shows a toast.
        /// </summary>
        private bool ValidatePhone()
        {
            var valid = string.IsNullOrEmpty(ElectronicCheckEmailOrPhone) ||
                        _phoneNumberService.IsPhoneValid(ElectronicCheckEmailOrPhone);
            PhoneError = valid ? null : ReferralResources.InvalidPhone;
            if (!valid)
                ToastRequested.OnNext(new ToastRequestedArgs(ReferralResources.InvalidPhone));
            else
            {
                ElectronicCheckEmailOrPhone = _phoneNumberService.FormatPhoneNumber(ElectronicCheckEmailOrPhone);
            }

            return valid;
        }

        /// <summary>
        /// Same rule as ValidatePhone, checked by EmailValidator, but a valid address is kept
        /// exactly as typed.
        /// </summary>
        private bool ValidateEmail()
        {
            var valid = string.IsNullOrEmpty(ElectronicCheckEmailOrPhone) ||
                        EmailValidator.IsValidEMail(ElectronicCheckEmailOrPhone);
            EmailError = valid ? null : ReferralResources.InvalidEmail;
            if (!valid)
                ToastRequested.OnNext(new ToastRequestedArgs(ReferralResources.InvalidEmail));

            return valid;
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
        /// Moves the whole cash + cashless sum into cash: with cash 300 and cashless 200 it calls
        /// SetCashRefund with 500. Other and bonus parts are not included.
        /// </summary>
        public void SetFullCashRefundCommand()
        {
            _refundService.SetCashRefund(_refund, _refund.Payment.Cash + _refund.Payment.Cashless);
            OnPropertyChanged(nameof(CashRefund));
            OnPropertyChanged(nameof(CashlessRefund));
        }

        /// <summary>
        /// Cashless mirror of SetFullCashRefundCommand: with cash 300 and cashless 200 it calls
        /// SetCashlessRefund with 500.
        /// </summary>
        public void SetFullCashlessRefundCommand()
        {
            _refundService.SetCashlessRefund(_refund, _refund.Payment.Cash + _refund.Payment.Cashless);
            OnPropertyChanged(nameof(CashRefund));
            OnPropertyChanged(nameof(CashlessRefund));
        }

        /// <summary>
        /// The checks run in this order: e-receipt contact, demo mode, terminals, then excisable
        /// and marked items. When the refund has a cashless part and a terminal is enabled, the
        /// terminal path runs and the item checks further down are not reached.
        /// </summary>
        public async Task RightButtonClickCommandAsync()
        {
            if (Inactive)
                return;

            if (ElectronicCheckEnabled && !string.IsNullOrWhiteSpace(ElectronicCheckEmailOrPhone))
            {
                // A contact containing @ is checked as an email, anything else as a phone number.
                // For example, name@host goes to ValidateEmail and a string of digits goes to
                // ValidatePhone. A failed check stops the button here.
                if (ElectronicCheckEmailOrPhone.Contains("@") ? !ValidateEmail() : !ValidatePhone())
                {
                    Inactive = false;
                    return;
                }
            }

            // Demo mode goes straight to the confirmation question and skips the terminals and
            // item checks. CydevelRefundImpl then skips the fiscal check too.
            if(_accountContext.IsDemoMode)
            {
                CydevelRefundWithDialog();
                return;
            }

            // With both terminals on, the cashier picks one. This branch comes first, so it takes
            // priority over the single-terminal branches.
            if (_userService.ApplicationSettings.SberbankPaymentOn && _refund.Payment.Cashless != 0 &&
                _userService.ApplicationSettings.UcsPaymentOn)
            {
                SelectAcquiringTypeRequested.OnNext(null);
            }
            else if (_userService.ApplicationSettings.SberbankPaymentOn && _refund.Payment.Cashless != 0)
            {
                // Without a stored transaction number the view is asked for one first, and the
                // refund starts only when TransactionNumberEnteredCommand brings it back.
                if (string.IsNullOrWhiteSpace(_sale.PaymentTransactionNumber))
                    EnterTransactionNumberRequested.OnNext(null);
                else
                    await RefundWithSberbankTerminal();
            }
            else if (_userService.ApplicationSettings.UcsPaymentOn && _refund.Payment.Cashless != 0)
            {
                // Same transaction-number rule for the UCS terminal.
                if (string.IsNullOrWhiteSpace(_sale.PaymentTransactionNumber))
                    EnterUcsTransactionNumberRequested.OnNext(null);
                else
                    await RefundWithUcsTerminal();
            }
            else if (
                _sale.Items.Where(t => !t.IsRefunded).Any(v => _priceList.GetPriceListItemByServerId(v.ProductId).IsExcisable)
                ||
                _sale.Items.Where(t => !t.IsRefunded)
                    .Any(v => v.IsComposite && v.Components.Any(t => _priceList.GetPriceListItemByServerId(t.ProductId).IsExcisable))
                )
            {
                // Reached only when no terminal path applies. An unrefunded item that is excisable
                // in the price list, either itself or through a component of a composite item,
                // blocks refund-all with this message. The tag has no case in
                // ConfirmDialogResultCommand, so the dialog only informs.
                ConfirmDialogRequested.OnNext(
                    new ConfirmDialogRequestedArgs("one_of_items_is_excisable",
                        CommonResources.refund_all_error_has_excisable_items));
                return;
            }
            else if (
                _sale.Items.Where(t => !t.IsRefunded).Any(v => v.IsMarked)
                ||
                _sale.Items.Where(t => !t.IsRefunded)
                    .Any(v => v.IsComposite && v.Components.Any(t => _priceList.GetPriceListItemByServerId(t.ProductId).IsMarked))
                )
            {
                // Here an item's own IsMarked flag is read, while components are looked up in the
                // price list. Like the excisable case, this dialog only informs.
                ConfirmDialogRequested.OnNext(
                    new ConfirmDialogRequestedArgs("one_of_items_is_marked", CommonResources.refund_all_error_has_marked_items));
                return;
            }
            else
            {
                CydevelRefundWithDialog();
            }
        }

        /// <summary>
        /// Answer to SelectAcquiringTypeRequested, with the same transaction-number rule as the
        /// single-terminal branches. Any other AcquiringType value does nothing.
        /// </summary>
        public async Task AcquiringSelectedCommand(AcquiringType type)
        {
            switch (type)
            {
                case AcquiringType.Sberbank:
                    if (string.IsNullOrWhiteSpace(_sale.PaymentTransactionNumber))
                        EnterTransactionNumberRequested.OnNext(null);
                    else
                        await RefundWithSberbankTerminal();
                    break;
                case AcquiringType.Ucs:
                    if (string.IsNullOrWhiteSpace(_sale.PaymentTransactionNumber))
                        EnterUcsTransactionNumberRequested.OnNext(null);
                    else
                        await RefundWithUcsTerminal();
                    break;
            }
        }

        /// <summary>
        /// Inactive is set before the close request, so further taps while closing are ignored. The
        /// screen closes with no sale.
        /// </summary>
        public void LeftButtonClickCommand()
        {
            if (Inactive)
                return;

            Inactive = true;

            WindowCloseRequested.OnNext(null);
        }

        /// <summary>
        /// Routes dialog answers by tag. The refund confirmation tag and the repeat tags of
        /// CydevelRefund and both terminal refunds lead to the same action.
        /// </summary>
        public async void ConfirmDialogResultCommand([NotNull] string tag, ConfirmDialogButton confirmDialogButton)
        {
            switch (tag)
            {
                // Confirm on the registration question, or Repeat in a failure dialog tagged with
                // one of the three method names, calls CydevelRefund. After a terminal refund, a
                // Repeat therefore retries only the fiscal check and the registration, not the
                // card operation.
                case _cydevelRefundConfirmDialogTag:
				case nameof(CydevelRefund):
				case nameof(RefundWithSberbankTerminal):
				case nameof(RefundWithUcsTerminal):
                    if (confirmDialogButton == ConfirmDialogButton.Confirm)
                    {
                        try
                        {
                            // This method is async void, so the rethrown exception is not returned
                            // to the view's caller. It is raised on the synchronization context
                            // that was current when the dialog answer arrived.
                            await CydevelRefund().ConfigureAwait(false);
                        }
                        catch (Exception exc)
                        {
                            Console.WriteLine(exc);
                            throw;
                        }
                    }

                    break;
                // Over-long shift answer. Yes closes the shift with a Z report, in
                // print-on-request mode first asking whether to print it; No does nothing. Nothing
                // here resumes the refund after the report.
                case _fiscalOverSessionDialodTag:
                    switch (confirmDialogButton)
                    {
                        case ConfirmDialogButton.Cancel:
                            break;
                        case ConfirmDialogButton.Confirm:
                            if (_userService.IsPrintingByRequest())
                            {
                                ConfirmDialogRequested.OnNext(
                                    new ConfirmDialogRequestedArgs(_reportZDialogTag,
                                        CommonResources.need_print_z_receipt,
                                        confirmText: CommonResources.need_print_receipt_yes,
                                        cancelText: CommonResources.need_print_receipt_no));
                            }
                            else
                            {
                                FiscalReportZ();
                            }

                            break;
                    }

                    break;
                case _reportZDialogTag:
                    // Confirm prints the Z report. Cancel still runs the report, only without
                    // printing it.
                    FiscalReportZ(confirmDialogButton == ConfirmDialogButton.Confirm);
                    break;
                // The Sberbank refund succeeded but its slip did not print. Repeat tries the slip
                // again through TryPrintCheck; Cancel registers the refund without the slip and
                // closes the screen on success.
                case _bankCheckPrintingErrorTag:
                    switch (confirmDialogButton)
                    {
                        case ConfirmDialogButton.Confirm:
                            TryPrintCheck();
                            break;
                        case ConfirmDialogButton.Cancel:
                            var result = await CydevelRefundImpl(nameof(RefundWithSberbankTerminal));

                            if (result.Success)
                            {
                                WindowCloseRequested.OnNext(result.Value);
                            }

                            break;
                    }

                    break;
                case _printReceiptDialogTag:
                    // Any answer other than Confirm turns receipt printing off for this refund.
                    _needPrintRefundReceipt = confirmDialogButton == ConfirmDialogButton.Confirm;
                    break;
                // UCS version of the slip-failure answer, using TryPrintUcsCheck and the UCS
                // repeat target.
                case _ucsBankCheckPrintingErrorTag:
                    switch (confirmDialogButton)
                    {
                        case ConfirmDialogButton.Confirm:
                            TryPrintUcsCheck();
                            break;
                        case ConfirmDialogButton.Cancel:
                            var result = await CydevelRefundImpl(nameof(RefundWithUcsTerminal));

                            if (result.Success)
                            {
                                WindowCloseRequested.OnNext(result.Value);
                            }

                            break;
                    }

                    break;
                // Raised only by RepeatBankCheckPrinting's own failure dialog. Repeat prints
                // again; Cancel stops there with no registration step.
                case _repeatCheckPrintingErrorTag:
                    switch (confirmDialogButton)
                    {
                        case ConfirmDialogButton.Cancel:
                            break;
                        case ConfirmDialogButton.Confirm:
                            RepeatBankCheckPrinting();
                            break;
                    }

                    break;
                // UCS mirror of the repeat-printing case above.
                case _repeatUcsCheckPrintingErrorTag:
                    switch (confirmDialogButton)
                    {
                        case ConfirmDialogButton.Confirm:
                            RepeatUcsBankCheckPrinting();
                            break;
                        case ConfirmDialogButton.Cancel:
                            break;
                    }

                    break;
            }
        }

        /// <summary>
        /// Accepts the proposed text when its value is from 0 up to cash + cashless. For example,
        /// with cash 300 and cashless 200, 450 passes, 501 fails and empty text counts as 0. Only
        /// willbe is read, and text that is not a number throws FormatException from decimal.Parse.
        /// </summary>
        public bool ValidateCashField(string now, string willbe)
        {
            var sum = string.IsNullOrEmpty(willbe) ? 0 : decimal.Parse(willbe);

            return
                sum >= 0 &&
                sum <= _refund.Payment.Cash + _refund.Payment.Cashless;
        }

        /// <summary>
        /// Same range as ValidateCashField, because either field may take the whole sum.
        /// </summary>
        public bool ValidateCashlessField(string now, string willbe)
        {
            var sum = string.IsNullOrEmpty(willbe) ? 0 : decimal.Parse(willbe);

            return
                sum >= 0 &&
                sum <= _refund.Payment.Cash + _refund.Payment.Cashless;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Any department change closes the screen with no sale.
        /// </summary>
        private void UserServiceOnCurrentDepartmentChanged(object sender, AccountContext eventArgs)
        {
            WindowCloseRequested.OnNext(null);
        }

        /// <summary>
        /// Asks for confirmation; the answer goes to the _cydevelRefundConfirmDialogTag case.
        /// Inactive is cleared so the buttons stay usable while the dialog is open.
        /// </summary>
        private void CydevelRefundWithDialog()
        {
            ConfirmDialogRequested.OnNext(
                new ConfirmDialogRequestedArgs(_cydevelRefundConfirmDialogTag,
                    CommonResources.show_refund_confirmation_question,
                    confirmText: CommonResources.sale_register,
                    cancelText: CommonResources.common_cancel));

            Inactive = false;
        }

        /// <summary>
        /// The repeat tag is this method's own name, so Repeat in a failure dialog comes back here
        /// through ConfirmDialogResultCommand.
        /// </summary>
        private async Task CydevelRefund()
        {
            var result = await CydevelRefundImpl(nameof(CydevelRefund));

            if (result.Success)
            {
                WindowCloseRequested.OnNext(result.Value);
            }
        }

        /// <summary>
        /// Sberbank refund. It checks the cash part against the money box, runs the card refund
        /// with a printing callback, and then branches on the fiscal and terminal results. A
        /// transactionNumber supplied by the view overrides the number stored on the sale.
        /// </summary>
        private async Task RefundWithSberbankTerminal(string transactionNumber = null)
        {
            ProgressBar =
                new ProgressBarInfo(CommonResources.common_loading, ProgressBarInfo.ProgressBarType.Dialog);

            // With a cash part, the drawer must hold at least that much. For example, a box of
            // 1000 with cash 1200 stops here with an error before the terminal is touched. A
            // failed box query also stops here.
            if (_refund.Payment.Cash > 0)
            {
                var moneybox = await _cydevelFiscalService.GetMoneyBoxSumm();
                if (moneybox.Failure)
                {
                    ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs("cashInBox", moneybox.Error));
                    ProgressBar = null;
                    return;
                }

                if (moneybox.Success && moneybox.Value < _refund.Payment.Cash)
                {
                    ConfirmDialogRequested?.OnNext(
                        new ConfirmDialogRequestedArgs("cashInBox", CommonResources.error_summ_in_cashbox_less));
                    ProgressBar = null;
                    return;
                }
            }

            // Cleared so that an empty value later means the terminal sent no slip.
            _bankCheck = string.Empty;
            // The amount is sent in hundredths and truncated by the cast: 123.45 becomes 12345 and
            // 10.005 becomes 1000. The callback below receives the slip text and reports how
            // printing went.
            var result = await _sberbankPaymentService.Refund((uint) (_refund.Payment.Cashless * 100),
                async s =>
                {
                    // Stored first, so the text is available for a later reprint even if the
                    // printing below fails.
                    _bankCheck = s;

                    Result<PrintCheckResult> result;
                    string firstCheck;
                    switch (_userService.ApplicationSettings.SberbankSettings.PinpadChecksCount)
                    {
                        case SberbankPinpadChecksCount.One:
                            // When a copy is wanted, the slip is printed and any failure is
                            // returned at once. The same slip is then printed again after the
                            // separation set in settings: none, a knife cut, or a 2.5 second
                            // pause. The returned outcome is that of the last print.
                            if (_userService.ApplicationSettings.SberbankSettings.PrintBankCheckCopy)
                            {
                                result = await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);
                                if (!result.Success || result.Value != PrintCheckResult.Ok)
                                    return new PilotNt.CheckPrintingResult
                                    {
                                        CheckPrintingSuccess = result.Success && result.Value == PrintCheckResult.Ok,
                                        CheckPrintingData = result
                                    };
                                switch (_userService.ApplicationSettings.SberbankSettings.WayToCutCheckCopy)
                                {
                                    case SberbankWayToCutCheckCopy.None:
                                        result = await _cydevelFiscalService.PrintPaymentSlip(s)
                                            .ConfigureAwait(false);
                                        break;
                                    case SberbankWayToCutCheckCopy.Knife:
                                        await _cydevelFiscalService.CutCheck().ConfigureAwait(false);

                                        result = await _cydevelFiscalService.PrintPaymentSlip(s)
                                            .ConfigureAwait(false);
                                        break;
                                    case SberbankWayToCutCheckCopy.Delay:
                                        await Task.Delay(2500);
                                        result = await _cydevelFiscalService.PrintPaymentSlip(s)
                                            .ConfigureAwait(false);
                                        break;
                                }

                                return new PilotNt.CheckPrintingResult
                                {
                                    CheckPrintingSuccess = result.Success && result.Value == PrintCheckResult.Ok,
                                    CheckPrintingData = result
                                };
                            }

                            // Without a copy there is one print, and its outcome is returned.
                            result = await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);
                            return new PilotNt.CheckPrintingResult
                            {
                                CheckPrintingSuccess = result.Success && result.Value == PrintCheckResult.Ok,
                                CheckPrintingData = result
                            };
                        case SberbankPinpadChecksCount.Two:
                            // Two-check mode splits the slip text at half its length. For a
                            // 10-character slip the first part is characters 0 to 4, and the
                            // second starts at 5 with length 10 − 5 − 1 = 4, so it covers
                            // characters 5 to 8 and the last character is in neither part.
                            firstCheck = s.Substring(0, s.Length / 2);
                            var secondCheck = s.Substring(s.Length / 2, s.Length - s.Length / 2 - 1);

                            result = await _cydevelFiscalService.PrintPaymentSlip(firstCheck).ConfigureAwait(false);
                            if (!result.Success || result.Value != PrintCheckResult.Ok)
                                return new PilotNt.CheckPrintingResult
                                {
                                    CheckPrintingSuccess = result.Success && result.Value == PrintCheckResult.Ok,
                                    CheckPrintingData = result
                                };
                            // Separation between the two parts follows the same setting as the
                            // copy case in one-check mode.
                            switch (_userService.ApplicationSettings.SberbankSettings.WayToCutCheckCopy)
                            {
                                case SberbankWayToCutCheckCopy.None:
                                    result = await _cydevelFiscalService.PrintPaymentSlip(secondCheck)
                                        .ConfigureAwait(false);
                                    break;
                                case SberbankWayToCutCheckCopy.Knife:
                                    await _cydevelFiscalService.CutCheck().ConfigureAwait(false);

                                    result = await _cydevelFiscalService.PrintPaymentSlip(secondCheck)
                                        .ConfigureAwait(false);
                                    break;
                                case SberbankWayToCutCheckCopy.Delay:
                                    await Task.Delay(2500);
                                    result = await _cydevelFiscalService.PrintPaymentSlip(secondCheck)
                                        .ConfigureAwait(false);
                                    break;
                            }

                            return new PilotNt.CheckPrintingResult
                            {
                                CheckPrintingSuccess = result.Success && result.Value == PrintCheckResult.Ok,
                                CheckPrintingData = result
                            };
                        // A checks-count setting that matches no case is reported as a failed
                        // print with no data.
                        default:
                            return new PilotNt.CheckPrintingResult {CheckPrintingSuccess = false, CheckPrintingData = null};
                    }
                }, transactionNumber ?? _sale.PaymentTransactionNumber);

            ProgressBar = null;
            // Checked before terminal success. If the fiscal device reported an over-long shift
            // while printing, the cashier is offered a Z report whatever the terminal said.
            if (result.Result?.PrintCheckResult?.CheckPrintingData is Result<PrintCheckResult> printCheckResult &&
                printCheckResult.Value == PrintCheckResult.OverSession)
            {
                ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_fiscalOverSessionDialodTag,
                    FiscalResources.OverSessionDialogText, null,
                    CommonResources.common_yes_yes, CommonResources.common_no_no));
            }
            else if (result.Success)
            {
                // The card refund went through but the slip failed. The dialog offers a reprint or
                // registration without the slip, through the _bankCheckPrintingErrorTag case.
                if (!result.Result.PrintCheckResult.CheckPrintingSuccess)
                {
                    ConfirmDialogRequested?.OnNext(
                        new ConfirmDialogRequestedArgs(_bankCheckPrintingErrorTag,
                            CommonResources.bank_refund_success_printing_error,
                            null, CommonResources.common_repeat, CommonResources.common_cancel));
                }
                else
                {
                    // Slip printed, so the refund is registered. The repeat tag keeps any retry on
                    // the registration step.
                    var refundResult = await CydevelRefundImpl(nameof(RefundWithSberbankTerminal));

                    if (refundResult.Success)
                    {
                        WindowCloseRequested.OnNext(refundResult.Value);
                    }
                }
            }
            else
            {
                // Terminal failure: its message is shown with a tag that has no follow-up case, so
                // the screen stays open for another attempt.
                ConfirmDialogRequested?.OnNext(
                    new ConfirmDialogRequestedArgs("cashlessOperationResult", result.ErrorMessage));
            }
        }

        /// <summary>
        /// Same flow as RefundWithSberbankTerminal, using the UCS service and UCS settings. Two
        /// differences: the amount is passed twice, in hundredths as int, and the over-long shift
        /// dialog is checked only when the terminal result is a failure.
        /// </summary>
        private async Task RefundWithUcsTerminal(string transactionNumber = null)
        {
            ProgressBar = new ProgressBarInfo(CommonResources.common_loading, ProgressBarInfo.ProgressBarType.Dialog);

            if (_refund.Payment.Cash > 0)
            {
                var moneybox = await _cydevelFiscalService.GetMoneyBoxSumm();
                if (moneybox.Failure)
                {
                    ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs("cashInBox", moneybox.Error));
                    ProgressBar = null;
                    return;
                }

                if (moneybox.Success && moneybox.Value < _refund.Payment.Cash)
                {
                    ConfirmDialogRequested?.OnNext(
                        new ConfirmDialogRequestedArgs("cashInBox", CommonResources.error_summ_in_cashbox_less));
                    ProgressBar = null;
                    return;
                }
            }

            _ucsBankCheck = string.Empty;
            // First access to Value creates the UCS service. The callback prints the slip with the
            // same rules as the Sberbank callback.
            var result = await _ucsService.Value.Refund((int) (_refund.Payment.Cashless * 100),
                async s =>
                {
                    _ucsBankCheck = s;

                    Result<PrintCheckResult> result;
                    string firstCheck;
                    switch (_userService.ApplicationSettings.UcsSettings.PinpadChecksCount)
                    {
                        case UcsPinpadChecksCount.One:
                            if (_userService.ApplicationSettings.UcsSettings.PrintBankCheckCopy)
                            {
                                result = await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);
                                if (!result.Success || result.Value != PrintCheckResult.Ok)
                                    return new Ucs.CheckPrintingResult
                                    {
                                        CheckPrintingSuccess = result.Success && result.Value == PrintCheckResult.Ok,
                                        CheckPrintingData = result
                                    };
                                switch (_userService.ApplicationSettings.UcsSettings.WayToCutCheckCopy)
                                {
                                    case UcsWayToCutCheckCopy.None:
                                        result = await _cydevelFiscalService.PrintPaymentSlip(s)
                                            .ConfigureAwait(false);
                                        break;
                                    case UcsWayToCutCheckCopy.Knife:
                                        await _cydevelFiscalService.CutCheck().ConfigureAwait(false);

                                        result = await _cydevelFiscalService.PrintPaymentSlip(s)
                                            .ConfigureAwait(false);
                                        break;
                                    case UcsWayToCutCheckCopy.Delay:
                                        await Task.Delay(2500);
                                        result = await _cydevelFiscalService.PrintPaymentSlip(s)
                                            .ConfigureAwait(false);
                                        break;
                                }

                                return new Ucs.CheckPrintingResult
                                {
                                    CheckPrintingSuccess = result.Success && result.Value == PrintCheckResult.Ok,
                                    CheckPrintingData = result
                                };
                            }

                            result = await _cydevelFiscalService.PrintPaymentSlip(s).ConfigureAwait(false);
                            return new Ucs.CheckPrintingResult
                            {
                                CheckPrintingSuccess = result.Success && result.Value == PrintCheckResult.Ok,
                                CheckPrintingData = result
                            };
                        case UcsPinpadChecksCount.Two:
                            // Same split as in the Sberbank callback: a 10-character slip yields
                            // characters 0 to 4 and 5 to 8.
                            firstCheck = s.Substring(0, s.Length / 2);
                            var secondCheck = s.Substring(s.Length / 2, s.Length - s.Length / 2 - 1);

                            result = await _cydevelFiscalService.PrintPaymentSlip(firstCheck).ConfigureAwait(false);
                            if (!result.Success || result.Value != PrintCheckResult.Ok)
                                return new Ucs.CheckPrintingResult
                                {
                                    CheckPrintingSuccess = result.Success && result.Value == PrintCheckResult.Ok,
                                    CheckPrintingData = result
                                };
                            switch (_userService.ApplicationSettings.UcsSettings.WayToCutCheckCopy)
                            {
                                case UcsWayToCutCheckCopy.None:
                                    result = await _cydevelFiscalService.PrintPaymentSlip(secondCheck)
                                        .ConfigureAwait(false);
                                    break;
                                case UcsWayToCutCheckCopy.Knife:
                                    await _cydevelFiscalService.CutCheck().ConfigureAwait(false);

                                    result = await _cydevelFiscalService.PrintPaymentSlip(secondCheck)
                                        .ConfigureAwait(false);
                                    break;
                                case UcsWayToCutCheckCopy.Delay:
                                    await Task.Delay(2500);
                                    result = await _cydevelFiscalService.PrintPaymentSlip(secondCheck)
                                        .ConfigureAwait(false);
                                    break;
                            }

                            return new Ucs.CheckPrintingResult
                            {
                                CheckPrintingSuccess = result.Success && result.Value == PrintCheckResult.Ok,
                                CheckPrintingData = result
                            };
                        default:
                            return new Ucs.CheckPrintingResult {CheckPrintingSuccess = false, CheckPrintingData = null};
                    }
                }, transactionNumber ?? _sale.PaymentTransactionNumber, (int)(_refund.Payment.Cashless * 100));

            ProgressBar = null;
            if (result.Success)
            {
                if (!result.Result.PrintCheckResult.CheckPrintingSuccess)
                {
                    ConfirmDialogRequested?.OnNext(
                        new ConfirmDialogRequestedArgs(_ucsBankCheckPrintingErrorTag,
                            CommonResources.bank_refund_success_printing_error,
                            null, CommonResources.common_repeat, CommonResources.common_cancel));
                }
                else
                {
                    var refundResult = await CydevelRefundImpl(nameof(RefundWithUcsTerminal));

                    if (refundResult.Success)
                    {
                        WindowCloseRequested.OnNext(refundResult.Value);
                    }
                }
            }
            else
            {
                // A failed terminal result may still carry an over-long shift answer from the
                // printing callback; in that case the Z report is offered instead of an error.
                if (result.Result?.PrintCheckResult?.CheckPrintingData is Result<PrintCheckResult> printCheckResult &&
                    printCheckResult.Value == PrintCheckResult.OverSession)
                {
                    ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_fiscalOverSessionDialodTag,
                        FiscalResources.OverSessionDialogText, null,
                        CommonResources.common_yes_yes, CommonResources.common_no_no));
                }
                else
                {
                    // Blank terminal data falls back to the generic error text.
                    ConfirmDialogRequested?.OnNext(
                        new ConfirmDialogRequestedArgs("cashlessOperationResult", 
                            string.IsNullOrWhiteSpace(result.Data) ? CommonResources.common_error : result.Data));
                }
            }
        }

        /// <summary>
        /// Retry path after a slip failure. With no captured slip there is nothing to reprint, so
        /// the refund is registered at once. Otherwise the slip is reprinted: success leads to
        /// registration, and failure raises the same tag, so Repeat keeps looping until a print
        /// succeeds or the cashier cancels into registration.
        /// </summary>
        public async Task TryPrintCheck()
        {
            if (string.IsNullOrWhiteSpace(_bankCheck))
            {
                var result = await CydevelRefundImpl(nameof(RefundWithSberbankTerminal));

                if (result.Success)
                {
                    WindowCloseRequested.OnNext(result.Value);
                }

                return;
            }

            // Prints the stored slip text again without contacting the terminal.
            var printResult = await _cydevelFiscalService.PrintPaymentSlip(_bankCheck).ConfigureAwait(false);

            if (!printResult.Success)
            {
                ConfirmDialogRequested?.OnNext(
                    new ConfirmDialogRequestedArgs(_bankCheckPrintingErrorTag,
                        CommonResources.error_bank_check_printing,
                        null, CommonResources.common_repeat, CommonResources.common_cancel));
            }
            else
            {
                var result = await CydevelRefundImpl(nameof(RefundWithSberbankTerminal));

                if (result.Success)
                {
                    WindowCloseRequested.OnNext(result.Value);
                }
            }
        }

        /// <summary>
        /// UCS mirror of TryPrintCheck, using _ucsBankCheck and the UCS tags.
        /// </summary>
        public async Task TryPrintUcsCheck()
        {
            if (string.IsNullOrWhiteSpace(_ucsBankCheck))
            {
                var result = await CydevelRefundImpl(nameof(RefundWithUcsTerminal));

                if (result.Success)
                {
                    WindowCloseRequested.OnNext(result.Value);
                }

                return;
            }

            var printResult = await _cydevelFiscalService.PrintPaymentSlip(_ucsBankCheck).ConfigureAwait(false);

            if (!printResult.Success)
            {
                ConfirmDialogRequested?.OnNext(
                    new ConfirmDialogRequestedArgs(_ucsBankCheckPrintingErrorTag,
                        CommonResources.error_bank_check_printing,
                        null, CommonResources.common_repeat, CommonResources.common_cancel));
            }
            else
            {
                var result = await CydevelRefundImpl(nameof(RefundWithUcsTerminal));

                if (result.Success)
                {
                    WindowCloseRequested.OnNext(result.Value);
                }
            }
        }

        /// <summary>
        /// Reprints the stored slip and does nothing more on success. On failure it raises its own
        /// repeat tag, and that tag's dialog leads only back here, so this loop does not move on to
        /// registration.
        /// </summary>
        public async Task RepeatBankCheckPrinting()
        {
            var printResult = await _cydevelFiscalService.PrintPaymentSlip(_bankCheck).ConfigureAwait(false);

            if (!printResult.Success)
            {
                ConfirmDialogRequested?.OnNext(
                    new ConfirmDialogRequestedArgs(_repeatCheckPrintingErrorTag,
                        CommonResources.error_bank_check_printing,
                        null, CommonResources.common_repeat, CommonResources.common_cancel));
            }
        }
        
        /// <summary>
        /// UCS mirror of RepeatBankCheckPrinting.
        /// </summary>
        public async Task RepeatUcsBankCheckPrinting()
        {
            var printResult = await _cydevelFiscalService.PrintPaymentSlip(_ucsBankCheck).ConfigureAwait(false);

            if (!printResult.Success)
            {
                ConfirmDialogRequested?.OnNext(
                    new ConfirmDialogRequestedArgs(_repeatUcsCheckPrintingErrorTag,
                        CommonResources.error_bank_check_printing,
                        null, CommonResources.common_repeat, CommonResources.common_cancel));
            }
        }

        /// <summary>
        /// Receives the number the view collected after EnterTransactionNumberRequested; it takes
        /// precedence over the sale's own number.
        /// </summary>
        public async Task TransactionNumberEnteredCommand(string transactionNumber)
        {
            await RefundWithSberbankTerminal(transactionNumber);
        }

        /// <summary>
        /// UCS counterpart, answering EnterUcsTransactionNumberRequested.
        /// </summary>
        public async Task UcsTransactionNumberEnteredCommand(string transactionNumber)
        {
            await RefundWithUcsTerminal(transactionNumber);
        }

        /// <summary>
        /// Final step of every path: an optional fiscal refund check, then sending the refund.
        /// repeatActionTag names the caller, so Repeat in a failure dialog re-enters through
        /// ConfirmDialogResultCommand. That Repeat runs this whole method again, fiscal print
        /// included. Returns the updated sale on success.
        /// </summary>
        private async Task<Result<StatisticSale>> CydevelRefundImpl(string repeatActionTag)
        {
            ProgressBar = new ProgressBarInfo(CommonResources.refund_refund_in_process,
                ProgressBarInfo.ProgressBarType.Dialog);

            try
            {
                // The fiscal check is printed only when printing is on, the app is not in demo
                // mode, and the refund's other payment type is none of the six types listed. Demo
                // refunds are sent without any fiscal step.
                if (_cydevelFiscalService.CheckPrintingEnabled && 
                    !_accountContext.IsDemoMode &&
                    _refund.Payment.OtherPaymentType != OtherPaymentType.YandexEda &&
                    _refund.Payment.OtherPaymentType != OtherPaymentType.DeliveryClub &&
                    _refund.Payment.OtherPaymentType != OtherPaymentType.OkoloCheremushki &&
                    _refund.Payment.OtherPaymentType != OtherPaymentType.DD &&
                    _refund.Payment.OtherPaymentType != OtherPaymentType.Foodport && 
                    _refund.Payment.OtherPaymentType != OtherPaymentType.Megamarket)
                {
                    var printCheckResult =
                        await _cydevelFiscalService.PrintRefundCheck(
                            _refundService.GetRefundDomainSaleForFiscal(_sale, _refund), $"{_sale.Number}",
                            _needPrintRefundReceipt);

                    // A print failure stops before the send, so the refund is not registered. The
                    // dialog shows the fiscal error with Repeat and Cancel.
                    if (printCheckResult.Failure)
                    {
                        ConfirmDialogRequested.OnNext(
                            new ConfirmDialogRequestedArgs(repeatActionTag,
                                string.Format(FiscalResources.CheckPrintingError, printCheckResult.Error),
                                null, CommonResources.common_repeat, CommonResources.common_cancel));

                        return printCheckResult.ChangeValue<StatisticSale>(null);
                    }

                    // Over-long shift: the refund is not sent, and the cashier is offered a Z
                    // report instead.
                    if (printCheckResult.Value == PrintCheckResult.OverSession)
                    {
                        ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_fiscalOverSessionDialodTag,
                            FiscalResources.OverSessionDialogText, null,
                            CommonResources.common_yes_yes, CommonResources.common_no_no));

                        return printCheckResult.ChangeValue<StatisticSale>(null);
                    }
                }

                // The refund's type is replaced by the sale's refund type only now, after the
                // check above has used the refund's own type to decide on fiscal printing.
                _refund.Payment.OtherPaymentType = _sale.RefundOtherPaymentType;
                // The result is returned as is; the callers close the screen with its value when
                // it succeeded.
                var refundResult = await _refundService.SendRefundAll(_sale, _refund);
                if (refundResult.Failure)
                {
                    // A blank server error falls back to the generic error text. Repeat re-enters
                    // through repeatActionTag.
                    ConfirmDialogRequested.OnNext(
                        new ConfirmDialogRequestedArgs(repeatActionTag,
                            string.IsNullOrWhiteSpace(refundResult.Error)
                                ? CommonResources.common_error
                                : refundResult.Error,
                            null, CommonResources.common_repeat, CommonResources.common_cancel));
                }
                else
                {
                    ToastRequested.OnNext(new ToastRequestedArgs(CommonResources.refund_registered));
                }

                return refundResult;
            }
            finally
            {
                // Runs on every exit, exceptions included, so the progress dialog is cleared.
                ProgressBar = null;
            }
        }

        /// <summary>
        /// Closes the fiscal shift, printing the report unless needPrint is false. The progress
        /// dialog reuses the refund-in-progress text.
        /// </summary>
        private async Task FiscalReportZ(bool needPrint = true)
        {
            ProgressBar = new ProgressBarInfo(CommonResources.refund_refund_in_process,
                ProgressBarInfo.ProgressBarType.Dialog);

            try
            {
                var result = await _cydevelFiscalService.ReportZ(needPrint);
                // Logged once the call returns and before its outcome is checked, then logged
                // again with the outcome.
                _logger.Log("Report-Z from RefundAllViewModel");

                if (result.Failure)
                {
                    _logger.Log("Report-Z from RefundAllViewModel FAILED");
                    // Failure shows the fiscal error text under _fiscalErrorDialogTag, with Repeat
                    // and Cancel buttons.
                    ConfirmDialogRequested.OnNext(
                        new ConfirmDialogRequestedArgs(_fiscalErrorDialogTag,
                            string.Format(FiscalResources.CheckPrintingError, result.Error),
                            null, CommonResources.common_repeat, CommonResources.common_cancel));
                    return;
                }
                else
                    _logger.Log("Report-Z from RefundAllViewModel SUCCESS");
            }
            finally
            {
                ProgressBar = null;
            }
        }

        /// <summary>
        /// Clears Inactive, stores the refund, and raises the properties that read its amounts, the
        /// button titles and the bonus row. Title and the e-receipt flags are computed on each
        /// read.
        /// </summary>
        private void SetRefund(Api.Cydevel.Data.Refund refund)
        {
            Inactive = false;

            _refund = refund;

            OnPropertyChanged(nameof(BonusRefund));

            OnPropertyChanged(nameof(CashRefund));
            OnPropertyChanged(nameof(CashlessRefund));

            OnPropertyChanged(nameof(LeftButtonTitle));
            OnPropertyChanged(nameof(RightButtonTitle));

            OnPropertyChanged(nameof(BonusRefundLayoutVisible));
        }

        /// <summary>
        /// Sum used by Title: cash + cashless + other, without bonus, formatted with the tenant's
        /// currency symbol.
        /// </summary>
        private string GetTotalRefund()
        {
            return (_refund.Payment.Cash + _refund.Payment.Cashless + _refund.Payment.Other)
                .GetFormatPriceWithCurrency(_priceList.PartnerService.Tenant.GetCurrencySymbol());
        }

        #endregion
    }
}
