/*
 * Presents one completed sale as bindable strings and visibility flags for a detail screen.
 * InitCommand stores the view kind, the sale and whether to show the sale number. StartCommand
 * then fills every label and amount once, through FirstStart → SetInfo → Update, which in turn
 * calls the payment, refund, trade point and bonus setters. Amounts are formatted with the current
 * tenant's currency symbol, and rows for amounts that are not positive are hidden. Closing is
 * signalled through CloseRequested, which is raised on back press, when SetInfo gets no sale, and
 * after OnSafeInvokeException handles an exception.
 */
using System;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.AccountDatabase.Entities.Logic;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using MethodBoundaryAspect.Fody.Attributes;

namespace Cydevel.Core.Features.Statistics
{
    [SafeInvoke]
    public sealed class StatisticCompletedSaleViewModel : NotifyObject
    {
        /// <summary>
        /// Signal for the host view to close the screen. It is raised from BackPressedCommand, from
        /// SetInfo on a null sale and from OnSafeInvokeException.
        /// </summary>
        public ViewRequest CloseRequested { get; } = new ViewRequest();
        public ViewRequest RefreshListRequested { get; } = new ViewRequest();
        
        private StatisticSale _sale;
        private bool _showCheckNumber;
        private CydevelView _cydevelView;
        
        private bool _cashPaymentLayoutVisibility;
        private bool _cashlessPaymentLayoutVisibility;
        private bool _cashRefundPaymentLayoutVisibility;
        private bool _cashlessRefundPaymentLayoutVisibility;
        private bool _bonusPaymentLayoutVisibility;
        /// <summary>
        /// Guards FirstStart so values are computed only on the first StartCommand; later starts
        /// keep what is already shown.
        /// </summary>
        private bool _isFirstStart = true;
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
        private readonly IGlobalAlertDialogService _globalAlertDialogService;
        private readonly IAnalyticsService _analyticsService;
        private bool _additionalPaymentLayoutVisibility;
        private string _additionalLabel;
        private string _additionalPayment;
        private bool _additionalRefundPaymentLayoutVisibility;
        private string _refundAdditionalLabel;
        private string _additionalRefund;
        /// <summary>
        /// Source of the currency symbol used by every formatted amount below.
        /// </summary>
        private readonly TenantContext _tenantContext;

        public StatisticCompletedSaleViewModel(IGlobalAlertDialogService globalAlertDialogService,
            IAnalyticsService analyticsService,
            TenantContext tenantContext)
        {
            _globalAlertDialogService = globalAlertDialogService ??
                                        throw new ArgumentNullException(nameof(globalAlertDialogService));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _tenantContext = tenantContext ?? throw new ArgumentNullException(nameof(tenantContext));
        }

        /// <summary>
        /// Sends the exception in args to analytics and shows its text in a global alert. The empty
        /// catch swallows a failure in either call, and the finally block requests closing in every
        /// case.
        /// </summary>
        public void OnSafeInvokeException(MethodExecutionArgs args)
        {
            try
            {
                _analyticsService.Error(args.Exception, false);
                // Null-conditional: with no exception attached, the dialog gets null text instead
                // of this line throwing.
                _globalAlertDialogService.ShowDialog(args.Exception?.ToString());
            }
            catch
            {
            }
            finally
            {
                CloseRequested.OnNext();
            }
        }
        
        public IListData<StatisticItem> Items { get; private set; }
        public StatisticSale Sale => _sale;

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

        public bool AdditionalPaymentLayoutVisibility
        {
            get => _additionalPaymentLayoutVisibility;
            set => Set(ref _additionalPaymentLayoutVisibility, value);
        }

