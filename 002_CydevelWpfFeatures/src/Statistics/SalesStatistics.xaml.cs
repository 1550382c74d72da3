/*
 * Lists the receipts of a sales view model and shows a chosen receipt in SaleScreen. The
 * DataContext is the control itself, so XAML binds to Items2 and StatisticsSale rather than to the
 * view model. On load the control binds the view model, subscribes to SalesListData and builds the
 * rows once; on unload it undoes both steps. A row click goes to the view model, which answers
 * with ShowSaleRequested, and that builds the receipt control. Closing the receipt, whether from
 * the receipt control or from CloseSaleRequested, ends in OnStatisticsSaleClosed. The host learns
 * of the period dialog and of receipt visibility through ShowDateDialog and ShowSale.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Sale.ViewModels.Item;
using Cydevel.Core.Features.Statistics;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;

namespace Cydevel.Wpf.Features.Statistics
{
    /// <summary>
    /// The receipts of one sales type (my sales or the trade point's) over the chosen period, with
    /// the chosen receipt shown beside the list.
    /// </summary>
    public partial class SalesStatistics : UserControl, ConfirmDialog.IOnConfirmDialogResultListener
    {
        private readonly AccountContext _accountContext;
        private readonly TenantContext _tenantContext;
        private readonly SalesViewModel _viewModel;
        /// <summary>
        /// Collects everything BindViewModel registers, so that OnUnloaded drops it all with one
        /// Dispose.
        /// </summary>
        private readonly Disposable _binds = new Disposable();

        /// <summary>
        /// Raised when the view model asks for the period dialog; the host shows it.
        /// </summary>
        public event EventHandler ShowDateDialog;

        /// <summary>
        /// Raised with true when a receipt is shown and with false when it is closed.
        /// </summary>
        public event EventHandler<bool> ShowSale;

        /// <summary>
        /// Wrappers rebuilt from the view model's SalesListData on every change; they are not the
        /// view model's own items.
        /// </summary>
        public ObservableCollection<StatisticSaleListElementViewModel> Items2 { get; } =
            new ObservableCollection<StatisticSaleListElementViewModel>();

        /// <summary>
        /// The receipt shown now; null when none is.
        /// </summary>
        public StatisticCompletedSaleControl StatisticsSale { get; private set; }

        public SalesStatistics(AccountContext accountContext, TenantContext tenantContext, SalesType salesType)
        {
            _accountContext = accountContext ?? throw new ArgumentNullException(nameof(accountContext));
            _tenantContext = tenantContext ?? throw new ArgumentNullException(nameof(tenantContext));
            _viewModel = accountContext.Resolver.Resolve<SalesViewModel>();
            // InitCommand gives the view model its sales type before CreateCommand runs.
            _viewModel.InitCommand(salesType);
            _viewModel.CreateCommand();

            // The control, not the view model, is the DataContext, so XAML sees Items2 and
            // StatisticsSale.
            DataContext = this;
            InitializeComponent();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        public void RefreshData()
        {
            // The control itself never calls this method; a host calls it to reload the list,
            // always with false as the argument.
            _viewModel.StartRefreshCommand(false);
        }

        /// <summary>
        /// Serves both the receipt's OnClosed event and ViewModelOnCloseSaleRequested. It unhooks
        /// the receipt before removing it, so a discarded receipt cannot call back. It then
        /// notifies the view model and the host even when no receipt was shown.
        /// </summary>
        public void OnStatisticsSaleClosed(object sender, EventArgs e)
        {
            if (StatisticsSale != null)
            {
                StatisticsSale.OnClosed -= OnStatisticsSaleClosed;
                SaleScreen.Children.Remove(StatisticsSale);
                StatisticsSale = null;
            }

            _viewModel.SaleClosedCommand();
            ShowSale?.Invoke(this, false);
        }

        public void OnDialogResult(ConfirmDialog dialog, string tag, DialogButton button)
        {
            // Confirm dialogs are added to SaleScreen by ViewModelOnConfirmRequested, so they are
            // removed from SaleScreen here.
            _viewModel.OnDialogResultCommand(tag, button == DialogButton.Positive ? ConfirmDialogButton.Positive : ConfirmDialogButton.Negative);
            SaleScreen.Children.Remove(dialog);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            BindViewModel();
            // The handler subscribes first and is then called once with a synthetic Reset, so rows
            // exist for the data already present. The handler ignores its arguments.
            _viewModel.SalesListData.CollectionChanged += SalesOnCollectionChanged;
            SalesOnCollectionChanged(_viewModel.SalesListData, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Without this line, the view model's collection would keep a reference to this
            // control and would keep rebuilding its rows after unload.
            _viewModel.SalesListData.CollectionChanged -= SalesOnCollectionChanged;
            _binds.Dispose();
        }

        /// <summary>
        /// Every change rebuilds the rows from the view model's list on the UI thread.
        /// </summary>
        private void SalesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change, whatever its action, rebuilds all rows, so Items2 always follows the
            // view model's order. The work goes through the application's dispatcher, so Items2
            // changes on the UI thread whichever thread raised the change.
            Application.Current.Dispatcher.RunOnUiThread(() =>
            {
                // Old rows are unhooked before they are cleared, so discarded wrappers no longer
                // reach SaleOnClicked.
                foreach (var item in Items2)
                {
                    item.Clicked -= SaleOnClicked;
                }

                Items2.Clear();
                foreach (var sale in _viewModel.SalesListData)
                {
                    // Each row wraps one sale and gets the view model's TimeConverter along with
                    // the account and tenant contexts.
                    var element = new StatisticSaleListElementViewModel(_accountContext, _viewModel.TimeConverter, _tenantContext)
                    {
                        Sale = sale
                    };
                    element.Clicked += SaleOnClicked;
                    Items2.Add(element);
                }
            });
        }

        private void SaleOnClicked(object sender, StatisticSale sale)
        {
            // A click does not open the receipt itself. The view model decides, and it answers
            // through ShowSaleRequested.
            _viewModel.ShowSaleCommand(sale, false);
        }

        private void ViewModelOnShowSaleRequested(StatisticSale sale)
        {
            // A receipt already shown is unhooked and removed first, so SaleScreen holds at most
            // one receipt control and only the current receipt can close it. ShowSale(true) is
            // raised again on each replacement.
            if (StatisticsSale != null)
            {
                StatisticsSale.OnClosed -= OnStatisticsSaleClosed;
                SaleScreen.Children.Remove(StatisticsSale);
            }

            StatisticsSale = new StatisticCompletedSaleControl(_accountContext, _viewModel.CydevelView, sale, _tenantContext);
            StatisticsSale.OnClosed += OnStatisticsSaleClosed;
            SaleScreen.Children.Add(StatisticsSale);
            ShowSale?.Invoke(this, true);
        }

        private void ViewModelOnCloseSaleRequested()
        {
            // A close request with no receipt shown does nothing: it neither calls
            // SaleClosedCommand nor raises ShowSale(false).
            if (StatisticsSale != null)
            {
                OnStatisticsSaleClosed(this, EventArgs.Empty);
            }
        }

        private void ViewModelOnRangeTypeDialogRequested()
        {
            ShowDateDialog?.Invoke(this, EventArgs.Empty);
        }

        private void ViewModelOnConfirmRequested(ConfirmDialogRequestedArgs args)
        {
            // Dialogs share SaleScreen with the receipt, and OnDialogResult removes them again.
            SaleScreen.Children.Add(new ConfirmDialog(args, this));
        }

        private void ExplanatoryControl_OnButtonClicked(object sender, EventArgs e)
        {
            // The view model gets back the tag that the explanatory control currently carries.
            _viewModel.ExplanatoryButtonClickedCommand(ExplanatoryControl.ExplanatoryTag);
        }

        private void BindViewModel()
        {
            // The chain's last subscription lets the view model ask for a full row rebuild with
            // the same synthetic Reset that OnLoaded uses, without changing SalesListData.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.Info), _ =>
                {
                    // A non-null Info is handed to ExplanatoryControl.Show; a null Info collapses
                    // the control here.
                    if (_viewModel.Info != null)
                        ExplanatoryControl.Show(_viewModel.Info);
                    else
                        ExplanatoryControl.Visibility = Visibility.Collapsed;
                })
                .ReadOnlyProperty(nameof(_viewModel.ProgressBarInfo), _ =>
                {
                    // A null ProgressBarInfo collapses the bar and clears its description;
                    // otherwise the bar shows the info's Text.
                    ProgressBarControl.Visibility = _viewModel.ProgressBarInfo == null ? Visibility.Collapsed : Visibility.Visible;
                    ProgressBarControl.Description = _viewModel.ProgressBarInfo == null ? string.Empty : _viewModel.ProgressBarInfo.Text;
                })
                .ReadOnlyProperty(nameof(_viewModel.Refreshing), _ =>
                    ListProgressIndicator.Visibility = _viewModel.Refreshing ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(_viewModel.Inactive), _ =>
                    Inactive.Visibility = _viewModel.Inactive ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(_viewModel.SaleRefundInfo), _ => SaleRefundInfo.Text = _viewModel.SaleRefundInfo)
                .ReadOnlyProperty(nameof(_viewModel.SaleRefundInfoVisibility), _ =>
                    SaleRefundInfo.Visibility = _viewModel.SaleRefundInfoVisibility ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(_viewModel.SalesSoldLabel), _ => SalesSoldLabel.Text = _viewModel.SalesSoldLabel)
                .ReadOnlyProperty(nameof(_viewModel.SalesSoldCount), _ => SalesSoldCount.Text = _viewModel.SalesSoldCount)
                .ReadOnlyProperty(nameof(_viewModel.SalesSoldPrice), _ => SalesSoldPrice.Text = _viewModel.SalesSoldPrice)
                .ReadOnlyProperty(nameof(_viewModel.SalesRefundLabel), _ => SalesRefundLabel.Text = _viewModel.SalesRefundLabel)
                .ReadOnlyProperty(nameof(_viewModel.SalesRefundCount), _ => SalesRefundCount.Text = _viewModel.SalesRefundCount)
                .ReadOnlyProperty(nameof(_viewModel.SalesRefundPrice), _ => SalesRefundPrice.Text = _viewModel.SalesRefundPrice)
                .ReadOnlyProperty(nameof(_viewModel.SalesResultLabel), _ => SalesResultLabel.Text = _viewModel.SalesResultLabel)
                .ReadOnlyProperty(nameof(_viewModel.SalesResultCount), _ => SalesResultCount.Text = _viewModel.SalesResultCount)
                .ReadOnlyProperty(nameof(_viewModel.SalesResultPrice), _ => SalesResultPrice.Text = _viewModel.SalesResultPrice)
                .ReadOnlyProperty(nameof(_viewModel.CheckCount), _ => CheckCount.Text = _viewModel.CheckCount)
                .Subscribe(_viewModel.ShowSaleRequested, ViewModelOnShowSaleRequested)
                .Subscribe(_viewModel.CloseSaleRequested, ViewModelOnCloseSaleRequested)
                .Subscribe(_viewModel.RangeTypeDialogRequested, ViewModelOnRangeTypeDialogRequested)
                .Subscribe(_viewModel.ConfirmRequested, ViewModelOnConfirmRequested)
                .Subscribe(_viewModel.RefreshListRequested, () =>
                    SalesOnCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)));
        }
    }
}
