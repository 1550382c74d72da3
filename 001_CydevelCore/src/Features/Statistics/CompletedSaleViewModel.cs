/*
 * Shows one completed sale. InitCommand stores the view kind, the sale and the check-number flag.
 * StartCommand then fills the title, labels, formatted amounts and visibility flags once, and
 * subscribes to price-list changes so the view can refresh its item list. Deleting a sale takes
 * two confirmation dialogs that are told apart by tag; the second Yes deletes the sale through the
 * registration service and asks the view to close. StopCommand removes the price-list handler, and
 * OnSafeInvokeException reports an exception it is handed and then closes the screen.
 */
using System;
using System.Linq;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.AccountDatabase.Entities;
using Cydevel.Core.Database.AccountDatabase.Entities.Logic;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.Sale;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.Statistics
{
    using Sale = Cydevel.Core.Database.AccountDatabase.Entities.Sale;

    /// <summary>
    /// Exposes bindable strings and flags for one sale, plus three requests (close, refresh list,
    /// confirm dialog) that the view listens to. InitCommand must run before StartCommand, because
    /// FirstStart reads _sale and the view kind stored there.
    /// </summary>
    [SafeInvoke]
    public sealed class CompletedSaleViewModel : NotifyObject
    {
        private readonly IUserService _userService;
        private readonly IGlobalAlertDialogService _globalAlertDialogService;
        private readonly IAnalyticsService _analyticsService;
        private readonly ISaleRegistrationService _saleRegistrationService;
        private readonly TenantContext _tenantContext;
        /// <summary>
        /// Set by InitCommand and again by SetInfo. Every formatted amount and visibility flag is
        /// read from this sale.
        /// </summary>
        private Sale _sale;
        private bool _showCheckNumber;
        /// <summary>
        /// Chooses which optional fields are filled: the trade point only for MySales, and the
        /// bonus text depending on Base, Home or other views.
        /// </summary>
        private CydevelView _cydevelView;
        private bool _cashPaymentLayoutVisibility;
        private bool _cashlessPaymentLayoutVisibility;
        private bool _cashRefundPaymentLayoutVisibility;
        private bool _cashlessRefundPaymentLayoutVisibility;
        private bool _bonusPaymentLayoutVisibility;
        private string _tradePoint;
        private bool _tradePointLayoutVisibility;
        private string _total;
        private string _cashPayment;
        private string _bonusPayment;
        private string _cashlessPayment;
        private bool _refundLayoutVisibility;
        private string _cashRefund;
        private string _cashlessRefund;
        private string _totalRefund;
        private string _tradePointLabel;
        private string _totalLabel;
        private string _cashLabel;
        private string _cashlessLabel;
        private string _bonusLabel;
        private string _refundTotalLabel;
        private string _refundCashLabel;
        private string _refundCashlessLabel;
        private string _title;
        private string _additionalRefund;
        private bool _additionalPaymentLayoutVisibility;
        private bool _additionalRefundPaymentLayoutVisibility;
        private string _additionalPayment;
        private string _additionalLabel;
        private string _refundAdditionalLabel;
        /// <summary>
        /// These two tags are the case labels in ConfirmDialogResulted, so they must stay constants
        /// and must differ, or the two confirmation steps could not be told apart.
        /// </summary>
        private const string _deleteSaleDialogTag = "_deleteSaleDialogTag";
        private const string _deleteSaleFinalDialogTag = "_deleteSaleFinalDialogTag";
        /// <summary>
        /// Makes FirstStart do its work only once per instance. StartCommand still adds a
        /// price-list handler on every call, so each StartCommand should be paired with a
        /// StopCommand to avoid duplicate refresh requests.
        /// </summary>
        private bool _isFirstStart = true;

        /// <summary>
        /// Raised on back press, after a deletion, when SetInfo gets a null sale, and at the end of
        /// OnSafeInvokeException.
        /// </summary>
        public ViewRequest CloseRequested { get; } = new ViewRequest();
        /// <summary>
        /// Raised on every price-list collection change between StartCommand and StopCommand.
        /// </summary>
        public ViewRequest RefreshListRequested { get; } = new ViewRequest();

        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequested { get; } =
            new ViewRequest<ConfirmDialogRequestedArgs>();

        /// <summary>
        /// Four dependencies are null-checked and throw ArgumentNullException. priceList and
        /// userService are stored as given; PriceList is used by Start/StopCommand and userService
        /// only for the MySales trade-point lookup.
        /// </summary>
        public CompletedSaleViewModel(
            IPriceList priceList,
            IUserService userService,
            IGlobalAlertDialogService globalAlertDialogService,
            IAnalyticsService analyticsService,
            TenantContext tenantContext,
            ISaleRegistrationService saleRegistrationService)
        {

            _globalAlertDialogService = globalAlertDialogService ?? throw new ArgumentNullException(nameof(globalAlertDialogService));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _tenantContext = tenantContext ?? throw new ArgumentNullException(nameof(tenantContext));
            _saleRegistrationService = saleRegistrationService ?? throw new ArgumentNullException(nameof(saleRegistrationService));
            PriceList = priceList;
            _userService = userService;

        }

        /// <summary>
        /// Reports the exception to analytics and shows its text in a global alert; if
        /// args.Exception is null, the dialog gets null text. Anything thrown by those two calls is
        /// swallowed, so the finally block always requests that the screen close.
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
                CloseRequested.OnNext(null);
            }
        }

        public IPriceList PriceList { get; }
        /// <summary>
        /// Null until InitCommand creates the proxy.
        /// </summary>
        public IListData<SaleItem> Items { get; private set; }

        public Sale Sale => _sale;

        public string TotalRefund
        {
            get => _totalRefund;
            set => Set(ref _totalRefund, value);
        }

        public string CashlessRefund
        {
            get => _cashlessRefund;
            set => Set(ref _cashlessRefund, value);
        }

        public string CashRefund
        {
            get => _cashRefund;
            set => Set(ref _cashRefund, value);
        }

        public string AdditionalRefund
        {
            get => _additionalRefund;
            set => Set(ref _additionalRefund, value);
        }

        public string BonusPayment
        {
            get => _bonusPayment;
            set => Set(ref _bonusPayment, value);
        }

        public string TradePoint
        {
            get => _tradePoint;
            set => Set(ref _tradePoint, value);
        }

        public bool CashPaymentLayoutVisibility
        {
            get => _cashPaymentLayoutVisibility;
            set => Set(ref _cashPaymentLayoutVisibility, value);
        }

        public bool CashlessPaymentLayoutVisibility
        {
            get => _cashlessPaymentLayoutVisibility;
            set => Set(ref _cashlessPaymentLayoutVisibility, value);
        }

        public bool AdditionalPaymentLayoutVisibility
        {
            get => _additionalPaymentLayoutVisibility;
            set => Set(ref _additionalPaymentLayoutVisibility, value);
        }

        public bool CashRefundPaymentLayoutVisibility
        {
            get => _cashRefundPaymentLayoutVisibility;
            set => Set(ref _cashRefundPaymentLayoutVisibility, value);
        }

        public bool CashlessRefundPaymentLayoutVisibility
        {
            get => _cashlessRefundPaymentLayoutVisibility;
            set => Set(ref _cashlessRefundPaymentLayoutVisibility, value);
        }

        public bool AdditionalRefundPaymentLayoutVisibility
        {
            get => _additionalRefundPaymentLayoutVisibility;
            set => Set(ref _additionalRefundPaymentLayoutVisibility, value);
        }

        public bool BonusPaymentLayoutVisibility
        {
            get => _bonusPaymentLayoutVisibility;
            set => Set(ref _bonusPaymentLayoutVisibility, value);
        }

        public bool TradePointLayoutVisibility
        {
            get => _tradePointLayoutVisibility;
            set => Set(ref _tradePointLayoutVisibility, value);
        }

        public string Total
        {
            get => _total;
            set => Set(ref _total, value);
        }

        public string CashPayment
        {
            get => _cashPayment;
            set => Set(ref _cashPayment, value);
        }

        public string CashlessPayment
        {
            get => _cashlessPayment;
            set => Set(ref _cashlessPayment, value);
        }

        public string AdditionalPayment
        {
            get => _additionalPayment;
            set => Set(ref _additionalPayment, value);
        }

        public bool RefundLayoutVisibility
        {
            get => _refundLayoutVisibility;
            set => Set(ref _refundLayoutVisibility, value);
        }

        public string TradePointLabel
        {
            get => _tradePointLabel;
            set => Set(ref _tradePointLabel, value);
        }

        public string TotalLabel
        {
            get => _totalLabel;
            set => Set(ref _totalLabel, value);
        }

        public string CashLabel
        {
            get => _cashLabel;
            set => Set(ref _cashLabel, value);
        }

        public string CashlessLabel
        {
            get => _cashlessLabel;
            set => Set(ref _cashlessLabel, value);
        }

        public string AdditionalLabel
        {
            get => _additionalLabel;
            set => Set(ref _additionalLabel, value);
        }

        public string BonusLabel
        {
            get => _bonusLabel;
            set => Set(ref _bonusLabel, value);
        }

        public string RefundTotalLabel
        {
            get => _refundTotalLabel;
            set => Set(ref _refundTotalLabel, value);
        }

        public string RefundCashLabel
        {
            get => _refundCashLabel;
            set => Set(ref _refundCashLabel, value);
        }

        public string RefundCashlessLabel
        {
            get => _refundCashlessLabel;
            set => Set(ref _refundCashlessLabel, value);
        }

        public string RefundAdditionalLabel
        {
            get => _refundAdditionalLabel;
            set => Set(ref _refundAdditionalLabel, value);
        }

        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }

        public void InitCommand(CydevelView view, Sale sale, bool showCheckNumber)
        {
            _cydevelView = view;
            _sale = sale;
            _showCheckNumber = showCheckNumber;

            // The lambda reads the _sale field each time it is invoked, so it follows whatever
            // sale SetInfo last stored instead of a snapshot taken here.
            Items = new ListDataProxy<SaleItem>(
                () => _sale.Items);
        }

        /// <summary>
        /// FirstStart runs before the subscription, so the fields are filled before any refresh
        /// request can be raised.
        /// </summary>
        public void StartCommand()
        {
            FirstStart();
            PriceList.CollectionChanged += PriceListOnCollectionChanged;
        }

        public void BackPressedCommand()
        {
            CloseRequested?.OnNext(null);
        }

        /// <summary>
        /// First of two confirmations. It passes null where the final dialog passes the attention
        /// caption.
        /// </summary>
        public void DeleteSaleClickedCommand()
        {
            ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(
                _deleteSaleDialogTag,
                CommonResources.unsend_delete_sale_question,
                null,
                CommonResources.common_yes_yes,
                CommonResources.common_no_no));
        }

        /// <summary>
        /// Yes on the first tag opens the final dialog, and Yes on the final tag deletes. Any other
        /// tag or button does nothing, so declining at either step just ends the flow without
        /// keeping any state.
        /// </summary>
        public void ConfirmDialogResulted(string tag, ConfirmDialogButton confirmDialogButton)
        {
            switch (tag)
            {
                case _deleteSaleDialogTag when confirmDialogButton == ConfirmDialogButton.Yes:
                    ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(
                        _deleteSaleFinalDialogTag,
                        CommonResources.unsend_delete_sale_final_question,
                        CommonResources.common_attension,
                        CommonResources.common_yes_yes,
                        CommonResources.common_no_no));
                    break;
                case _deleteSaleFinalDialogTag when confirmDialogButton == ConfirmDialogButton.Yes:
                    DeleteSale();
                    break;
            }
        }

        /// <summary>
        /// The sale is converted to its domain form before deletion. If DeleteSale throws, the
        /// close request on the next line is not reached.
        /// </summary>
        private void DeleteSale()
        {
            _saleRegistrationService.DeleteSale(EntityConverter.ToDomain(_sale));
            CloseRequested.OnNext(null);
        }

        /// <summary>
        /// Fills labels and values once; later calls return at once because _isFirstStart is false.
        /// </summary>
        private void FirstStart()
        {
            if (!_isFirstStart)
            {
                return;
            }

            _isFirstStart = false;

            // With showCheckNumber, the sale number is passed as the format argument of the titled
            // resource; otherwise a fixed sale caption is used.
            Title = _showCheckNumber
                ? string.Format(FromAndroidResources.sale_sended_title, _sale.Number)
                : CommonResources.sale;

            TradePointLabel = CommonResources.common_tradepoint;
            TotalLabel = SaleResources.CompletePaymentPageTotalPaymentLabel;
            CashLabel = FromAndroidResources.sale_cash;
            CashlessLabel = FromAndroidResources.sale_cashless;
            BonusLabel = FromAndroidResources.sale_bonus;
            RefundTotalLabel = FromAndroidResources.refunded_text;
            RefundCashLabel = FromAndroidResources.sale_cash;
            RefundCashlessLabel = FromAndroidResources.sale_cashless;

            // SetInfo fills the amount strings and the trade point before the visibility flags
            // below are set from the same sale.
            SetInfo(_sale);

            // A payment row is shown only when its amount is strictly positive; zero or negative
            // hides it. Example: cash 0 and cashless 150 shows only the cashless row.
            CashPaymentLayoutVisibility = _sale.CashPayment > 0.0M;
            CashlessPaymentLayoutVisibility = _sale.CashlessPayment > 0.0M;
            AdditionalPaymentLayoutVisibility = _sale.OtherPayment > 0.0M;

            // The refund detail rows and the bonus row are always hidden here. Whether the refund
            // block is shown at all is decided by RefundLayoutVisibility in SetRefundViews.
            CashRefundPaymentLayoutVisibility = false;
            CashlessRefundPaymentLayoutVisibility = false;
            AdditionalRefundPaymentLayoutVisibility = false;
            BonusPaymentLayoutVisibility = false;
        }

        public string DeleteSaleButtonText => CommonResources.unsend_delete_sale;

        private void PriceListOnCollectionChanged(object sender, EventArgs eventArgs)
        {
            RefreshListRequested?.OnNext(null);
        }

        public void StopCommand()
        {
            PriceList.CollectionChanged -= PriceListOnCollectionChanged;
        }

        /// <summary>
        /// A null sale only requests a close and leaves every field unchanged. Otherwise the sale
        /// is stored, then amounts, trade point and bonus text are filled in that order.
        /// </summary>
        private void SetInfo(Sale sale)
        {
            if (sale == null)
            {
                CloseRequested?.OnNext(null);
                return;
            }

            _sale = sale;

            Update();
            SetTradePoint();
            SetBonusView();
        }

        /// <summary>
        /// In MySales, the department whose Id equals the sale's DepartmentServerId names the trade
        /// point, and the unknown text is used when none matches. In other views TradePoint is left
        /// unchanged, but its layout is hidden.
        /// </summary>
        private void SetTradePoint()
        {
            if (_cydevelView == CydevelView.MySales)
            {
                var tradePoint = _userService.Departments.ToList().Find(p => p.Id == _sale.DepartmentServerId);
                TradePoint = tradePoint == null
                    ? FromAndroidResources.trade_point_unknown
                    : tradePoint.Title;
            }

            TradePointLayoutVisibility = _cydevelView == CydevelView.MySales;
        }

        /// <summary>
        /// Total is the sum of all four payment kinds, formatted with the tenant's currency symbol.
        /// Example: cash 100 + cashless 50 + bonus 10 + other 0 gives 160.
        /// </summary>
        private void SetTotalPriceToView()
        {
            Total = (_sale.CashPayment + _sale.CashlessPayment + _sale.BonusPayment + _sale.OtherPayment)
                .GetFormatPriceWithCurrency(_tenantContext.Tenant.GetCurrencySymbol());
        }

        /// <summary>
        /// BonusPayment can be written up to three times here and once more in SetInfo, but every
        /// write uses the same formatted value. SetPaymentViews writes it unconditionally, so it
        /// ends up filled in every view. Total is likewise computed twice with the same result.
        /// </summary>
        private void Update()
        {
            SetBonusViewForBaseOrHome();
            SetTotalPriceToView();
            SetBonusView();
            SetPaymentViews();
            SetRefundViews();
        }

        /// <summary>
        /// Writes the bonus text only for the Base and Home views.
        /// </summary>
        private void SetBonusViewForBaseOrHome()
        {
            if (_cydevelView == CydevelView.Base ||
                _cydevelView == CydevelView.Home)
            {
                BonusPayment = _sale.BonusPayment.GetFormatPriceWithCurrency(_tenantContext.Tenant.GetCurrencySymbol());
            }
        }

        /// <summary>
        /// Writes the bonus text for every view except Base, so together with the method above,
        /// Home is written by both.
        /// </summary>
        private void SetBonusView()
        {
            if (_cydevelView != CydevelView.Base)
            {
                BonusPayment = _sale.BonusPayment.GetFormatPriceWithCurrency(_tenantContext.Tenant.GetCurrencySymbol());
            }
        }

        /// <summary>
        /// Formats each payment kind with the tenant currency symbol and recomputes Total.
        /// </summary>
        private void SetPaymentViews()
        {
            SetTotalPriceToView();
            CashPayment = _sale.CashPayment.GetFormatPriceWithCurrency(_tenantContext.Tenant.GetCurrencySymbol());
            CashlessPayment = _sale.CashlessPayment.GetFormatPriceWithCurrency(_tenantContext.Tenant.GetCurrencySymbol());
            BonusPayment = _sale.BonusPayment.GetFormatPriceWithCurrency(_tenantContext.Tenant.GetCurrencySymbol());
            AdditionalPayment = _sale.OtherPayment.GetFormatPriceWithCurrency(_tenantContext.Tenant.GetCurrencySymbol());
            // The label for the other-payment row comes from the sale's other-payment type, not
            // from a fixed resource like the other labels.
            AdditionalLabel =
                OtherPaymentExtension.GetOtherPaymentTypeName(_sale.OtherPaymentType);
        }
        
        /// <summary>
        /// The block is hidden first, so a zero refund sum leaves it hidden, and the refund strings
        /// keep whatever values they held before.
        /// </summary>
        private void SetRefundViews()
        {
            var refundsSum = _sale.GetRefundsPrice();
            RefundLayoutVisibility = false;
            // The threshold compares the absolute value, so negative sums count too. Example: a
            // sum of 0 stays hidden, while -20 or 20 shows the refund block.
            if (Math.Abs(refundsSum) > 0.00001M)
            {
                RefundLayoutVisibility = true;
                TotalRefund = refundsSum.GetFormatPriceWithCurrency(_tenantContext.Tenant.GetCurrencySymbol());
                CashRefund = _sale.Refund.Cash.GetFormatPriceWithCurrency(_tenantContext.Tenant.GetCurrencySymbol());
                CashlessRefund = _sale.Refund.Cashless.GetFormatPriceWithCurrency(_tenantContext.Tenant.GetCurrencySymbol());
                AdditionalRefund = _sale.Refund.Other.GetFormatPriceWithCurrency(_tenantContext.Tenant.GetCurrencySymbol());
                // As with payments, the label for the refunded other amount is derived from the
                // refund's own other-payment type.
                RefundAdditionalLabel = OtherPaymentExtension.GetOtherPaymentTypeName(_sale.Refund.OtherPaymentType);
            }
        }
    }
}
