/*
 * Shows two sales statistics views, one for the user's own sales and one for the trade point's
 * sales, in a tab control. It links them to a shared checks view model and to the hosting
 * navigation window's toolbar. On load it wires tab switching, child events, toolbar buttons and
 * view model bindings, then starts the view model. On unload it detaches those handlers and stops
 * the view model. View model requests either refresh both children or open dialogs that are added
 * to, and later removed from, the window's host grid.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Dragablz;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Statistics;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Helpers;

namespace Cydevel.Wpf.Features.Statistics
{
    public partial class ChecksUserControl
    {
        /// <summary>
        /// Collects the registrations made in BindViewModel. Disposing it on unload stops view
        /// model notifications from reaching this control.
        /// </summary>
        private readonly Disposable _binds = new Disposable();
        private readonly ChecksViewModel _viewModel;
        public NavigationWindow NavigationWindow { get; private set; }
        private SalesStatistics _mySalesControl;
        private SalesStatistics _tradePointSalesControl;

        /// <summary>
        /// The child last navigated to by TabControlSelected. The close button uses it to close
        /// that child's open sale.
        /// </summary>
        private SalesStatistics _currentControl;
        public ChecksUserControl(AccountContext accountContext, TenantContext tenantContext)
        {
            _viewModel = accountContext.Resolver.Resolve<ChecksViewModel>();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            _viewModel.InitCommand();

            // Both children are created once here. Every tab switch navigates to these same
            // instances instead of building new ones.
            _mySalesControl = new SalesStatistics(accountContext, tenantContext, SalesType.SalesByMe);
            _tradePointSalesControl = new SalesStatistics(accountContext, tenantContext, SalesType.SalesByTradePoint);
            InitializeComponent();
            _viewModel.CreateCommand(false);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            TabControl.SelectionChanged += TabControlSelected;
            // Setting the index to 0 may not raise SelectionChanged if it is already 0. The
            // handler is therefore called directly, so the first tab's content is always navigated
            // to and refreshed on load.
            TabControl.SelectedIndex = 0;
            TabControlSelected(TabControl, new RoutedEventArgs());
            _mySalesControl.ShowDateDialog += SalesControlOnShowDateDialog;
            _tradePointSalesControl.ShowDateDialog += SalesControlOnShowDateDialog;
            _tradePointSalesControl.ShowSale += ShowSale;
            _mySalesControl.ShowSale += ShowSale;
            // GetWindow returns null when the control is not hosted in a window, which is why the
            // null-conditional accesses follow.
            NavigationWindow = (NavigationWindow)Window.GetWindow(this);
            NavigationWindow?.ToolbarButtons.Clear();
            if (NavigationWindow?.ToolbarSearchView != null)
            {
                NavigationWindow.ToolbarSearchView.Visibility = Visibility.Collapsed;
            }

            // The toolbar was cleared above, so after this call and the next it holds only this
            // view's refresh and date range buttons.
            NavigationWindow?.ToolbarButtons.Add(new ToolbarButtonModel(
                101,
                CommonResources.common_update,
                MaterialDesignThemes.Wpf.PackIconKind.Reload, () => { _viewModel.RefreshDataCommand(); }));

            NavigationWindow?.ToolbarButtons.Add(new ToolbarButtonModel(
                102,
                CommonResources.common_date_range,
                MaterialDesignThemes.Wpf.PackIconKind.Calendar, () => { _viewModel.ShowRangeDialogCommand(); }));

            BindViewModel();
            // The bindings exist before the view model starts, so notifications it raises from
            // this point on are handled.
            _viewModel.StartCommand();
        }

        private void ShowSale(object sender, bool show)
        {
            // The event may arrive from a non-UI thread, so the visibility change is marshalled.
            // DummyBorder is hidden while a sale is shown and visible otherwise.
            Application.Current.Dispatcher.RunOnUiThread(()=>
            {
                DummyBorder.Visibility = show ? Visibility.Hidden : Visibility.Visible;
            });
        }

        private void SalesControlOnShowDateDialog(object sender, EventArgs e)
        {
            _viewModel.ShowRangeDialogCommand();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            TabControl.SelectionChanged -= TabControlSelected;
            _mySalesControl.ShowDateDialog -= SalesControlOnShowDateDialog;
            _tradePointSalesControl.ShowDateDialog -= SalesControlOnShowDateDialog;
            _tradePointSalesControl.ShowSale -= ShowSale;
            _mySalesControl.ShowSale -= ShowSale;
            _viewModel.StopCommand();
            _binds.Dispose();
            NavigationWindow?.ToolbarPopupItems.Clear();
            if (NavigationWindow?.ToolbarSearchView != null)
            {
                NavigationWindow.ToolbarSearchView.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Reloads both children, not only the visible one, so the hidden tab is current when it is
        /// selected.
        /// </summary>
        private void ViewModelOnReloadSalesRequested(object obj)
        {
            _mySalesControl?.RefreshData();
            _tradePointSalesControl?.RefreshData();
        }

        private void ViewModelOnDateRangeDialogRequested(Tuple<DateTime, DateTime> obj)
        {
            // The dialog is an overlay in the host grid. It leaves the grid either through the
            // cancel handler or through ChangeDateHandler after a date is chosen.
            var rangeDialog = new RangeDatePickerDialog(obj.Item1, obj.Item2);
            rangeDialog.ChangeDateHandler += ChangeDateHandler;
            rangeDialog.RangeDatePickerCanceled +=
                () => { NavigationWindow.HostGrid.Children.Remove(rangeDialog); };
            NavigationWindow.HostGrid.Children.Add(rangeDialog);
        }

        private void ViewModelOnRangeTypeDialogRequested()
        {
            var rangeTypeDialog = new SalesRangeTypeDialog();
            rangeTypeDialog.SalesRangeTypeSelected +=
                (o, args) =>
                {
                    _viewModel.RangeTypeSelectedCommand(args);

                };
            rangeTypeDialog.SalesRangeTypeSelected += (o, args) => { NavigationWindow.HostGrid.Children.Remove(rangeTypeDialog); };
            // The dialog does not close itself: after the choice reaches the view model it is
            // removed from the host grid.
            NavigationWindow.HostGrid.Children.Add(rangeTypeDialog);
        }
        /// <summary>
        /// Passes the chosen dates and the isRange flag to the view model, then removes the dialog
        /// that raised the event from the host grid.
        /// </summary>
        private void ChangeDateHandler(RangeDatePickerDialog dialog, DateTime dateTimeBegin, DateTime dateTimeEnd,
            bool isRange)
        {
            _viewModel.DateRangeSelected(dateTimeBegin, dateTimeEnd, isRange);
            NavigationWindow.HostGrid.Children.Remove(dialog);
        }
        private void TabControlSelected(object sender, RoutedEventArgs e)
        {
            // Index 0 maps to own sales and index 1 to trade point sales. Any other index does
            // nothing and leaves _currentControl unchanged.
            switch (TabControl.SelectedIndex)
            {
                case 0:
                    ContentFrame.Navigate(_mySalesControl);
                    _mySalesControl?.RefreshData();
                    _currentControl = _mySalesControl;
                    break;
                case 1:
                    ContentFrame.Navigate(_tradePointSalesControl);
                    _tradePointSalesControl?.RefreshData();
                    _currentControl = _tradePointSalesControl;
                    break;
            }
        }

        private void CurrentCheckOnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            // Acts only when the current child has a sale open. The child's own close handler is
            // called with this control as the sender.
            if (_currentControl?.StatisticsSale != null)
                _currentControl.OnStatisticsSaleClosed(this, EventArgs.Empty);
        }

        private void ViewModelOnTitleChanged(PropertyChangedEventArgs args)
        {
            NavigationWindow.ToolbarTitle = _viewModel.Title;
        }

        private void ViewModelOnSubtitleChanged(PropertyChangedEventArgs args)
        {
            NavigationWindow.ToolbarSubtitle = _viewModel.Subtitle;
        }

        private void BindViewModel()
        {
            // Every handler runs through Dispatcher.RunOnUiThread, and each registration is added
            // to _binds so that OnUnloaded can release them together.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.Title), ViewModelOnTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.Subtitle), ViewModelOnSubtitleChanged)
                .Subscribe(_viewModel.ReloadSalesRequested, ViewModelOnReloadSalesRequested)
                .Subscribe(_viewModel.DateRangeDialogRequested, ViewModelOnDateRangeDialogRequested)
                .Subscribe(_viewModel.RangeTypeDialogRequested, ViewModelOnRangeTypeDialogRequested);
        }
    }
}