        public bool CashlessPaymentLayoutVisibility
        {
            get => _cashlessPaymentLayoutVisibility;
            set => Set(ref _cashlessPaymentLayoutVisibility, value);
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

        /// <summary>
        /// Must run before StartCommand, because FirstStart reads the view kind, sale and flag
        /// stored here.
        /// </summary>
        public void InitCommand(CydevelView view, StatisticSale sale, bool showCheckNumber)
        {
            _cydevelView = view;
            _sale = sale;
            _showCheckNumber = showCheckNumber;

            // The delegate reads the _sale field when called, not when created, so it follows the
            // sale that SetInfo later assigns.
            Items = new ListDataProxy<StatisticItem>(() => _sale.Items);
        }

        public void StartCommand()
        {
            FirstStart();
        }

        public void BackPressedCommand()
        {
            ProcessCancelButtonClick();
        }

        /// <summary>
        /// Back handling only requests closing; nothing is saved or reverted.
        /// </summary>
        void ProcessCancelButtonClick()
        {
            CloseRequested?.OnNext();
        }

        private void FirstStart()
        {
            if (!_isFirstStart)
                return;

            _isFirstStart = false;

            // With showCheckNumber set, the sale number is formatted into the title resource;
            // otherwise the generic sale title is used.
            Title = _showCheckNumber
                ? string.Format(Resources.Strings.FromAndroidResources.sale_sended_title, _sale.Number)
                : Resources.Strings.CommonResources.sale;
            // Some captions get a trailing colon here, while the cash and cashless captions are
            // used exactly as the resource gives them.
            TradePointLabel = Resources.Strings.CommonResources.common_tradepoint + ":";
            TotalLabel = Resources.Strings.CommonResources.common_paid + ":";
            CashLabel = Resources.Strings.FromAndroidResources.sale_cash;
            CashlessLabel = Resources.Strings.FromAndroidResources.sale_cashless;
            BonusLabel = Resources.Strings.FromAndroidResources.sale_bonus + ":";
            RefundTotalLabel = Resources.Strings.FromAndroidResources.refunded_text + ":";
            RefundCashLabel = Resources.Strings.FromAndroidResources.sale_cash;
            RefundCashlessLabel = Resources.Strings.FromAndroidResources.sale_cashless;
            // Fills all amount strings before the visibility flags below are set.
            SetInfo(_sale);

            // Each row shows only for a strictly positive amount. For example, a sale paid 0 in
            // cash and 150 cashless shows only the cashless row; zero and negative amounts are
            // both hidden.
            CashPaymentLayoutVisibility = _sale.PaymentCash > 0.0M;
            CashlessPaymentLayoutVisibility = _sale.PaymentCashless > 0.0M;
            AdditionalPaymentLayoutVisibility = _sale.PaymentOther > 0.0M;
            CashRefundPaymentLayoutVisibility = _sale.RefundCash > 0.0M;
            CashlessRefundPaymentLayoutVisibility = _sale.RefundCashless > 0.0M;
            // The bonus row is hidden here whatever PaymentBonus is, even though its text is
            // filled.
            BonusPaymentLayoutVisibility = false;
            AdditionalRefundPaymentLayoutVisibility = _sale.RefundOther > 0.0M;
        }

        public void StopCommand()
        {
        }

        /// <summary>
        /// Replaces _sale with the argument, then refreshes every formatted value, the trade point
        /// and the bonus text. A null sale only raises CloseRequested and leaves all values as they
        /// were.
        /// </summary>
        private void SetInfo(StatisticSale sale)
        {
            if (sale == null)
            {
                CloseRequested?.OnNext();
                return;
            }

            _sale = sale;

            Update();
            SetTradePoint();
            SetBonusView();
        }

        /// <summary>
        /// The outlet name is shown only in the MySales view. In other views TradePoint keeps its
        /// previous value and its row is hidden.
        /// </summary>
        private void SetTradePoint()
        {
            if (_cydevelView == CydevelView.MySales)
                TradePoint = _sale.OutletTitle;

            TradePointLayoutVisibility = _cydevelView == CydevelView.MySales;
        }

        /// <summary>
        /// Bonus is left out of the paid total. For example, 100 cash + 50 cashless + 20 other with
        /// 30 bonus gives a Total of 170 plus the currency symbol.
        /// </summary>
        private void SetTotalPriceToView()
        {
            Total = ValuesConverter.GetFormatPriceWithCurrency(_sale.PaymentCash + _sale.PaymentCashless + _sale.PaymentOther, _tenantContext.Tenant.GetCurrencySymbol());
        }

        /// <summary>
        /// Order matters for BonusPayment: SetPaymentViews assigns it unconditionally after the
        /// view-dependent helpers, so every view ends with PaymentBonus formatted.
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
        /// Fills the bonus text for the Base and Home views. SetBonusView covers every view except
        /// Base, so Home is filled by both helpers.
        /// </summary>
        private void SetBonusViewForBaseOrHome()
        {
            if (_cydevelView == CydevelView.Base || _cydevelView == CydevelView.Home)
            {
                BonusPayment = ValuesConverter.GetFormatPriceWithCurrency(_sale.PaymentBonus, _tenantContext.Tenant.GetCurrencySymbol());
            }
        }

        private void SetBonusView()
        {
            if (_cydevelView != CydevelView.Base)
            {
                BonusPayment = ValuesConverter.GetFormatPriceWithCurrency(_sale.PaymentBonus, _tenantContext.Tenant.GetCurrencySymbol());
            }
        }

        /// <summary>
        /// AdditionalLabel takes its caption from GetOtherPaymentTypeName, so the extra payment row
        /// is named after the kind of payment the sale used.
        /// </summary>
        private void SetPaymentViews()
        {
            SetTotalPriceToView();
            CashPayment = ValuesConverter.GetFormatPriceWithCurrency(_sale.PaymentCash, _tenantContext.Tenant.GetCurrencySymbol());
            CashlessPayment = ValuesConverter.GetFormatPriceWithCurrency(_sale.PaymentCashless, _tenantContext.Tenant.GetCurrencySymbol());
            BonusPayment = ValuesConverter.GetFormatPriceWithCurrency(_sale.PaymentBonus, _tenantContext.Tenant.GetCurrencySymbol());
            AdditionalPayment = ValuesConverter.GetFormatPriceWithCurrency(_sale.PaymentOther, _tenantContext.Tenant.GetCurrencySymbol());
            AdditionalLabel = _sale.PaymentOtherPaymentType.GetOtherPaymentTypeName() + ":";
        }

        /// <summary>
        /// The total refund comes from the sale's GetRefundsPrice. Its absolute value is compared,
        /// so a negative total still shows the refund block.
        /// </summary>
        private void SetRefundViews()
        {
            var totalRefundPrice = _sale.GetRefundsPrice();

            RefundLayoutVisibility = Math.Abs(totalRefundPrice) >= 0.00001M;

            // A total within 0.00001 of zero (for example 0) keeps the block hidden, and the
            // refund strings keep their previous values.
            if (Math.Abs(totalRefundPrice) <= 0.00001M)
                return;

            TotalRefund = ValuesConverter.GetFormatPriceWithCurrency(totalRefundPrice, _tenantContext.Tenant.GetCurrencySymbol());
            CashRefund = ValuesConverter.GetFormatPriceWithCurrency(_sale.RefundCash, _tenantContext.Tenant.GetCurrencySymbol());
            CashlessRefund = ValuesConverter.GetFormatPriceWithCurrency(_sale.RefundCashless, _tenantContext.Tenant.GetCurrencySymbol());
            AdditionalRefund = ValuesConverter.GetFormatPriceWithCurrency(_sale.RefundOther, _tenantContext.Tenant.GetCurrencySymbol());
            TotalRefund = ValuesConverter.GetFormatPriceWithCurrency(totalRefundPrice, _tenantContext.Tenant.GetCurrencySymbol());
            CashRefund = ValuesConverter.GetFormatPriceWithCurrency(_sale.RefundCash, _tenantContext.Tenant.GetCurrencySymbol());
            CashlessRefund = ValuesConverter.GetFormatPriceWithCurrency(_sale.RefundCashless, _tenantContext.Tenant.GetCurrencySymbol());
            // Built like AdditionalLabel, but from RefundOtherPaymentType.
            RefundAdditionalLabel = _sale.RefundOtherPaymentType.GetOtherPaymentTypeName() + ":";
        }
    }
}
