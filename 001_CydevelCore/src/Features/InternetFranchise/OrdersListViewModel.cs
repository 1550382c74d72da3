/*
 * Drives the screen that lists orders for the current department. StartCommand, a refresh or an
 * explanatory button leads into LoadOrders, which checks the local base and loads the price list.
 * GetOrdersStatusModelsList then fetches orders into _allModels and regroups them by status into
 * _models. The view reads _models through a list proxy and is told to reload after each regroup.
 * Problems are shown as ExplanatoryInfo whose tag decides what its button does. Department changes
 * are followed between StartCommand and StopCommand, and search filters the cached orders without
 * a server call.
 */
using Cydevel.Core.Database.AccountDatabase.Entities;
using Cydevel.Core.Database.AccountDatabase.Entities.InternetFranchise;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Cydevel.Core.Features.User;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace Cydevel.Core.Features.InternetFranchise
{
    public sealed class OrdersListViewModel : NotifyObject
    {
        /// <summary>
        /// The tags are constants so they can serve both as ExplanatoryInfo tags and as case labels
        /// in HandleExplanatoryClick; a new tag needs both places.
        /// </summary>
        private const string _explanatoryEmptyDatabaseTag   = "_explanatoryEmptyDatabaseTag";
        private const string _explanatoryNoElementsTag      = "_explanatoryNoElementsTag";
        private const string _explanatoryBadConnectionTag   = "_explanatoryBadConnectionTag";
        private readonly      ISynchronizationTimeRepository _synchronizationTimeRepository;



        private readonly IUserService _userService;
        private readonly IInternetFranchiseOrderService _internetFranchiseOrderService;
        private readonly IPriceList      _priceList;
        /// <summary>
        /// Full order list from the last successful fetch; search filters this cache and never
        /// calls the server.
        /// </summary>
        private List<Order> _allModels = new List<Order>();

        /// <summary>
        /// The proxy reads _models through a lambda, so it sees each reassignment of the field, but
        /// the view learns of it only after SourceChanged is raised with Reset.
        /// </summary>
        private readonly ListDataProxy<OrderItem> _listDataProxy;
        private          List<OrderItem>          _models = new List<OrderItem>();

        #region View requests

        public ViewRequest StartSyncRequested { get; } = new ViewRequest();

        public ViewRequest ShowPriceListRequested { get; } = new ViewRequest();

        public ViewRequest<ToastRequestedArgs> ToastRequested { get; } = new ViewRequest<ToastRequestedArgs>();

        public ViewRequest<Order> OpenOrderActivity { get; } = new ViewRequest<Order>();

        #endregion

        #region Time

        
        
        private string                _title;
        private ExplanatoryInfo       _explanatoryInfo;
        private bool                  _refreshing;
        private ProgressBarInfo       _progressBarInfo;
        private bool                  _inactive;
        /// <summary>
        /// True until the first LoadOrders in StartCommand completes; while it is true, FirstStart
        /// skips its own fetch.
        /// </summary>
        private bool                  _needReloadOrders;
        private bool                  _needChangeOrderStatus;
        private bool                  _searchButtonVisibility;

        private IAppThemeService _themeService;

        #endregion

        #region Constructors

        public OrdersListViewModel(ISynchronizationTimeRepository synchronizationTimeRepository,
                                   ITimeConverter                 timeConverter,
                                   IUserService                   userService,
                                   IInternetFranchiseOrderService internetFranchiseOrderService,
                                   IPriceList                     priceList,
                                   IAppThemeService               themeService)
        {
            _synchronizationTimeRepository = synchronizationTimeRepository;
            TimeConverter                  = timeConverter;
            _userService                   = userService;
            _internetFranchiseOrderService = internetFranchiseOrderService;
            _priceList                     = priceList;
            _themeService = themeService;

            _needReloadOrders      = true;
            _needChangeOrderStatus = false;

            _listDataProxy = new ListDataProxy<OrderItem>(() => _models);
        }

        public string PrimaryColor
        {
            get
            {
                return _themeService.SelectedTheme.PrimaryColor;
            }
        }

        #endregion

        #region Properties

        public IListData<OrderItem> Orders => _listDataProxy;

        public ITimeConverter TimeConverter { get; }

        public bool SearchButtonVisibility
        {
            get => _searchButtonVisibility;
            set => Set(ref _searchButtonVisibility, value);
        }

        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }


        public ExplanatoryInfo ExplanatoryInfo
        {
            get => _explanatoryInfo;
            set => Set(ref _explanatoryInfo, value);
        }

        public bool Refreshing
        {
            get => _refreshing;
            set => Set(ref _refreshing, value);
        }

        public bool Inactive
        {
            get => _inactive;
            set => Set(ref _inactive, value);
        }

        public ProgressBarInfo ProgressBarInfo
        {
            get => _progressBarInfo;
            set => Set(ref _progressBarInfo, value);
        }

        #endregion

        #region Commands

        #region App status processing commands

        /// <summary>
        /// FirstStart is not awaited; it leaves the first load of the order list to LoadOrders, so
        /// only one load runs on the first start.
        /// </summary>
        public async void StartCommand()
        {
           FirstStart();
            // The handler is added on every start and removed only in StopCommand, so each
            // StartCommand must be paired with StopCommand or the handler runs more than once per
            // department change.
            _userService.CurrentDepartmentChanged += UserServiceOnCurrentDepartmentChanged;

            if(_needReloadOrders)
            {
                // The flag is cleared only after the load finishes, so later starts take the
                // FirstStart path, which refetches orders without the progress dialog or the price
                // list load.
                await LoadOrders(false);
                _needReloadOrders = false;
                return;
            }

            if(_needChangeOrderStatus)
            {
                _needChangeOrderStatus = false;
            }
        }

        private async void UserServiceOnCurrentDepartmentChanged(object sender, AccountContext eventArgs)
        {
            // Departments that are not pickup points do not load orders; the view is asked to show
            // the price list instead.
            if(!_userService.CurrentDepartment.IsPickupPoint)
            {
                ShowPriceListRequested?.OnNext(null);
                return;
            }
            await LoadOrders(false);
        }

        #endregion

        #region Button pressed processing commands

        public void OrderClickedCommand(Order order)
        {
            // Inactive blocks a second click from opening another order until OrderClosedCommand
            // clears it.
            if(Inactive)
            {
                return;
            }
            Inactive = true;

            OpenOrderActivity?.OnNext(order);
        }

        public void OrderClosedCommand()
        {
            Inactive = false;
        }

        public void SearchCommand(string text)
        {
            var data = Order.Search(_allModels, text);
            // A null or empty text shows all cached orders; otherwise only the matches from
            // Order.Search are regrouped.
            _models = WriteSortedDataToOrderItems(string.IsNullOrEmpty(text) ? _allModels : data);
            // With no matches, the no-orders message has no button text and no tag, so a click on
            // it reaches the default case in HandleExplanatoryClick and does nothing; the search
            // button is hidden while the list is empty.
            ExplanatoryInfo = _models.Count == 0 ? new ExplanatoryInfo(CommonResources.explanatory_no_orders_title,
                                                                       string.Empty,
                                                                       "",
                                                                       explanatoryMessageType: ExplanatoryMessageType.NoReports) : null;
            SearchButtonVisibility = _models.Count != 0;
            _listDataProxy.SourceChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void StopCommand()
        {
            _userService.CurrentDepartmentChanged -= UserServiceOnCurrentDepartmentChanged;
        }

        public async void StartRefreshing()
        {
            Refreshing = true;
            // Refresh loads without the progress dialog; afterwards the search button shows only
            // if no explanatory message is left.
            await LoadOrders(true);
            Refreshing = false;
            SearchButtonVisibility = ExplanatoryInfo == null;
        }

        #endregion

        #region Logic commands

        private async void FirstStart()
        {
            Title                  = FromAndroidResources.orders_title;
            // The check runs before the first await, so it sees _needReloadOrders as StartCommand
            // left it: on the first start it is still true and no fetch runs here.
            if(!_needReloadOrders && !_synchronizationTimeRepository.IsLocalBaseEmpty())
            {
                await GetOrdersStatusModelsList();
            }
        }

        private async Task LoadOrders(bool withoutProgressBar)
        {
            // With an empty local base nothing is fetched; the message's button carries the
            // empty-database tag, which leads to a sync request.
            if(_synchronizationTimeRepository.IsLocalBaseEmpty())
            {
                ExplanatoryInfo = new ExplanatoryInfo(CommonResources.explanatory_empty_base_title,
                                                      CommonResources.explanatory_empty_base_description,
                                                      CommonResources.explanatory_load_button,
                                                      tag: _explanatoryEmptyDatabaseTag,
                                                      explanatoryMessageType: ExplanatoryMessageType.EmptyStore);
                SearchButtonVisibility = false;
                return;
            }

            Refreshing      = false;
            // Clearing the old message first lets GetOrdersStatusModelsList alone decide whether
            // one is shown, which the search button check at the end relies on.
            ExplanatoryInfo = null;

            if(!withoutProgressBar)
            {
                ProgressBarInfo = new ProgressBarInfo(FromAndroidResources.order_loading,
                                                      ProgressBarInfo.ProgressBarType.Dialog,
                                                      null);
            }

            await _priceList.GetReadyList();
            await GetOrdersStatusModelsList();
            if(!withoutProgressBar)
            {
                // The dialog is closed after a failed fetch too, since GetOrdersStatusModelsList
                // reports a failed Result through ExplanatoryInfo.
                ProgressBarInfo = null;
            }

            SearchButtonVisibility = ExplanatoryInfo == null;
        }

        private async Task GetOrdersStatusModelsList()
        {
            var result = await _internetFranchiseOrderService.GetIFOrders();
            if(result.Success)
            {
                _allModels = result.Value;
                // An empty result still falls through to rebuild _models, so any orders shown
                // before are replaced by an empty list.
                if(_allModels.Count == 0)
                {
                    ExplanatoryInfo = new ExplanatoryInfo(CommonResources.explanatory_no_orders_title,
                                                          string.Empty,
                                                          CommonResources.explanatory_load_button,
                                                          tag: _explanatoryNoElementsTag,
                                                          explanatoryMessageType: ExplanatoryMessageType.NoReports);
                    SearchButtonVisibility = false;
                }
            }
            else
            {
                // On failure the method returns before touching _models, so the previous list
                // stays in place behind the bad-connection message, whose button retries the load.
                ExplanatoryInfo = new ExplanatoryInfo(CommonResources.explanatory_bad_connection_title,
                                                      result.Error,
                                                      CommonResources
                                                          .explanatory_repeat_button,
                                                      tag: _explanatoryBadConnectionTag,
                                                      explanatoryMessageType: ExplanatoryMessageType.BadConnection);
                SearchButtonVisibility = false;
                return;
            }
           
           
            _models = new List<OrderItem>();
            _models = WriteSortedDataToOrderItems(_allModels);

            _listDataProxy.SourceChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }


        /// <summary>
        /// Order.SortOrdersByStatus splits the orders into an in-work list and a ready list, and
        /// one OrderItem is built for each non-empty list, in-work first. For example, three
        /// in-work orders and no ready ones give a single InWork item, and no orders give an empty
        /// list.
        /// </summary>
        private List<OrderItem> WriteSortedDataToOrderItems(List<Order> orders)
        {
            var orderItems = new List<OrderItem>();
            // Write in work orders
            Order.SortOrdersByStatus(orders, out var dataInWork, out var dataReady);
            if(dataInWork.Count != 0)
            {
                orderItems.Add(new OrderItem(new ListDataProxy<Order>(() => dataInWork), OrderStatus.InWork));
            }

            if(dataReady.Count != 0)
            {
                orderItems.Add(new OrderItem(new ListDataProxy<Order>(() => dataReady), OrderStatus.Ready));
            }
            return orderItems;
        }



        public async void HandleExplanatoryClick(string tag)
        {
            switch(tag)
            {
                // The view is asked to synchronize instead of reloading, because LoadOrders would
                // stop at the same empty-base check.
                case _explanatoryEmptyDatabaseTag:
                    StartSyncRequested?.OnNext(null);
                    return;
                case _explanatoryNoElementsTag:
                case _explanatoryBadConnectionTag:
                    await LoadOrders(false);
                    return;
                // Any other tag, including the untagged search message, is ignored.
                default:
                    return;
            }
        }

        #endregion

        #endregion
    }
}
