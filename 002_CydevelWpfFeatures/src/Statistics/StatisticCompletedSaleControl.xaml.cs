/*
 * Shows the details of one completed sale as a WPF control that mirrors a
 * StatisticCompletedSaleViewModel. The constructor resolves and initialises the view model. Loaded
 * binds view-model properties to handlers that copy each value into a named element, starts the
 * view model and fills Items3. Unloaded stops the view model and disposes the bindings. Items3
 * holds a header element built from the sale, followed by that sale's items, and is rebuilt when
 * Sale changes or the view model asks for a refresh; a close request removes the control from its
 * Grid parent and raises OnClosed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Sale.ViewModels.Item;
using Cydevel.Core.Features.Statistics;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Item.ViewModels.Sale.Features;
using Cydevel.Wpf.Features.Helpers;

namespace Cydevel.Wpf.Features.Statistics
{
    /// <summary>
    ///     Логика взаимодействия для StatisticCompletedSaleControl.xaml
    /// </summary>
    public partial class StatisticCompletedSaleControl
    {
        /// <summary>
        /// Kept so InitItemsList can resolve an ITimeConverter and build the list header element
        /// with the same account.
        /// </summary>
        private readonly AccountContext _accountContext;
        private readonly TenantContext _tenantContext;

        /// <summary>
        /// Collects the subscriptions made in BindViewModel so that OnUnloaded can release them all
        /// in one call.
        /// </summary>
        private readonly Disposable _binds = new Disposable();

        /// <summary>
        /// Resolved once in the constructor and reused across load and unload cycles.
        /// </summary>
        private StatisticCompletedSaleViewModel _viewModel;

        public StatisticCompletedSaleControl(AccountContext accountContext,
            CydevelView cydevelViewType,
            StatisticSale sale,
            TenantContext tenantContext, 
            bool showCheckNumber = true)
        {
            _accountContext = accountContext;
            _tenantContext = tenantContext;
            // The view model comes from the account's resolver rather than being constructed here,
            // so its dependencies are supplied by that container.
            _viewModel = accountContext.Resolver.Resolve<StatisticCompletedSaleViewModel>();
            // Only initialises the view model with the view type, the sale and the check-number
            // flag; StartCommand is not called until the control is loaded.
            _viewModel.InitCommand(cydevelViewType, sale, showCheckNumber);

            InitializeComponent();

            // Binding and starting are tied to Loaded and undone on Unloaded, so a control that is
            // built but never shown keeps no subscriptions.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // Makes the control itself the binding source for the markup, which is how the public
            // Items3 collection becomes reachable from XAML.
            DataContext = this;
        }

        /// <summary>
        /// Mixed-type list: index 0 is a StatisticSaleListElementViewModel for the sale, followed
        /// by each of its sale items; it stays empty while Sale is null.
        /// </summary>
        public ObservableCollection<object> Items3 { get; } =
            new ObservableCollection<object>();
        /// <summary>
        /// Raised after a close request has removed the control, with null passed as the event
        /// arguments.
        /// </summary>
        public event EventHandler OnClosed;

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Bindings are created before StartCommand so that property changes and requests
            // raised while the view model starts already reach the handlers below.
            BindViewModel();
            _viewModel.StartCommand();
            // Fills the list explicitly, because a Sale set before the binding existed would not
            // trigger ViewModelOnSaleChanged.
            InitItemsList();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Stopping comes first so the view model does not keep pushing updates into a control
            // that is leaving the tree.
            _viewModel.StopCommand();
            // Runs after StopCommand so the view model stops before the subscriptions that update
            // this control are released. The control can be loaded again; _binds is not recreated,
            // but Disposable.Dispose clears its list, so it takes new bindings.
            _binds.Dispose();
        }

        private void BindViewModel()
        {
            // Each ReadOnlyProperty pairs a view-model property name with a handler that reads the
            // current value from _viewModel. The builder receives Dispatcher.RunOnUiThread so
            // updates are sent through the UI thread, and registers into _binds so they are
            // released on unload. The two Subscribe calls attach the close and refresh request
            // streams in the same way.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.RefundTotalLabel), ViewModelOnRefundTotalLabelChanged)
                .ReadOnlyProperty(nameof(_viewModel.TotalRefund), ViewModelOnTotalRefundChanged)
                .ReadOnlyProperty(nameof(_viewModel.CashRefund), ViewModelOnCashRefundChanged)
                .ReadOnlyProperty(nameof(_viewModel.CashlessRefund), ViewModelOnCashlessRefundChanged)
                .ReadOnlyProperty(nameof(_viewModel.BonusPayment), ViewModelOnBonusPaymentChanged)
                .ReadOnlyProperty(nameof(_viewModel.TradePoint), ViewModelOnTradePointChanged)
                .ReadOnlyProperty(nameof(_viewModel.CashPaymentLayoutVisibility), ViewModelOnCashPaymentLayoutVisibilityChanged)
                .ReadOnlyProperty(nameof(_viewModel.CashlessPaymentLayoutVisibility), ViewModelOnCashlessPaymentLayoutVisibilityChanged)
                .ReadOnlyProperty(nameof(_viewModel.CashRefundPaymentLayoutVisibility), ViewModelOnCashRefundPaymentLayoutVisibilityChanged)
                .ReadOnlyProperty(nameof(_viewModel.CashlessRefundPaymentLayoutVisibility), ViewModelOnCashlessRefundPaymentLayoutVisibilityChanged)
                .ReadOnlyProperty(nameof(_viewModel.BonusPaymentLayoutVisibility), ViewModelOnBonusPaymentLayoutVisibilityChanged)
                .ReadOnlyProperty(nameof(_viewModel.TradePointLayoutVisibility), ViewModelOnTradePointLayoutVisibilityChanged)
                .ReadOnlyProperty(nameof(_viewModel.Total), ViewModelOnTotalChanged)
                .ReadOnlyProperty(nameof(_viewModel.CashPayment), ViewModelOnCashPaymentChanged)
                .ReadOnlyProperty(nameof(_viewModel.CashlessPayment), ViewModelOnCashlessPaymentChanged)
                .ReadOnlyProperty(nameof(_viewModel.RefundLayoutVisibility), ViewModelOnRefundLayoutVisibilityChanged)
                .ReadOnlyProperty(nameof(_viewModel.TradePointLabel), ViewModelOnTradePointLabelChanged)
                .ReadOnlyProperty(nameof(_viewModel.TotalLabel), ViewModelOnTotalLabelChanged)
                .ReadOnlyProperty(nameof(_viewModel.RefundTotalLabel), ViewModelOnRefundTotalPaymentLabelChanged)
                .ReadOnlyProperty(nameof(_viewModel.BonusLabel), ViewModelOnBonusLabelChanged)
                .ReadOnlyProperty(nameof(_viewModel.Title), ViewModelOnTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.Sale), ViewModelOnSaleChanged)
                .ReadOnlyProperty(nameof(_viewModel.AdditionalPayment), ViewModelOnAdditionalPaymentChanged)
                .ReadOnlyProperty(nameof(_viewModel.AdditionalRefund), ViewModelOnAdditionalRefundChanged)
                .ReadOnlyProperty(nameof(_viewModel.AdditionalLabel), ViewModelOnAdditionalLabelChanged)
                .ReadOnlyProperty(nameof(_viewModel.RefundAdditionalLabel), ViewModelOnRefundAdditionalLabelChanged)
                .ReadOnlyProperty(nameof(_viewModel.AdditionalPaymentLayoutVisibility), ViewModelOnAdditionalPaymentLayoutVisibilityChanged)
                .ReadOnlyProperty(nameof(_viewModel.AdditionalRefundPaymentLayoutVisibility), ViewModelOnAdditionalRefundPaymentLayoutVisibilityChanged)
                .ReadOnlyProperty(nameof(_viewModel.CashLabel), _ => SaleCashPaymentLabel.Text = _viewModel.CashLabel)
                .ReadOnlyProperty(nameof(_viewModel.CashlessLabel), _ => SaleCashlessPaymentLabel.Text = _viewModel.CashlessLabel)
                .ReadOnlyProperty(nameof(_viewModel.RefundCashLabel), _ => SaleCashRefundLabel.Text = _viewModel.RefundCashLabel)
                .ReadOnlyProperty(nameof(_viewModel.RefundCashlessLabel), _ => SaleCashlessRefundLabel.Text = _viewModel.RefundCashlessLabel)
                .Subscribe<object>(_viewModel.CloseRequested, ViewModelOnCloseRequested)
                .Subscribe<object>(_viewModel.RefreshListRequested, ViewModelOnRefreshListRequested);
        }

        /// <summary>
        /// Precondition: the parent is either null or a Grid. A null parent skips the removal
        /// through the null-conditional, while any other parent type makes the cast throw
        /// InvalidCastException before OnClosed is raised.
        /// </summary>
        private void ViewModelOnCloseRequested(object e)
        {
            ((Grid) Parent)?.Children.Remove(this);

            // Raised only after the control is detached, so handlers see it already removed from
            // the Grid.
            OnClosed?.Invoke(this, null);
        }

        /// <summary>
        /// Rebuilds the list from the view model's current Sale; the request payload is ignored.
        /// </summary>
        private void ViewModelOnRefreshListRequested(object e)
        {
            InitItemsList();
        }

        /// <summary>
        /// Called from three places: load, a refresh request, and a Sale change. It therefore
        /// starts from a cleared list, so that repeated calls never leave duplicate entries.
        /// </summary>
        private void InitItemsList()
        {
            // Dispatches through the application's dispatcher so the ObservableCollection, which
            // the UI observes, is changed on the UI thread.
            Application.Current.Dispatcher.RunOnUiThread(() =>
            {
                Items3.Clear();

                // With no sale, the list is left empty after the clear.
                if (_viewModel.Sale != null)
                {
                    // The header view model is created anew on every rebuild with the account, a
                    // resolved time converter and the tenant; the two boolean arguments are passed
                    // as fixed values.
                    var element = new StatisticSaleListElementViewModel(_accountContext,
                        _accountContext.Resolver.Resolve<ITimeConverter>(), _tenantContext,  true, false)
                    {
                        Sale = _viewModel.Sale
                    };
                    // The header goes in first so it sits above the items. For a sale with three
                    // items, Items3 ends with four entries: the header at index 0 and the items at
                    // 1 to 3.
                    Items3.Add(element);
                    // SaleItems is read after Sale has been assigned in the initializer, so the
                    // items listed belong to the sale just set.
                    foreach (var item in  element.SaleItems)
                    {
                        Items3.Add(item);
                    }
                }
            });
        }


        private void BackButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Back navigation is left to the view model, which can respond through CloseRequested.
            _viewModel.BackPressedCommand();
        }

        private void ViewModelOnRefundTotalLabelChanged(PropertyChangedEventArgs e)
        {
            RefundTotalPaymentLabel.Text = _viewModel.RefundTotalLabel;
        }

        private void ViewModelOnTotalRefundChanged(PropertyChangedEventArgs e)
        {
            SaleTotalRefund.Text = _viewModel.TotalRefund;
        }

        private void ViewModelOnCashRefundChanged(PropertyChangedEventArgs e)
        {
            // Uses Content rather than Text because the refund amounts are shown in content
            // controls rather than text blocks.
            SaleCashRefund.Content = _viewModel.CashRefund;
        }

        private void ViewModelOnCashlessRefundChanged(PropertyChangedEventArgs e)
        {
            SaleCashlessRefund.Content = _viewModel.CashlessRefund;
        }

        private void ViewModelOnBonusPaymentChanged(PropertyChangedEventArgs e)
        {
            SaleBonusPayment.Text = _viewModel.BonusPayment;
        }

        private void ViewModelOnTradePointChanged(PropertyChangedEventArgs e)
        {
            TradePointName.Text = _viewModel.TradePoint;
        }

        private void ViewModelOnCashPaymentLayoutVisibilityChanged(PropertyChangedEventArgs e)
        {
            // True maps to Visible and false to Collapsed, so a hidden payment box also gives up
            // its layout space instead of leaving a gap.
            SaleCashPaymentBox.Visibility = _viewModel.CashPaymentLayoutVisibility ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ViewModelOnCashlessPaymentLayoutVisibilityChanged(PropertyChangedEventArgs e)
        {
            SaleCashlessPaymentBox.Visibility = _viewModel.CashlessPaymentLayoutVisibility ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ViewModelOnCashRefundPaymentLayoutVisibilityChanged(PropertyChangedEventArgs e)
        {
            SaleCashRefundBox.Visibility = _viewModel.CashRefundPaymentLayoutVisibility ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ViewModelOnCashlessRefundPaymentLayoutVisibilityChanged(PropertyChangedEventArgs e)
        {
            SaleCashlessRefundBox.Visibility = _viewModel.CashlessRefundPaymentLayoutVisibility ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ViewModelOnBonusPaymentLayoutVisibilityChanged(PropertyChangedEventArgs e)
        {
            SaleBonusPaymentBox.Visibility = _viewModel.BonusPaymentLayoutVisibility ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ViewModelOnTradePointLayoutVisibilityChanged(PropertyChangedEventArgs e)
        {
            TradePointBox.Visibility = _viewModel.TradePointLayoutVisibility ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ViewModelOnTotalChanged(PropertyChangedEventArgs e)
        {
            // Total is assigned as it comes from the view model; no formatting is applied here.
            SaleTotalPayment.Text = _viewModel.Total;
        }

        private void ViewModelOnCashPaymentChanged(PropertyChangedEventArgs e)
        {
            SaleCashPayment.Content = _viewModel.CashPayment;
        }

        private void ViewModelOnCashlessPaymentChanged(PropertyChangedEventArgs e)
        {
            SaleCashlessPayment.Content = _viewModel.CashlessPayment;
        }

        private void ViewModelOnRefundLayoutVisibilityChanged(PropertyChangedEventArgs e)
        {
            // Collapses or shows the whole refund section, independently of the per-method refund
            // boxes inside it.
            SaleRefundBox.Visibility = _viewModel.RefundLayoutVisibility ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ViewModelOnTradePointLabelChanged(PropertyChangedEventArgs e)
        {
            TradePointLabel.Text = _viewModel.TradePointLabel;
        }

        private void ViewModelOnTotalLabelChanged(PropertyChangedEventArgs e)
        {
            SaleTotalPaymentLabel.Text = _viewModel.TotalLabel;
        }

        private void ViewModelOnRefundTotalPaymentLabelChanged(PropertyChangedEventArgs e)
        {
            // Writes the same text block as ViewModelOnRefundTotalLabelChanged, and is registered
            // for the same property name in BindViewModel.
            RefundTotalPaymentLabel.Text = _viewModel.RefundTotalLabel;
        }

        private void ViewModelOnBonusLabelChanged(PropertyChangedEventArgs e)
        {
            SaleBonusPaymentLabel.Text = _viewModel.BonusLabel;
        }

        private void ViewModelOnTitleChanged(PropertyChangedEventArgs e)
        {
            // Shows the view model's title in the toolbar.
            ToolbarTitle.Text = _viewModel.Title;
        }

        private void ViewModelOnSaleChanged(PropertyChangedEventArgs e)
        {
            // A new sale replaces the whole list, including the header element.
            InitItemsList();
        }

        private void ViewModelOnAdditionalPaymentChanged(PropertyChangedEventArgs e)
        {
            // The additional payment and refund amounts are written as text, unlike the cash and
            // cashless amounts, which set Content.
            SaleAdditionalPayment.Text = _viewModel.AdditionalPayment;
        }

        private void ViewModelOnAdditionalRefundChanged(PropertyChangedEventArgs e)
        {
            SaleAdditionalRefund.Text = _viewModel.AdditionalRefund;
        }

        private void ViewModelOnAdditionalLabelChanged(PropertyChangedEventArgs e)
        {
            SaleAdditionalPaymentLabel.Text = _viewModel.AdditionalLabel;
        }

        private void ViewModelOnRefundAdditionalLabelChanged(PropertyChangedEventArgs e)
        {
            SaleAdditionalRefundLabel.Text = _viewModel.RefundAdditionalLabel;
        }

        private void ViewModelOnAdditionalPaymentLayoutVisibilityChanged(PropertyChangedEventArgs e)
        {
            // Uses the same true-to-Visible, false-to-Collapsed mapping as the other payment
            // boxes.
            SaleAdditionalPaymentBox.Visibility = _viewModel.AdditionalPaymentLayoutVisibility ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ViewModelOnAdditionalRefundPaymentLayoutVisibilityChanged(PropertyChangedEventArgs e)
        {
            // The additional refund box is toggled on its own flag, separate from
            // RefundLayoutVisibility for the refund section.
            SaleAdditionalRefundBox.Visibility = _viewModel.AdditionalRefundPaymentLayoutVisibility ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
