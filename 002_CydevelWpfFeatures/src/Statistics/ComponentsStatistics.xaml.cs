/*
 * Shows product sales statistics for one sale type by copying the view model's ProductsListData
 * into Items2 as StatisticSaleItemElement rows. Each Loaded event binds view model events and
 * properties into _binds and subscribes to collection changes. Unloaded disposes those bindings
 * and unsubscribes. Detail and confirm dialogs are added to the HostGrid of the NavigationWindow
 * found on load, so those paths need the control to be loaded first. Date range requests are
 * passed on through ShowDateDialog, and confirm results go back to the view model through
 * OnDialogResult.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Statistics;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Item.ViewModels.Sale.Features;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Features.Infrastructure;

namespace Cydevel.Wpf.Features.Statistics
{
    public partial class ComponentsStatistics : UserControl, ConfirmDialog.IOnConfirmDialogResultListener
    {
        /// <summary>
        /// Holds StatisticSaleItemElement rows; ProductsOnCollectionChanged clears and refills it
        /// on every change instead of applying the change itself.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Object> Items2 { get; } = new ObservableCollection<object>();

        /// <summary>
        /// Set only in OnLoaded and null before then; the detail dialog and OnDialogResult paths
        /// use it without a null check.
        /// </summary>
        public NavigationWindow NavigationWindow { get; private set; }
        /// <summary>
        /// Raised when the view model requests the range type dialog; whoever hosts the control is
        /// expected to show the date picker.
        /// </summary>
        public event EventHandler ShowDateDialog;

        private readonly TenantContext _tenantContext;
        private readonly ProductsStatisticsViewModel _viewModel;
        private readonly SalesType _salesType;
        /// <summary>
        /// Owns every subscription made in BindViewModel and is disposed in OnUnloaded.
        /// </summary>
        private readonly Disposable _binds = new Disposable();


        public ComponentsStatistics(AccountContext accountContext, TenantContext tenantContext, SalesType salesType, ProductRatingMode productRatingMode)
        {
            _tenantContext = tenantContext;
            _viewModel = accountContext.Resolver.Resolve<ProductsStatisticsViewModel>();
            _salesType = salesType;
            // The sale type is given to the view model before the XAML is built, and the rating
            // mode after it.
            _viewModel.InitCommand(salesType);
            InitializeComponent();

            _viewModel.CreateCommand(productRatingMode);

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // Makes the XAML bind to this control, so Items2 is the list source.
            DataContext = this;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            BindViewModel();

            // Attached on every load and detached on unload, so the view model holds no handler
            // into an unloaded control.
            _viewModel.ProductsListData.CollectionChanged += ProductsOnCollectionChanged;

            // A refresh is requested only when the view model has products but Items2 is still
            // empty; with 0 products, or with rows already shown, nothing is requested.
            if (Items2.Count == 0 && _viewModel.ProductsListData.Count > 0)
            {
                _viewModel.StartRefreshCommand();
            }

            // The cast throws if the hosting window is not a NavigationWindow.
            NavigationWindow = (NavigationWindow)Window.GetWindow(this);
        }

        /// <summary>
        /// The change details are ignored; every change rebuilds the whole list and the title count
        /// ("0" when empty). Each product is shown as a sale-item row, whatever mode was passed to the
        /// constructor.
        /// </summary>
        private void ProductsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Collection changes may arrive off the UI thread, and Items2 and the text block must
            // be touched on it.
            Application.Current.Dispatcher.RunOnUiThread(() =>
            {
                Items2.Clear();
                foreach (var item in _viewModel.ProductsListData)
                {
                    var model = new StatisticSaleItemElement(item.ToStatisticItem(), false, _tenantContext);
                    Items2.Add(model);
                }

                // The count comes from the source list, so it matches Items2 after the rebuild.
                NumberOfTitlesTextBlock.Text = _viewModel.ProductsListData.Count.ToString();
            });
        }

        private void ViewModelLaunchDetailsScreen(ProductsStatisticsViewModel.SalesStatisticDetailInfo info)
        {
            // A new dialog is built each time but is added only when no StatisticsDetailDialog is
            // already shown; a dialog that was not added is never in the grid, so the Contains
            // check below skips it.
            var dialog = new StatisticsDetailDialog(info);
            if (!NavigationWindow.HostGrid.Children.OfType<StatisticsDetailDialog>().Any())
            {
                NavigationWindow.HostGrid.Children.Add(dialog);
            }

            dialog.StatisticsDetailDialogResulted += () =>
            {
                if (NavigationWindow.HostGrid.Children.Contains(dialog))
                {
                    NavigationWindow.HostGrid.Children.Remove(dialog);
                }
            };
        }

        private void ViewModelOnRangeTypeDialogRequested(Object e)
        {
            ShowDateDialog?.Invoke(this, EventArgs.Empty);
        }

        private void ViewModelOnConfirmRequested(ConfirmDialogRequestedArgs e)
        {
            // Passing this as the listener routes the button result to OnDialogResult.
            var dialog = new ConfirmDialog(e, this);

            NavigationWindow?.HostGrid?.Children.Add(dialog);
        }

        private void ViewModelOnRefreshListRequested(object obj)
        {
            // Reuses the collection handler with a Reset argument to force a full rebuild without
            // a real collection change.
            Application.Current.Dispatcher.RunOnUiThread(() => { ProductsOnCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)); });
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Disposing the bindings stops all view model callbacks registered in BindViewModel.
            _binds.Dispose();

            _viewModel.ProductsListData.CollectionChanged -= ProductsOnCollectionChanged;
        }

        public void OnDialogResult(ConfirmDialog dialog, string tag, DialogButton button)
        {
            // Any button other than Positive is reported to the view model as Negative.
            _viewModel.OnDialogResultCommand(tag,
                DialogButton.Positive == button
                    ? ConfirmDialogButton.Positive
                    : ConfirmDialogButton.Negative);

            NavigationWindow.HostGrid.Children.Remove(dialog);
        }

        private void ExplanatoryControl_OnButtonClicked(object sender, EventArgs e)
        {
            _viewModel.ExplanatoryButtonClickedCommand(ExplanatoryControl.ExplanatoryTag);
        }

        public void RefreshData()
        {
            _viewModel.StartRefreshCommand();
        }

        public void PrintProducts()
        {
            _viewModel.PrintProductsCommand();
        }

        private void InfoOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            _viewModel.DetailInfoImageClicked();
        }

        private void ViewModelOnInfoChanged(PropertyChangedEventArgs e)
        {
            // A null Info hides the explanatory panel; otherwise each of its fields is shown, with
            // no value passed in the fourth argument.
            if (_viewModel.Info != null)
            {
                ExplanatoryControl.Show(_viewModel.Info.Title,
                    _viewModel.Info.Description,
                    _viewModel.Info.ButtonText,
                    null,
                    _viewModel.Info.Tag,
                    _viewModel.Info.MessageType);
                return;
            }

            ExplanatoryControl.Visibility = Visibility.Collapsed;
        }

        private void ViewModelOnProgressBarInfoChanged(PropertyChangedEventArgs e)
        {
            if (_viewModel.ProgressBarInfo == null)
            {
                ProgressBarControl.Visibility = Visibility.Collapsed;
                return;
            }

            ProgressBarControl.Description = _viewModel.ProgressBarInfo.Text;
            ProgressBarControl.Visibility = Visibility.Visible;
        }

        private void ViewModelOnRefreshingChanged(PropertyChangedEventArgs e)
        {
            ListProgressIndicator.Visibility = _viewModel.Refreshing ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ViewModelOnInactiveChanged(PropertyChangedEventArgs e)
        {
            Inactive.Visibility = _viewModel.Inactive ? Visibility.Visible : Visibility.Collapsed;
        }

        private void BindViewModel()
        {
            // Handlers are run through Dispatcher.RunOnUiThread, so they may update controls
            // directly.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .Subscribe(_viewModel.LaunchSalesDetailScreen, ViewModelLaunchDetailsScreen)
                .Subscribe(_viewModel.RefreshListRequested, ViewModelOnRefreshListRequested)
                .ReadOnlyProperty(nameof(_viewModel.Info), ViewModelOnInfoChanged)
                .ReadOnlyProperty(nameof(_viewModel.ProgressBarInfo), ViewModelOnProgressBarInfoChanged)
                .ReadOnlyProperty(nameof(_viewModel.Refreshing), ViewModelOnRefreshingChanged)
                .ReadOnlyProperty(nameof(_viewModel.Inactive), ViewModelOnInactiveChanged)
                .Subscribe(_viewModel.RangeTypeDialogRequested, ViewModelOnRangeTypeDialogRequested)
                .Subscribe(_viewModel.ConfirmRequested, ViewModelOnConfirmRequested);
        }
    }
}
