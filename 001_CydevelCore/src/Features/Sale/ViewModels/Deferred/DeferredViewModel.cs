/*
 * Drives the screen of deferred sales. It exposes the current sale service's sale list, keeps the
 * empty-state message, title and column count up to date, and asks the view to act through
 * ViewRequest objects. StartCommand subscribes to price list, department and sale-list changes and
 * then runs the one-time first start. StopCommand removes the same three handlers, so calls should
 * come in pairs. Inactive blocks opening a second sale as a dialog until SaleClosedCommand clears
 * it.
 */
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Db = Cydevel.Core.Database.AccountDatabase.Entities;

namespace Cydevel.Core.Features.Sale.ViewModels.Deferred
{
    public sealed class DeferredViewModel : NotifyObject
    {
        /// <summary>
        /// Tag carried by the empty-base message; ExplanatoryButtonClickedCommand compares against
        /// it to decide that its button starts synchronization.
        /// </summary>
        private const string _explanatoryEmptyBaseTag = "_explanatoryEmptyBaseTag";
        private readonly IUserService _userService;
        private readonly ICurrentSaleService _currentSaleService;
        private readonly ISaleRegistrationService _saleRegistrationService;
        private readonly IAppDeviceService _appDeviceService;
        private string _title;
        private string _subtitle;
        private ExplanatoryInfo _explanatoryInfo;
        private int _columnCount;

        /// <summary>
        /// Lets FirstStart do its work once per instance, even when StartCommand runs again after
        /// StopCommand.
        /// </summary>
        private bool _firstStart = true;

        private bool _inactive;

        public ViewRequest RefreshListRequested { get; } = new ViewRequest();

        public ViewRequest<Guid> ShowSaleRequested { get; } = new ViewRequest<Guid>();
        
        public ViewRequest StartSyncRequested { get; } = new ViewRequest();
        
        public ViewRequest<ToastRequestedArgs> ToastRequest { get; } = new ViewRequest<ToastRequestedArgs>();

        public DeferredViewModel(
            ISynchronizationTimeRepository synchronizationTimeRepository,
            ITimeConverter timeConverter,
            IPriceList priceList,
            IUserService userService,
            ISaleRegistrationService saleRegistrationService,
            IAppDeviceService appDeviceService,
            ICurrentSaleService currentSaleService)
        {
            SynchronizationTimeRepository = synchronizationTimeRepository;
            TimeConverter = timeConverter;
            PriceList = priceList;
            _userService = userService;
            _saleRegistrationService = saleRegistrationService;
            _appDeviceService = appDeviceService;
            _currentSaleService = currentSaleService;
        }

        public ISynchronizationTimeRepository SynchronizationTimeRepository { get; }

        public ITimeConverter TimeConverter { get; private set; }
        
        public IPriceList PriceList { get; }
        
        public IListData<Db.Sale> DeferredSales => _currentSaleService.Sales;

        public bool IsSplitScreenMode => _appDeviceService.IsSplitScreenMode;

        public CydevelView CydevelView => CydevelView.Deferred;

        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }

        public string Subtitle
        {
            get => _subtitle;
            set => Set(ref _subtitle, value);
        }

        public ExplanatoryInfo ExplanatoryInfo
        {
            get => _explanatoryInfo;
            set => Set(ref _explanatoryInfo, value);
        }

        public int ColumnCount
        {
            get => _columnCount;
            set => Set(ref _columnCount, value);
        }

        public bool Inactive
        {
            get => _inactive;
            set => Set(ref _inactive, value);
        }

        /// <summary>
        /// In dialog mode a request made while a dialog is already open is dropped. Inactive stays
        /// true until SaleClosedCommand. Non-dialog opening neither checks nor changes the flag.
        /// </summary>
        public void ShowSaleCommand(Db.Sale sale, bool asDialog)
        {
            if (asDialog) {
                if (Inactive) {
                    return;
                }

                Inactive = true;
            }

            ShowSaleRequested?.OnNext(sale.Id);
        }
        
        public void SaleClosedCommand() {
            Inactive = false;
        }        

        public void StartCommand()
        {
            PriceList.CollectionChanged += OnPriceListChanged;
            _userService.CurrentDepartmentChanged += UserServiceOnCurrentDepartmentChanged;

            // Any change to the sale list rebuilds the list and the empty-state message.
            _currentSaleService.Sales.CollectionChanged += DeferredSalesOnCollectionChanged;

            FirstStart();
        }

        private void DeferredSalesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshSales();
            UpdateTitle();
        }

        public void StopCommand()
        {
            PriceList.CollectionChanged -= OnPriceListChanged;
            _userService.CurrentDepartmentChanged -= UserServiceOnCurrentDepartmentChanged;
            
            _currentSaleService.Sales.CollectionChanged -= DeferredSalesOnCollectionChanged;
        }

        public void ConfigurationChangedCommand()
        {
            // Split screen shows two columns, otherwise one. The same rule is applied on first
            // start.
            ColumnCount = _appDeviceService.IsSplitScreenMode ? 2 : 1;
        }

        public void ExplanatoryButtonClickedCommand(string tag)
        {
            if (tag == _explanatoryEmptyBaseTag)
            {
                StartSyncRequested?.OnNext(null);
            }
        }

        /// <summary>
        /// The empty-base check runs on a background task so the caller is not held up while the
        /// database is queried. If the base is empty, a load prompt is shown instead of refreshing,
        /// so the "no deferred sales" message does not replace it.
        /// </summary>
        private async void FirstStart()
        {
            if (!_firstStart)
            {
                return;
            }

            _firstStart = false;

            ColumnCount = _appDeviceService.IsSplitScreenMode ? 2 : 1;

            UpdateTitle();

            bool isBaseEmpty = await Task.Factory.StartNew(() => SynchronizationTimeRepository.IsLocalBaseEmpty());

            if (isBaseEmpty)
            {
                ExplanatoryInfo = new ExplanatoryInfo(
                    CommonResources.explanatory_empty_base_title,
                    CommonResources.explanatory_empty_base_description,
                    CommonResources.explanatory_load_button,
                    null,
                    _explanatoryEmptyBaseTag,
                    ExplanatoryMessageType.None);
            }
            else
            {
                RefreshSales();
            }
        }

        /// <summary>
        /// Asks the view to redraw the list, then shows the "no deferred" message when there are
        /// zero sales, or clears the message when there are any. Setting null also removes an
        /// earlier empty-base prompt.
        /// </summary>
        private void RefreshSales()
        {
            RefreshListRequested?.OnNext(null);

            ExplanatoryInfo = _currentSaleService.Sales.Count == 0
                ? new ExplanatoryInfo(
                    CommonResources.explanatory_no_deferred_title,
                    CommonResources.explanatory_no_deferred_description,
                    string.Empty,
                    null,
                    null,
                    ExplanatoryMessageType.CommonDocument)
                : null;

            UpdateTitle();
        }

        /// <summary>
        /// A price list change only redraws the rows; the message and title are left as they are.
        /// </summary>
        private void OnPriceListChanged(object sender, EventArgs e)
        {
            RefreshListRequested?.OnNext(null);
        }

        private void UserServiceOnCurrentDepartmentChanged(object sender, AccountContext e)
        {
            RefreshSales();
        }

        /// <summary>
        /// Always sets the same resource string, so the repeated calls change nothing after the
        /// first.
        /// </summary>
        private void UpdateTitle()
        {
            Title = CommonResources.left_drawer_deferred_button;
        }
    }
}
