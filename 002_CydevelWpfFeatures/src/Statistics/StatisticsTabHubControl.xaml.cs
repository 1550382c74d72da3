/*
 * Hosts the statistics screen: a general statistics panel plus products and components tabs, which
 * share one frame. Tab changes, toolbar buttons and the tabs' date requests are forwarded to a
 * view model resolved from the account's resolver. The view model's property changes and events
 * come back through bindings and show dialogs on the navigation window's host grid, print the
 * active tab, or refresh the child controls. The constructor builds the children and initialises
 * the view model. Loaded selects the first tab, fills the toolbar, creates the bindings and starts
 * the view model, and Unloaded reverses this.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Dragablz;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Statistics;
using Cydevel.Core.Features.Tenant;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Helpers;
using MaterialDesignThemes.Wpf;

namespace Cydevel.Wpf.Features.Statistics
{
    public partial class StatisticsTabHubControl : UserControl
    {
        /// <summary>
        /// Each tab page is created once and reused on every tab switch; the products page uses
        /// regular and composite ratings and the components page uses component-only ratings.
        /// </summary>
        private readonly ProductsStatistics _productsStatisticsTabControl;
        private readonly ComponentsStatistics _componentsStatisticsTabControl;
        private readonly Statistics _statisticsTabControl;

        private AccountContext _accountContext;
        private TenantContext _tenantContext;
        
        private NavigationWindow NavigationWindow { get; set; }
        /// <summary>
        /// Holds every subscription made in CreatePropertyBinds, so one Dispose in OnUnloaded
        /// releases them all.
        /// </summary>
        private readonly Core.Helpers.Mvvm.Disposable _binds = new Core.Helpers.Mvvm.Disposable();

        private StatisticsViewModel _viewModel;

        public StatisticsTabHubControl(
            AccountContext accountContext,
            TenantContext tenantContext,
            SalesType salesType)
        {
            _accountContext = accountContext;
            _tenantContext = tenantContext;
            _viewModel = accountContext.Resolver.Resolve<StatisticsViewModel>();

            _productsStatisticsTabControl = new ProductsStatistics(_accountContext, _tenantContext, salesType, ProductRatingMode.RegularAndComposite);
            _componentsStatisticsTabControl = new ComponentsStatistics(_accountContext, _tenantContext, salesType, ProductRatingMode.ComponentOnly);
            _statisticsTabControl = new Statistics(_accountContext, salesType);

            // Both tabs raise their date request into the same view model command that the toolbar
            // calendar button uses.
            _productsStatisticsTabControl.ShowDateDialog += TabOnShowDateDialog;
            _componentsStatisticsTabControl.ShowDateDialog += TabOnShowDateDialog;

            // The named elements used below, the panel and the label, exist only after
            // InitializeComponent has run.
            InitializeComponent();

            Statistics.Children.Add(_statisticsTabControl);

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // инициализация
            _viewModel.InitCommand(salesType);
            _viewModel.CreateCommand(false);

            StaticticsLabel.Content = Core.Resources.Strings.CommonResources.common_statistics;
        }

        private void TabOnShowDateDialog(object sender, EventArgs eventArgs)
        {
            _viewModel.ShowRangeDialogCommand();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The handler is attached before the index is set. The explicit call after it still
            // shows and refreshes the first page when the index was already 0, because
            // SelectionChanged would not fire then.
            TabControl.SelectionChanged += TabControl_OnSelected;
            TabControl.SelectedIndex = 0;
            TabControl_OnSelected(TabControl, new RoutedEventArgs());

            SetupNavigationWindow();
            CreatePropertyBinds();

            // Called last, after the bindings exist, so events the view model raises on start
            // reach the handlers below.
            _viewModel.StartCommand();
        }

        private void TabControl_OnSelected(object sender, RoutedEventArgs e)
        {
            // The view model learns the new index before the page refreshes. An index that matches
            // neither case only updates the view model and leaves the frame unchanged.
            _viewModel.TabSelectedCommand(TabControl.SelectedIndex);

            switch (TabControl.SelectedIndex)
            {
                case (int)SelectedTab.Products:
                    ProductsFrame.Navigate(_productsStatisticsTabControl);

                    _productsStatisticsTabControl?.RefreshData();
                    break;

                case (int)SelectedTab.Components:
                    ProductsFrame.Navigate(_componentsStatisticsTabControl);

                    _componentsStatisticsTabControl?.RefreshData();
                    break;
            }
        }

        #region NavigationWindow

        private void SetupNavigationWindow()
        {
            // Yields null when the control is not in a window and throws when the hosting window
            // is another Window type. The dialog and title handlers below use this field without
            // null checks, so they expect a window to be found here.
            NavigationWindow = (NavigationWindow) Window.GetWindow(this);

            // Clears buttons left by a previous page before this page adds its three, which use
            // ids 100 to 102.
            NavigationWindow?.ToolbarButtons.Clear();

            if (NavigationWindow?.ToolbarSearchView != null)
            {
                NavigationWindow.ToolbarSearchView.Visibility = Visibility.Collapsed;
            }

            // Each button only calls the view model. Any visible result comes back through the
            // events handled below.
            NavigationWindow?.ToolbarButtons.Add(new ToolbarButtonModel(100, Core.Resources.Strings.CommonResources.check_printing, PackIconKind.PrinterPosOutline, () =>
            {
                _viewModel.PrintItemsCommand();
            }));

            NavigationWindow?.ToolbarButtons.Add(new ToolbarButtonModel(101, Core.Resources.Strings.CommonResources.common_update, PackIconKind.Refresh, () =>
            {
                _viewModel.RefreshDataCommand();
            }));

            NavigationWindow?.ToolbarButtons.Add(new ToolbarButtonModel(102, Core.Resources.Strings.CommonResources.common_date_range, PackIconKind.Calendar, () =>
            {
                _viewModel.ShowRangeDialogCommand();
            }));
        }

        /// <summary>
        /// Item1 picks which tab prints; a tab value without a case prints nothing.
        /// </summary>
        private void ViewModelOnPrintItemsRequested(Tuple<SelectedTab, SalesType> obj)
        {
            switch (obj.Item1)
            {
                case SelectedTab.Products:
                    _productsStatisticsTabControl?.PrintProducts();
                    break;

                case SelectedTab.Components:
                    _componentsStatisticsTabControl?.PrintProducts();
                    break;
            }
        }

        #endregion

        #region Dialogs

        private void ViewModelOnRangeTypeDialogRequested(object e)
        {
            var rangeTypeDialog = new SalesRangeTypeDialog();
            rangeTypeDialog.SalesRangeTypeSelected += (o, args) => { _viewModel.RangeTypeSelectedCommand(args); };
            rangeTypeDialog.SalesRangeTypeSelected += (o, args) => { NavigationWindow.HostGrid.Children.Remove(rangeTypeDialog); };

            // The dialog does not close itself: the choice is passed to the view model first (for
            // "By date" that opens the date dialog), then the dialog is removed from the host grid.
            NavigationWindow.HostGrid.Children.Add(rangeTypeDialog);
        }

        /// <summary>
        /// The dialog opens on the begin and end dates supplied by the view model.
        /// </summary>
        private void ViewModelOnDateRangeDialogRequested(Tuple<DateTime, DateTime> e)
        {
            var datePickerDialog = new RangeDatePickerDialog(e.Item1, e.Item2);
            datePickerDialog.ChangeDateHandler += ChangeDateHandler;

            // Cancel only removes the dialog. Confirming goes through ChangeDateHandler, which
            // also removes it.
            datePickerDialog.RangeDatePickerCanceled += () => { NavigationWindow.HostGrid.Children.Remove(datePickerDialog); };

            NavigationWindow.HostGrid.Children.Add(datePickerDialog);
        }

        #endregion

        #region Actions

        /// <summary>
        /// Refreshes all three child controls, including the tab page that is not currently shown.
        /// </summary>
        private void ViewModelOnReloadSalesRequested()
        {
            _statisticsTabControl?.RefreshData();
            _productsStatisticsTabControl?.RefreshData();
            _componentsStatisticsTabControl?.RefreshData();
        }

        #endregion

        /// <summary>
        /// Runs the reverse of OnLoaded: detaching the handler and disposing the bindings stops tab
        /// changes and view model events from reaching this control after it leaves the window.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            TabControl.SelectionChanged -= TabControl_OnSelected;

            _viewModel.StopCommand();
            _binds.Dispose();

            NavigationWindow?.ToolbarPopupItems.Clear();
            if (NavigationWindow?.ToolbarSearchView != null)
            {
                NavigationWindow.ToolbarSearchView.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Passes the chosen dates and the range flag to the view model, then removes the dialog
        /// that raised the event.
        /// </summary>
        private void ChangeDateHandler(RangeDatePickerDialog dialog, DateTime dateTimeBegin, DateTime dateTimeEnd, bool isRange)
        {
            _viewModel.DateRangeSelected(dateTimeBegin, dateTimeEnd, isRange);

            NavigationWindow.HostGrid.Children.Remove(dialog);
        }

        /// <summary>
        /// The event arguments are not read; the current Title is copied into the toolbar.
        /// </summary>
        private void ViewModelOnTitleChanged(PropertyChangedEventArgs e)
        {
            NavigationWindow.ToolbarTitle = _viewModel.Title;
        }

        private void ViewModelOnSubtitleChanged(PropertyChangedEventArgs e)
        {
            NavigationWindow.ToolbarSubtitle = _viewModel.Subtitle;
        }

        private void CreatePropertyBinds()
        {
            // Handlers are invoked through the dispatcher's RunOnUiThread, because they touch WPF
            // elements that must be changed on the UI thread.
            Core.Helpers.Mvvm.Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.Title), ViewModelOnTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.Subtitle), ViewModelOnSubtitleChanged)
                .Subscribe(_viewModel.PrintItemsRequested, ViewModelOnPrintItemsRequested)
                .Subscribe(_viewModel.RangeTypeDialogRequested, ViewModelOnRangeTypeDialogRequested)
                .Subscribe(_viewModel.DateRangeDialogRequested, ViewModelOnDateRangeDialogRequested)
                .Subscribe(_viewModel.ReloadSalesRequested, ViewModelOnReloadSalesRequested);
        }
    }
}
