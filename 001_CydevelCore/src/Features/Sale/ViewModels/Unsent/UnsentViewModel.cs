/*
 * Drives a screen listing sales and refunds that have not been sent yet. It exposes bindable state
 * (title, subtitle, placeholder info, column count, send-button and refund-badge visibility) and
 * ViewRequest channels the view listens on. StartCommand subscribes to price-list, department,
 * sale and refund events, and StopCommand removes the same handlers, so the two must be called in
 * pairs. Each event leads to RefreshSales, RefreshRefunds or ApplySendButtonVisible, which
 * recompute state from the registration services' unsent collections. Only the first StartCommand
 * runs FirstStart, which checks on a task whether the local base is empty before loading the lists
 * and forcing sends.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

using Cydevel.Core.Database.AccountDatabase.Entities;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.Refund;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.Sale.ViewModels.Unsent
{
    using Sale = Cydevel.Core.Database.AccountDatabase.Entities.Sale;

    public sealed class UnsentViewModel : NotifyObject
    {
        private readonly IUserService _userService;
        private readonly ISaleRegistrationService _saleRegistrationService;
        private readonly IRefundRegistrationService _refundRegistrationService;
        private readonly IAppDeviceService _appDeviceService;

        public ViewRequest RefreshListRequested { get; } = new ViewRequest();

        public ViewRequest<Sale> ShowSaleRequested { get; } = new ViewRequest<Sale>();

        public ViewRequest StartSyncRequested { get; } = new ViewRequest();

        public ViewRequest<ToastRequestedArgs> ToastRequest { get; } = new ViewRequest<ToastRequestedArgs>();

        /// <summary>
        /// Tag given to the empty-base placeholder so ExplanatoryButtonClickedCommand can recognise
        /// its button; it is used only in an equality check.
        /// </summary>
        private const string _explanatoryEmptyBaseTag = "_explanatoryEmptyBaseTag";

        /// <summary>
        /// Only stores dependencies and subscribes to nothing, so the view model stays inert until
        /// StartCommand is called.
        /// </summary>
        public UnsentViewModel(ISynchronizationTimeRepository synchronizationTimeRepository, ITimeConverter timeConverter, IPriceList priceList,
                               IUserService userService, ISaleRegistrationService saleRegistrationService, IAppDeviceService appDeviceService, IRefundRegistrationService refundRegistrationService)
        {
            this.SynchronizationTimeRepository = synchronizationTimeRepository;
            this.TimeConverter = timeConverter;
            this.PriceList = priceList;
            _userService = userService;
            _saleRegistrationService = saleRegistrationService;
            _appDeviceService = appDeviceService;
            _refundRegistrationService = refundRegistrationService;
        }

        /// <summary>
        /// Keeps SendButtonVisible in step with the unsent sales collection while subscribed
        /// between StartCommand and StopCommand.
        /// </summary>
        private void UnsendedSalesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ApplySendButtonVisible();
        }

        public ISynchronizationTimeRepository SynchronizationTimeRepository { get; }

        public ITimeConverter TimeConverter { get; private set; }

        public IPriceList PriceList { get; }

        /// <summary>
        /// Expression-bodied, so each read goes to the sale service's current collection.
        /// </summary>
        public IListData<Sale> UnsentSales => _saleRegistrationService.UnsendedSales;

        public CydevelView CydevelView => CydevelView.Home;

        private string _title;

        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }

        private string _subtitle;

        public string Subtitle
        {
            get => _subtitle;
            set => Set(ref _subtitle, value);
        }

        private ExplanatoryInfo _explanatoryInfo;

        public ExplanatoryInfo ExplanatoryInfo
        {
            get => _explanatoryInfo;
            set => Set(ref _explanatoryInfo, value);
        }

        private int _columnCount;

        public int ColumnCount
        {
            get => _columnCount;
            set => Set(ref _columnCount, value);
        }

        /// <summary>
        /// Set while a sale is shown as a dialog, so a second dialog can't open until
        /// SaleClosedCommand clears it.
        /// </summary>
        private bool _inactive;

        public bool Inactive
        {
            get => _inactive;
            set => Set(ref _inactive, value);
        }

        private bool _sendButtonVisible;

        public bool SendButtonVisible
        {
            get => _sendButtonVisible;
            set => Set(ref _sendButtonVisible, value);
        }

        private string _unsentRefundsValue;

        public string UnsentRefundsValue
        {
            get => _unsentRefundsValue;
            set => Set(ref _unsentRefundsValue, value);
        }

        private bool _unsentRefundsVisible;

        public bool UnsentRefundsVisible
        {
            get => _unsentRefundsVisible;
            set => Set(ref _unsentRefundsVisible, value);
        }

        /// <summary>
        /// The button shows when either queue holds anything, e.g. 0 sales and 2 refunds gives
        /// true; only both queues being empty hide it.
        /// </summary>
        private void ApplySendButtonVisible()
        {
            this.SendButtonVisible = _saleRegistrationService.UnsendedSales.Count > 0 || _refundRegistrationService.UnsendedRefunds.Count > 0;
        }

        public string SendButtonTitle => CommonResources.send;

        public string UnsendedRefundsTitle => CommonResources.unsend_refunds_title;

        /// <summary>
        /// Asks both services to send everything queued, then raises the toast as soon as both
        /// calls return, whatever happens to the sends.
        /// </summary>
        public void SendCommand()
        {
            _saleRegistrationService.ForceAllSalesSending();
            _refundRegistrationService.ForceAllRefundsSending();

            ToastRequest.OnNext(new ToastRequestedArgs(CommonResources.attempt_to_send_sales));
        }

        public bool IsSplitScreenMode => _appDeviceService.IsSplitScreenMode;

        /// <summary>
        /// A dialog request is dropped while Inactive is set; otherwise Inactive is set before
        /// raising ShowSaleRequested. Non-dialog requests pass through whatever Inactive is and
        /// leave it unchanged.
        /// </summary>
        public void ShowSaleCommand(Sale sale, bool asDialog)
        {
            if (asDialog)
            {
                if (this.Inactive)
                {
                    return;
                }

                this.Inactive = true;
            }

            ShowSaleRequested?.OnNext(sale);
        }

        public void SaleClosedCommand()
        {
            this.Inactive = false;
        }

        /// <summary>
        /// Each call attaches every handler once more, so calls must alternate with StopCommand to
        /// avoid duplicate refreshes. ApplySendButtonVisible runs right after subscribing so the
        /// button reflects items queued before this call.
        /// </summary>
        public void StartCommand()
        {
            this.PriceList.CollectionChanged += OnPriceListChanged;
            _userService.CurrentDepartmentChanged += UserServiceOnCurrentDepartmentChanged;

            _saleRegistrationService.SaleRegistered += SaleRegistrationServiceOnSaleRegistered;
            _saleRegistrationService.SaleDeletedManually += SaleRegistrationServiceOnSaleDeletedManually;

            _refundRegistrationService.RefundRegistered += RefundRegistrationServiceOnRefundRegistered;

            _saleRegistrationService.UnsendedSales.CollectionChanged += UnsendedSalesOnCollectionChanged;
            _refundRegistrationService.UnsendedRefunds.CollectionChanged += UnsendedRefundsOnCollectionChanged;

            ApplySendButtonVisible();

            FirstStart();
        }

        private void UnsendedRefundsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ApplySendButtonVisible();
        }

        private void RefundRegistrationServiceOnRefundRegistered(object sender, EventArgs e)
        {
            RefreshRefunds();
        }

        /// <summary>
        /// Detaches exactly the handlers StartCommand attached. _firstStart stays false, so a later
        /// StartCommand skips the initial load and relies on the events alone.
        /// </summary>
        public void StopCommand()
        {
            this.PriceList.CollectionChanged -= OnPriceListChanged;
            _userService.CurrentDepartmentChanged -= UserServiceOnCurrentDepartmentChanged;

            _saleRegistrationService.SaleRegistered -= SaleRegistrationServiceOnSaleRegistered;
            _saleRegistrationService.SaleDeletedManually -= SaleRegistrationServiceOnSaleDeletedManually;

            _refundRegistrationService.RefundRegistered -= RefundRegistrationServiceOnRefundRegistered;

            _saleRegistrationService.UnsendedSales.CollectionChanged -= UnsendedSalesOnCollectionChanged;
            _refundRegistrationService.UnsendedRefunds.CollectionChanged -= UnsendedRefundsOnCollectionChanged;
        }

        /// <summary>
        /// Split-screen mode shows the list in two columns, otherwise in one; FirstStart applies
        /// the same rule.
        /// </summary>
        public void ConfigurationChangedCommand()
        {
            this.ColumnCount = _appDeviceService.IsSplitScreenMode ? 2 : 1;
        }

        /// <summary>
        /// Only the empty-base placeholder's button starts a sync; the no-reports placeholder
        /// passes an empty button caption, and any other tag is ignored.
        /// </summary>
        public void ExplanatoryButtonClickedCommand(string tag)
        {
            if (tag == _explanatoryEmptyBaseTag)
            {
                StartSyncRequested?.OnNext(null);
            }
        }

        /// <summary>
        /// Cleared before the first await in FirstStart, so a repeated StartCommand during the
        /// pending empty-base check still returns early.
        /// </summary>
        private bool _firstStart = true;

        /// <summary>
        /// Being async void, it lets StartCommand return before the empty-base check finishes;
        /// everything after the await resumes later.
        /// </summary>
        private async void FirstStart()
        {
            if (!_firstStart)
            {
                return;
            }

            _firstStart = false;

            this.ColumnCount = _appDeviceService.IsSplitScreenMode ? 2 : 1;
            this.UnsentRefundsVisible = false;

            UpdateTitle();

            // IsLocalBaseEmpty runs on a separate task so the caller isn't blocked. An empty base
            // shows the load placeholder and skips both refreshes and forced sends.
            if (await Task.Factory.StartNew(() => this.SynchronizationTimeRepository.IsLocalBaseEmpty()))
            {
                this.ExplanatoryInfo = new ExplanatoryInfo(CommonResources.explanatory_empty_base_title,
                                                            CommonResources.explanatory_empty_base_description,
                                                            CommonResources.explanatory_load_button,
                                                            tag: _explanatoryEmptyBaseTag);
            }
            else
            {
                // Both refreshes run before the forced sends, so the list, placeholder and refund
                // badge first show the queues as they were at start.
                RefreshSales();
                RefreshRefunds();

                _saleRegistrationService.ForceAllSalesSending();
                _refundRegistrationService.ForceAllRefundsSending();
            }
        }

        private void RefreshSales()
        {
            RefreshListRequested?.OnNext(null);
            // The no-reports placeholder appears only when both queues are empty; any unsent sale
            // or refund sets it to null so the list is shown.
            this.ExplanatoryInfo = _saleRegistrationService.UnsendedSales.Count == 0 && _refundRegistrationService.UnsendedRefunds.Count == 0
                ? new ExplanatoryInfo(CommonResources.explanatory_no_reports_title,
                                      CommonResources.explanatory_no_reports_description,
                                      "",
                                      explanatoryMessageType: ExplanatoryMessageType.NoReports)
                : null;

            UpdateTitle();
        }

        /// <summary>
        /// Same placeholder and title logic as RefreshSales, plus the refund badge, but without
        /// asking the view to redraw the sale list.
        /// </summary>
        private void RefreshRefunds()
        {
            this.ExplanatoryInfo = _saleRegistrationService.UnsendedSales.Count == 0 && _refundRegistrationService.UnsendedRefunds.Count == 0
                ? new ExplanatoryInfo(CommonResources.explanatory_no_reports_title,
                                      CommonResources.explanatory_no_reports_description,
                                      "",
                                      explanatoryMessageType: ExplanatoryMessageType.NoReports)
                : null;

            UpdateTitle();

            // Badge text is the refund count, e.g. 3 refunds give "3" with the badge visible,
            // while 0 hides it.
            this.UnsentRefundsValue = _refundRegistrationService.UnsendedRefunds.Count.ToString();
            this.UnsentRefundsVisible = _refundRegistrationService.UnsendedRefunds.Count > 0;
        }

        private void SaleRegistrationServiceOnSaleRegistered(object sender, EventArgs eventArgs)
        {
            RefreshSales();
        }

        private void SaleRegistrationServiceOnSaleDeletedManually(object sender, EventArgs eventArgs)
        {
            RefreshSales();
        }

        /// <summary>
        /// A price-list change only redraws the list; placeholder, subtitle and badge are left as
        /// they are.
        /// </summary>
        private void OnPriceListChanged(object sender, EventArgs eventArgs)
        {
            RefreshListRequested?.OnNext(null);
        }

        /// <summary>
        /// Refreshes both sides, because RefreshSales alone would leave the refund badge unchanged.
        /// </summary>
        private void UserServiceOnCurrentDepartmentChanged(object sender, AccountContext accountContext)
        {
            RefreshSales();
            RefreshRefunds();
        }

        /// <summary>
        /// The subtitle counts items and sums the four payment amounts over the unsent sales only,
        /// e.g. two sales with 3 and 2 items, paying 100 cash and 50 cashless + 40 bonus, give 5
        /// items and 190 with the tenant's currency symbol. With no unsent sales the subtitle is
        /// empty even if refunds are queued.
        /// </summary>
        private void UpdateTitle()
        {
            this.Title = FromAndroidResources.report_title;
            var unsentSales = _saleRegistrationService.UnsendedSales.GetList();
            if (unsentSales.Count != 0)
            {
                this.Subtitle = ValuesConverter.GetItemsCountPriceString(unsentSales.Sum(x => x.Items.Count),
                                                                         unsentSales.Sum(x =>
                                                                                             x.CashPayment + x.CashlessPayment + x.BonusPayment +
                                                                                             x.OtherPayment),
                                                                         this.PriceList.PartnerService.Tenant.GetCurrencySymbol());
            }
            else
            {
                this.Subtitle = string.Empty;
            }
        }
    }
}
