/*
 * Shows a list of sales that can be refunded and connects it to RefundViewModel: it flattens the
 * view model's Sales into Items2, passes clicks and dialog results to view-model commands, and
 * turns view-model events and property changes into dialogs, toolbar buttons and panel visibility.
 * Dialogs go into MainContainerGrid, the window's HostGrid, or the RefundItem panel that holds the
 * per-item and refund-all windows. OnLoaded takes the hosting NavigationWindow, sets up the
 * toolbar, binds and then starts the view model. OnUnloaded stops the view model, disposes the
 * bindings and drops the window. Handlers that use NavigationWindow depend on binding happening
 * only after it is set.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Refund;
using Cydevel.Core.Features.Statistics;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Item.ViewModels.Sale.Features;
using Cydevel.Core.Resources.Strings;
using Cydevel.Core.Features.Sale.ViewModels.Item;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Features.Sale;
using Cydevel.Wpf.Helpers;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Statistics;

namespace Cydevel.Wpf.Features.Refund
{
    public partial class RefundsPage : Page
    {
        /// <summary>
        /// Resolved from the account's resolver; its commands take every user action and its events
        /// and properties drive the UI.
        /// </summary>
        private readonly RefundViewModel _viewModel;
        /// <summary>
        /// Gathers the subscriptions made in BindViewModel so that UnbindViewModel can remove them
        /// all with one Dispose.
        /// </summary>
        private readonly Disposable _binds = new Disposable();
        /// <summary>
        /// The same button instances are added and removed every time, so the Contains and Remove
        /// checks in the visibility handlers work on these exact objects.
        /// </summary>
        private readonly ToolbarButtonModel _refreshButtonModel;
        private readonly ToolbarButtonModel _dateRangeButtonModel;
        private readonly ToolbarButtonModel _ucsBackMoneyButtonModel;

        /// <summary>
        /// A flat list of mixed types. For each sale it holds, in order: the sale's list view
        /// model, one element per sale item, a RefundAllItemElement if any item can be returned,
        /// then a SeparatorStub. A sale with two items, one of them returnable, gives five entries.
        /// </summary>
        public ObservableCollection<object> Items2 { get; } = new ObservableCollection<object>();

        public RefundsPage(AccountContext accountContext, TenantContext tenantContext)
        {
            _viewModel = accountContext.Resolver.Resolve<RefundViewModel>();
            AccountContext = accountContext;
            TenantContext = tenantContext;

            InitializeComponent();
            // Markup bindings resolve against the page itself, not against the view model.
            DataContext = this;

            // The handler ignores what changed and rebuilds the whole list, so an add, a remove
            // and a reset all have the same effect.
            _viewModel.Sales.CollectionChanged += SalesOnCollectionChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            TimeConverter = _viewModel.TimeConverter;

            // Only the refresh button goes on the toolbar at load; the date-range and return-money
            // buttons are added and removed later by the visibility handlers.
            _refreshButtonModel = new ToolbarButtonModel(100, CommonResources.common_update, MaterialDesignThemes.Wpf.PackIconKind.Sync, () => _viewModel.StartRefreshingCommand(false));
            _dateRangeButtonModel = new ToolbarButtonModel(101, CommonResources.common_date_range, MaterialDesignThemes.Wpf.PackIconKind.CalendarMonthOutline, () => _viewModel.ShowRangeDialogCommand());
            _ucsBackMoneyButtonModel = new ToolbarButtonModel(102, CommonResources.ucs_return_money_to_client, MaterialDesignThemes.Wpf.PackIconKind.ExportVariant, () => _viewModel.UcsReturnMoneyCommand());
        }

        /// <summary>
        /// Rebuilds Items2 from scratch through the dispatcher, so the rebuild runs on the UI
        /// thread even when the Sales change is raised elsewhere. ViewModelOnRefreshListRequested
        /// also calls this method.
        /// </summary>
        private void SalesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            Application.Current.Dispatcher.RunOnUiThread(() =>
            {
                // Clicked is detached from the old item elements before the clear, so elements
                // that leave the list no longer call SaleItemElementOnClicked.
                foreach (var item in Items2)
                {
                    if (item is StatisticSaleItemElement saleItemElement)
                    {
                        saleItemElement.Clicked -= SaleItemElementOnClicked;
                    }
                }

                Items2.Clear();

                foreach (var item in _viewModel.Sales)
                {
                    var viewModel = new StatisticSaleListElementViewModel(AccountContext, _viewModel.TimeConverter, TenantContext, false, false)
                    {
                        Sale = item
                    };
                    Items2.Add(viewModel);
                    foreach(var saleItemElement in viewModel.SaleItems)
                    {
                        saleItemElement.Clicked += SaleItemElementOnClicked;
                        Items2.Add(saleItemElement);
                    }
                    
                    // A refund-all entry appears only when at least one item of this sale has
                    // CanBeReturned set.
                    if(viewModel.SaleItems.Any(t => t.CanBeReturned))
                    {
                        var element = new RefundAllItemElement(viewModel.Sale);
                        element.RefundAllClicked += OnRefundAllClicked;
                        Items2.Add(element);
                    }
                    
                    // Every sale ends with a separator, whether or not it has items.
                    Items2.Add(new SeparatorStub());
                }
            });
        }

        private void OnRefundAllClicked(object sender, StatisticSale sale)
        {
            _viewModel.RefundAllClickedCommand(sale);
        }

        /// <summary>
        /// Clicks on items already refunded are ignored. The owning sale is found by scanning
        /// Items2 for the list view model whose Sale.Items contains the clicked item. The item's
        /// position in that array becomes the index; clicking a sale's third item gives 2. If no
        /// sale matches, a null sale and index 0 are passed on.
        /// </summary>
        private void SaleItemElementOnClicked(object sender, StatisticSaleItemElement saleItemElement)
        {
            if (saleItemElement.SaleItem.IsRefunded)
            {
                return;
            }
            
            var listItem = Items2.FirstOrDefault(x => x is StatisticSaleListElementViewModel element && element.Sale.Items.Any(y => y == saleItemElement.SaleItem));
            var sale = (listItem as StatisticSaleListElementViewModel)?.Sale;
            var saleItemIndex = sale == null ? 0 : Array.IndexOf(sale.Items, saleItemElement.SaleItem);
            
            // Clears any refund window still in the panel before the view model is asked to open a
            // new one.
            if (RefundItem.Children.Count != 0)
                RefundItem.Children.Clear();
            
            _viewModel.ListItemClickedCommand(sale, saleItemIndex);
        }

        public AccountContext AccountContext { get; }

        public TenantContext TenantContext { get; }

        public ITimeConverter TimeConverter { get; }

        public NavigationWindow NavigationWindow { get; private set; }

        /// <summary>
        /// Restores the search view, which this page may have hidden through
        /// SearchButtonVisibility, then stops the view model and removes the bindings.
        /// NavigationWindow is cleared last because the earlier steps may still use it.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (NavigationWindow?.ToolbarSearchView != null)
                NavigationWindow.ToolbarSearchView.Visibility = Visibility.Visible;
            _viewModel.StopCommand();
            UnbindViewModel();
            NavigationWindow = null;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // The cast throws if the host window is of another type. If the page is not in a
            // window the value is null, and the ?. calls below do nothing.
            NavigationWindow = (NavigationWindow)Window.GetWindow(this);
            // Removes toolbar buttons left by whatever was shown before, then adds this page's
            // refresh button.
            NavigationWindow?.ToolbarButtons.Clear();
            NavigationWindow?.ToolbarButtons.Add(_refreshButtonModel);

            // Binding comes after NavigationWindow is set because the handlers and the search
            // subscription use it. StartCommand comes after binding so events raised while
            // starting are received.
            BindViewModel();
            _viewModel.StartCommand();
            RefundItemLabel.Content = CommonResources.refund_second_screen_title;
        }

        /// <summary>
        /// The scan dialog covers MainContainerGrid. When it closes, the scan result and the
        /// description from the request go back to the view model, then the dialog is removed.
        /// </summary>
        private void ViewModelOnScanMarkingCodeRequested((string title, string description) e)
        {
            var dialog = new ScanMarkingCodeDialog(AccountContext, e.title, true);
            dialog.ScanDialogClosed += (s, a) =>
            {
                _viewModel.MarkingCodeScannedCommand(a, e.description);
                MainContainerGrid.Children.Remove(dialog);
            };
            MainContainerGrid.Children.Add(dialog);
        }

        /// <summary>
        /// Closing removes the dialog without telling the view model. OK sends the entered sum
        /// first and then removes the dialog.
        /// </summary>
        private void ViewModelOnBackMoneyDialogRequested()
        {
            var dialog = new BackMoneyControl(_viewModel.SoftKeyboardOn);
            dialog.OnCloseRequested += (s, a) =>
            {
                MainContainerGrid.Children.Remove(dialog);
            };
            dialog.OnOkRequested += (sender, sum) =>
            {
                _viewModel.BackMoneyEnteredCommand(sum);
                MainContainerGrid.Children.Remove(dialog);
            };

            MainContainerGrid.Children.Add(dialog);
        }

        /// <summary>
        /// Clears and collapses the panel only if it has content; an empty panel keeps its current
        /// visibility.
        /// </summary>
        private void ViewModelOnCloseRefundDialogRequested(object a)
        {
            if (RefundItem.Children.Count != 0)
            {
                RefundItem.Children.Clear();
                RefundItem.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The dialog is removed from the window's HostGrid on any result; the result itself is not
        /// passed on here.
        /// </summary>
        private void ViewModelOnConfirmDialogRequested(ConfirmDialogRequestedArgs e)
        {
            var dialog = new ConfirmDialog(e, null);
            dialog.ConfirmDialogResulted += result =>
            {
                NavigationWindow.HostGrid.Children.Remove(dialog);
            };
            NavigationWindow.HostGrid.Children.Add(dialog);
        }

        /// <summary>
        /// Clears the panel first so only one refund window is shown. Both kinds of refund window
        /// report through OnRefunded.
        /// </summary>
        private void ViewModelOnRefundAllDialogRequested(RefundAllDialogArgs e)
        {
            if (RefundItem.Children.Count != 0)
                RefundItem.Children.Clear();
            var refundAllWindow = new RefundAllWindow(AccountContext, e.Sale, e.Refund);
            refundAllWindow.OnRefunded += OnRefunded;
            RefundItem.Children.Add(refundAllWindow);
            RefundItem.Visibility = Visibility.Visible;
        }

        private void UnbindViewModel()
        {
            _binds.Dispose();
        }

        private void ViewModelOnShowCameraPermissionDialogRequested(ConfirmDialogRequestedArgs e)
        {
        }

        private void ViewModelOnScannerRequested(object a)
        {
        }

        /// <summary>
        /// This handler adds without clearing; SaleItemElementOnClicked clears RefundItem before it
        /// calls ListItemClickedCommand.
        /// </summary>
        private void ViewModelOnRefundDialogRequested(RefundOpenEventArgs e)
        {
            var refundItemWindow = new RefundItemWindow(AccountContext, e.Sale, e.SaleItemIndex);
            refundItemWindow.OnRefunded += OnRefunded;
            RefundItem.Children.Add(refundItemWindow);
            RefundItem.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Reuses the full rebuild; the Reset arguments are only there to fit the handler's
        /// signature.
        /// </summary>
        private void ViewModelOnRefreshListRequested(object a)
        {
            SalesOnCollectionChanged(this,
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Always reports the camera as available.
        /// </summary>
        private void ViewModelOnCheckPermissionRequested(RefundViewModel.CheckPermissionRequestedArgs args)
        {
            args.CameraAvailable = true;
        }

        private void ViewModelOnStartSyncRequested(object a)
        {
            NavigationWindow.StartSynchronization();
        }

        /// <summary>
        /// Sends back the tag given to the last ExplanatoryControl.Show call.
        /// </summary>
        private void ExplanatoryControl_OnButtonClicked(object sender, EventArgs e)
        {
            _viewModel.ExplanatoryButtonClickedCommand(ExplanatoryControl.ExplanatoryTag);
        }

        /// <summary>
        /// Hides the panel but leaves the refund window in it; the next open or close request
        /// clears it. The optional sale result goes to the view model.
        /// </summary>
        private void OnRefunded(object sender, Maybe<StatisticSale> maybe)
        {
            RefundItem.Visibility = Visibility.Collapsed;
            _viewModel.RefundItemResultCommand(maybe);
        }

        private void ViewModelOnTitleChanged(PropertyChangedEventArgs a)
        {
            NavigationWindow.ToolbarTitle = _viewModel.Title;
        }

        private void ViewModelOnSubtitleChanged(PropertyChangedEventArgs a)
        {
            NavigationWindow.ToolbarSubtitle = _viewModel.Subtitle;
        }

        private void ViewModelOnSearchButtonVisibilityChanged(PropertyChangedEventArgs a)
        {
            // Skips the update when there is no window or search view.
            if (NavigationWindow?.ToolbarSearchView != null)
                NavigationWindow.ToolbarSearchView.Visibility = _viewModel.SearchButtonVisibility ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The Contains check stops a second copy of the button being added when the flag turns
        /// true more than once. Remove on a button that is not present just returns false.
        /// </summary>
        private void ViewModelOnUcsReturnMoneyVisibilityChanged(PropertyChangedEventArgs a)
        {
            if (_viewModel.UcsReturnMoneyVisibility)
            {
                if (!NavigationWindow.ToolbarButtons.Contains(_ucsBackMoneyButtonModel))
                    NavigationWindow.ToolbarButtons.Add(_ucsBackMoneyButtonModel);
            }
            else
            {
                NavigationWindow.ToolbarButtons.Remove(_ucsBackMoneyButtonModel);
            }
        }

        private void ViewModelOnSelectRangeButtonVisibilityChanged(PropertyChangedEventArgs a)
        {
            // Returns early when the page is not in a window.
            if (NavigationWindow == null)
                return;

            if (_viewModel.SelectRangeButtonVisibility)
            {
                if (!NavigationWindow.ToolbarButtons.Contains(_dateRangeButtonModel))
                    NavigationWindow.ToolbarButtons.Add(_dateRangeButtonModel);
            }
            else
            {
                NavigationWindow.ToolbarButtons.Remove(_dateRangeButtonModel);
            }
        }

        private void ViewModelOnExplanatoryInfoChanged(PropertyChangedEventArgs a)
        {
            // A null info hides the control; otherwise Show is passed the info's fields, with null
            // as the fourth argument.
            if (_viewModel.ExplanatoryInfo == null)
            {
                ExplanatoryControl.Visibility = Visibility.Collapsed;
                return;
            }

            ExplanatoryControl.Show(_viewModel.ExplanatoryInfo.Title, _viewModel.ExplanatoryInfo.Description, _viewModel.ExplanatoryInfo.ButtonText, null, _viewModel.ExplanatoryInfo.Tag, _viewModel.ExplanatoryInfo.MessageType);
        }

        private void ViewModelOnProgressBarInfoChanged(PropertyChangedEventArgs a)
        {
            if (_viewModel.ProgressBarInfo == null)
            {
                ProgressBarControl.Visibility = Visibility.Collapsed;
                return;
            }

            ProgressBarControl.Description = _viewModel.ProgressBarInfo.Text;
            ProgressBarControl.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// View-model to view half of the two-way search binding: pushes the current query into the
        /// toolbar search view.
        /// </summary>
        private void ViewModelOnSearchQueryChanged(PropertyChangedEventArgs a)
        {
            NavigationWindow.ToolbarSearchView.SetQuery(_viewModel.SearchQuery);
        }

        /// <summary>
        /// View to view-model half: when the search view raises SearchCalled, its query text
        /// becomes the view model's SearchQuery.
        /// </summary>
        private void ToolbarSearchViewOnSearchCalled(SearchArgs arg)
        {
            _viewModel.SearchQuery = NavigationWindow.ToolbarSearchView.Query;
        }

        /// <summary>
        /// Passed to the binding builder so it can attach and detach SearchCalled on the toolbar
        /// search view itself.
        /// </summary>
        private void SubscribeSearchCalled(EventHandler<SearchArgs> h)
        {
            NavigationWindow.ToolbarSearchView.SearchCalled += h;
        }

        private void UnsubscribeSearchCalled(EventHandler<SearchArgs> h)
        {
            NavigationWindow.ToolbarSearchView.SearchCalled -= h;
        }

        private void ViewModelOnRefreshingChanged(PropertyChangedEventArgs a)
        {
            ListProgressIndicator.Visibility = _viewModel.Refreshing ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Opens the picker in HostGrid preset to the current start and finish. Cancelling removes
        /// it without sending any command.
        /// </summary>
        private void ViewModelOnDateRangeDialogRequested(DateRangeDialogArgs t)
        {
            var rangeDatePickerDialog = new RangeDatePickerDialog(t.StartRange, t.FinishRange);
            rangeDatePickerDialog.ChangeDateHandler += (dialog, dateTimeBegin, dateTimeEnd, isRange) =>
            {
                // A range choice maps to ByDateRange and a single day to ByDate; both send
                // begin and end.
                _viewModel.DateRangeSelectedCommand(isRange ? SalesRangeType.ByDateRange : SalesRangeType.ByDate, dateTimeBegin, dateTimeEnd);
                NavigationWindow.HostGrid.Children.Remove(dialog);
            };
            rangeDatePickerDialog.RangeDatePickerCanceled += () =>
            {
                NavigationWindow.HostGrid.Children.Remove(rangeDatePickerDialog);
            };
            NavigationWindow.HostGrid.Children.Add(rangeDatePickerDialog);
        }

        /// <summary>
        /// Removes the dialog only after a range type is chosen and passed to the view model.
        /// </summary>
        private void ViewModelOnRangeTypeDialogRequested(object a)
        {
            var dialog = new SalesRangeTypeDialog();
            dialog.SalesRangeTypeSelected += (o, args) =>
            {
                _viewModel.RangeTypeSelectedCommand(args);
                NavigationWindow.HostGrid.Children.Remove(dialog);
            };
            NavigationWindow.HostGrid.Children.Add(dialog);
        }

        /// <summary>
        /// Every handler is dispatched through Dispatcher.RunOnUiThread, and each registration is
        /// added to _binds so UnbindViewModel removes it. ReadOnlyProperty links a view-model
        /// property name to the handler that updates the view. Subscribe links a view-model event
        /// to the handler that opens or closes UI. TwoWay links SearchQuery in both directions
        /// through the four search methods above.
        /// </summary>
        private void BindViewModel()
        {
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .Subscribe(_viewModel.ScanMarkingCodeRequested, ViewModelOnScanMarkingCodeRequested)
                .Subscribe(_viewModel.CheckCameraPermissionRequested, ViewModelOnCheckPermissionRequested)
                .ReadOnlyProperty(nameof(_viewModel.Title), ViewModelOnTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.Subtitle), ViewModelOnSubtitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.SearchButtonVisibility), ViewModelOnSearchButtonVisibilityChanged)
                .ReadOnlyProperty(nameof(_viewModel.UcsReturnMoneyVisibility), ViewModelOnUcsReturnMoneyVisibilityChanged)
                .ReadOnlyProperty(nameof(_viewModel.SelectRangeButtonVisibility), ViewModelOnSelectRangeButtonVisibilityChanged)
                .ReadOnlyProperty(nameof(_viewModel.ExplanatoryInfo), ViewModelOnExplanatoryInfoChanged)
                .ReadOnlyProperty(nameof(_viewModel.ProgressBarInfo), ViewModelOnProgressBarInfoChanged)
                .TwoWay<SearchArgs>(nameof(_viewModel.SearchQuery), ViewModelOnSearchQueryChanged, ToolbarSearchViewOnSearchCalled, SubscribeSearchCalled, UnsubscribeSearchCalled)
                .ReadOnlyProperty(nameof(_viewModel.Refreshing), ViewModelOnRefreshingChanged)
                .Subscribe(_viewModel.BackMoneyDialogRequested, ViewModelOnBackMoneyDialogRequested)
                .Subscribe(_viewModel.CloseRefundDialogRequested, ViewModelOnCloseRefundDialogRequested)
                .Subscribe(_viewModel.ConfirmDialogRequested, ViewModelOnConfirmDialogRequested)
                .Subscribe(_viewModel.RefundAllDialogRequested, ViewModelOnRefundAllDialogRequested)
                .Subscribe(_viewModel.ShowCameraPermissionDialogRequested, ViewModelOnShowCameraPermissionDialogRequested)
                .Subscribe(_viewModel.ScannerRequested, ViewModelOnScannerRequested)
                .Subscribe(_viewModel.RefundDialogRequested, ViewModelOnRefundDialogRequested)
                .Subscribe(_viewModel.RefreshListRequested, ViewModelOnRefreshListRequested)
                .Subscribe(_viewModel.StartSyncRequested, ViewModelOnStartSyncRequested)
                .Subscribe(_viewModel.DateRangeDialogRequested, ViewModelOnDateRangeDialogRequested)
                .Subscribe(_viewModel.RangeTypeDialogRequested, ViewModelOnRangeTypeDialogRequested);
        }
    }
}
