/*
 * Shows one completed sale: a view model resolved from the account's resolver supplies the sale,
 * texts and visibility flags, and this control copies each into its named elements. The
 * constructor only configures the view model. Loaded then binds its property changes and events,
 * starts it and fills the item list. Unloaded stops it and disposes the bindings. Confirm dialogs
 * are placed on the host window's grid, and their answers go back to the view model. A close
 * request removes the control from its parent grid and raises OnClosed.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Sale.ViewModels.Item;
using Cydevel.Core.Features.Statistics;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Features.Infrastructure;

#pragma warning disable 4014

namespace Cydevel.Wpf.Features.Statistics
{
    /// <summary>
    /// Interaction logic for CompletedSaleControl.xaml
    /// </summary>
    public partial class CompletedSaleControl : UserControl, ConfirmDialog.IOnConfirmDialogResultListener
    {
        /// <summary>
        /// Raised after the control has removed itself from its parent on the view model's close
        /// request; the sender is this control and the event args are null.
        /// </summary>
        public event EventHandler OnClosed;

        /// <summary>
        /// Holds the sale's header element first, followed by each of its sale items, so the list
        /// mixes two element types; rebuilt whole by InitItemsList.
        /// </summary>
        public ObservableCollection<object> Items3 { get; } = new ObservableCollection<object>();
        /// <summary>
        /// Resolved and initialised in the constructor, but only started in OnLoaded and stopped in
        /// OnUnloaded.
        /// </summary>
        private CompletedSaleViewModel _viewModel;
        /// <summary>
        /// Set in OnLoaded; the dialog handlers use it, so they rely on Loaded having run first.
        /// </summary>
        private NavigationWindow _navigationWindow;

        /// <summary>
        /// Collects the subscriptions made in BindViewModel so that one Dispose in OnUnloaded
        /// releases them all.
        /// </summary>
        private readonly Core.Helpers.Mvvm.Disposable _binds = new Core.Helpers.Mvvm.Disposable();

        public CompletedSaleControl(AccountContext accountContext,
            CydevelView cydevelViewType,
            Core.Database.AccountDatabase.Entities.Sale sale, 
            bool showCheckNumber = true)
        {
            _viewModel = accountContext.Resolver.Resolve<CompletedSaleViewModel>();
            // The view model receives the view type, sale and check-number flag before any XAML
            // exists; nothing reads it until Loaded.
            _viewModel.InitCommand(cydevelViewType, sale, showCheckNumber);


            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // Makes the control itself the binding source, so the markup can reach Items3 rather
            // than the view model.
            DataContext = this;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The hosting window must be a NavigationWindow, or this cast throws; it is only
            // available once the control is in a window, hence Loaded rather than the constructor.
            _navigationWindow = (NavigationWindow)Window.GetWindow(this);

            // Binding comes before StartCommand so that property changes and events raised while
            // the view model starts already reach the handlers below.
            BindViewModel();

            _viewModel.StartCommand();
            
            // Builds the list from whatever Sale holds after starting; OnSaleChanged may also
            // rebuild it, which is harmless because every rebuild clears first.
            InitItemsList();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Reverses OnLoaded: the view model is stopped first, then the bindings are released
            // so no further callbacks touch the detached control.
            _viewModel.StopCommand();
            _binds.Dispose();
        }

        private void ViewModelOnConfirmDialogRequested(ConfirmDialogRequestedArgs e)
        {
            // Passes this control as the listener, so the user's choice comes back through
            // OnDialogResult.
            var dialog = new ConfirmDialog(e, this);

            // The dialog is overlaid on the window's host grid instead of inside this control;
            // OnDialogResult removes it again.
            _navigationWindow.HostGrid.Children.Add(dialog);
        }

        /// <summary>
        /// The parent must be a Grid or null: a null parent skips removal, any other parent type
        /// makes the cast throw.
        /// </summary>
        private void ViewModelOnCloseRequested(object e)
        {
            ((Grid)Parent)?.Children.Remove(this);

            OnClosed?.Invoke(this, null);
        }

        private void ViewModelOnRefreshListRequested(object e)
        {
            InitItemsList();
        }

        private void InitItemsList()
        {
            // Items3 is bound to ItemsList, so it is changed only on the UI thread, whichever
            // thread asks for a refresh.
            Application.Current.Dispatcher.RunOnUiThread(() =>
            {
                // Clearing first makes repeated calls idempotent; with no sale the list simply
                // stays empty.
                Items3.Clear();

                if (_viewModel.Sale != null)
                {
	                // One header element wraps the sale; its SaleItems are then listed after it.
	                // For example, a sale with three items yields four entries in Items3.
	                var element = new SaleListElementViewModel(null,
			                _viewModel.PriceList, true, false)
	                {
		                Sale = _viewModel.Sale
	                };

	                Items3.Add(element);
	                foreach (var item in element.SaleItems)
	                {
		                Items3.Add(item);
	                }
                }
            });
        }

        private void BackButtonOnClick(object sender, RoutedEventArgs e)
        {
            // The control itself does no navigation; the view model decides, for example by
            // raising CloseRequested.
            _viewModel.BackPressedCommand();
        }

        private void DeleteSaleButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Deletion is only requested here; any confirmation arrives through
            // ConfirmDialogRequested.
            _viewModel.DeleteSaleClickedCommand();
        }

        public void OnDialogResult(ConfirmDialog dialog, string tag, DialogButton button)
        {
            // Maps dialog buttons to view model buttons: Positive becomes Right, and every other
            // button becomes Left.
            _viewModel.ConfirmDialogResulted(tag, button == DialogButton.Positive ? ConfirmDialogButton.Right : ConfirmDialogButton.Left);

            // Removes the overlay added in ViewModelOnConfirmDialogRequested once the view model
            // has the answer.
            _navigationWindow.HostGrid.Children.Remove(dialog);
        }

        private void OnRefundTotalLabelChanged(PropertyChangedEventArgs e)
        {
            RefundTotalPaymentLabel.Text = _viewModel.RefundTotalLabel;
        }

        private void OnTotalRefundChanged(PropertyChangedEventArgs e)
        {
            SaleTotalRefund.Text = _viewModel.TotalRefund;
        }

        private void OnCashRefundChanged(PropertyChangedEventArgs e)
        {
            SaleCashRefund.Content = _viewModel.CashRefund;
        }

        private void OnCashlessRefundChanged(PropertyChangedEventArgs e)
        {
            SaleCashlessRefund.Content = _viewModel.CashlessRefund;
        }

        private void OnBonusPaymentChanged(PropertyChangedEventArgs e)
        {
            SaleBonusPayment.Text = _viewModel.BonusPayment;
        }

        private void OnTradePointChanged(PropertyChangedEventArgs e)
        {
            TradePointName.Text = _viewModel.TradePoint;
        }

        private void OnCashPaymentLayoutVisibilityChanged(PropertyChangedEventArgs e)
        {
            // Each visibility handler maps the view model's boolean to Visible or Collapsed, so a
            // hidden box takes no layout space.
            SaleCashPaymentBox.Visibility = _viewModel.CashPaymentLayoutVisibility ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnCashlessPaymentLayoutVisibilityChanged(PropertyChangedEventArgs e)
        {
            SaleCashlessPaymentBox.Visibility = _viewModel.CashlessPaymentLayoutVisibility ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnCashRefundPaymentLayoutVisibilityChanged(PropertyChangedEventArgs e)
        {
            SaleCashRefundBox.Visibility = _viewModel.CashRefundPaymentLayoutVisibility ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnCashlessRefundPaymentLayoutVisibilityChanged(PropertyChangedEventArgs e)
        {
            SaleCashlessRefundBox.Visibility = _viewModel.CashlessRefundPaymentLayoutVisibility ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnBonusPaymentLayoutVisibilityChanged(PropertyChangedEventArgs e)
        {
            SaleBonusPaymentBox.Visibility = _viewModel.BonusPaymentLayoutVisibility ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnTradePointLayoutVisibilityChanged(PropertyChangedEventArgs e)
        {
            TradePointBox.Visibility = _viewModel.TradePointLayoutVisibility ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnTotalChanged(PropertyChangedEventArgs e)
        {
            SaleTotalPayment.Text = _viewModel.Total;
        }

        private void OnCashPaymentChanged(PropertyChangedEventArgs e)
        {
            SaleCashPayment.Content = _viewModel.CashPayment;
        }

        private void OnCashlessPaymentChanged(PropertyChangedEventArgs e)
        {
            SaleCashlessPayment.Content = _viewModel.CashlessPayment;
        }

        private void OnRefundLayoutVisibilityChanged(PropertyChangedEventArgs e)
        {
            SaleRefundBox.Visibility = _viewModel.RefundLayoutVisibility ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnTradePointLabelChanged(PropertyChangedEventArgs e)
        {
            TradePointLabel.Text = _viewModel.TradePointLabel;
        }

        private void OnTotalLabelChanged(PropertyChangedEventArgs e)
        {
            SaleTotalPaymentLabel.Text = _viewModel.TotalLabel;
        }

        private void OnBonusLabelChanged(PropertyChangedEventArgs e)
        {
            SaleBonusPaymentLabel.Text = _viewModel.BonusLabel;
        }

        private void OnTitleChanged(PropertyChangedEventArgs e)
        {
            ToolbarTitle.Text = _viewModel.Title;
        }

        private void OnDeleteSaleButtonTextChanged(PropertyChangedEventArgs e)
        {
            DeleteSaleButton.Content = _viewModel.DeleteSaleButtonText;
        }

        private void OnSaleChanged(PropertyChangedEventArgs e)
        {
            // A changed sale rebuilds the whole list instead of patching it, since the header
            // element and its items derive from the sale together.
            InitItemsList();
        }

        private void OnAdditionalPaymentChanged(PropertyChangedEventArgs e)
        {
            SaleAdditionalPayment.Text = _viewModel.AdditionalPayment;
        }

        private void OnAdditionalLabelChanged(PropertyChangedEventArgs e)
        {
            SaleAdditionalPaymentLabel.Text = _viewModel.AdditionalLabel;
        }

        private void OnAdditionalPaymentLayoutVisibilityChanged(PropertyChangedEventArgs e)
        {
            SaleAdditionalPaymentBox.Visibility = _viewModel.AdditionalPaymentLayoutVisibility ? Visibility.Visible : Visibility.Collapsed;
        }

        private void BindViewModel()
        {
            // Registers one handler per view model property and event, keeping the registrations
            // in _binds, and passes Dispatcher.RunOnUiThread to the builder for running the
            // callbacks. The last four properties use inline lambdas instead of named handlers.
            // Adding a displayed field means adding a ReadOnlyProperty entry here.
            Core.Helpers.Mvvm.Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.RefundTotalLabel), OnRefundTotalLabelChanged)
                .ReadOnlyProperty(nameof(_viewModel.TotalRefund), OnTotalRefundChanged)
                .ReadOnlyProperty(nameof(_viewModel.CashRefund), OnCashRefundChanged)
                .ReadOnlyProperty(nameof(_viewModel.CashlessRefund), OnCashlessRefundChanged)
                .ReadOnlyProperty(nameof(_viewModel.BonusPayment), OnBonusPaymentChanged)
                .ReadOnlyProperty(nameof(_viewModel.TradePoint), OnTradePointChanged)
                .ReadOnlyProperty(nameof(_viewModel.CashPaymentLayoutVisibility), OnCashPaymentLayoutVisibilityChanged)
                .ReadOnlyProperty(nameof(_viewModel.CashlessPaymentLayoutVisibility), OnCashlessPaymentLayoutVisibilityChanged)
                .ReadOnlyProperty(nameof(_viewModel.CashRefundPaymentLayoutVisibility), OnCashRefundPaymentLayoutVisibilityChanged)
                .ReadOnlyProperty(nameof(_viewModel.CashlessRefundPaymentLayoutVisibility), OnCashlessRefundPaymentLayoutVisibilityChanged)
                .ReadOnlyProperty(nameof(_viewModel.BonusPaymentLayoutVisibility), OnBonusPaymentLayoutVisibilityChanged)
                .ReadOnlyProperty(nameof(_viewModel.TradePointLayoutVisibility), OnTradePointLayoutVisibilityChanged)
                .ReadOnlyProperty(nameof(_viewModel.Total), OnTotalChanged)
                .ReadOnlyProperty(nameof(_viewModel.CashPayment), OnCashPaymentChanged)
                .ReadOnlyProperty(nameof(_viewModel.CashlessPayment), OnCashlessPaymentChanged)
                .ReadOnlyProperty(nameof(_viewModel.RefundLayoutVisibility), OnRefundLayoutVisibilityChanged)
                .ReadOnlyProperty(nameof(_viewModel.TradePointLabel), OnTradePointLabelChanged)
                .ReadOnlyProperty(nameof(_viewModel.TotalLabel), OnTotalLabelChanged)
                .ReadOnlyProperty(nameof(_viewModel.BonusLabel), OnBonusLabelChanged)
                .ReadOnlyProperty(nameof(_viewModel.Title), OnTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.DeleteSaleButtonText), OnDeleteSaleButtonTextChanged)
                .ReadOnlyProperty(nameof(_viewModel.Sale), OnSaleChanged)
                .ReadOnlyProperty(nameof(_viewModel.AdditionalPayment), OnAdditionalPaymentChanged)
                .ReadOnlyProperty(nameof(_viewModel.AdditionalLabel), OnAdditionalLabelChanged)
                .ReadOnlyProperty(nameof(_viewModel.AdditionalPaymentLayoutVisibility), OnAdditionalPaymentLayoutVisibilityChanged)
                .ReadOnlyProperty(nameof(_viewModel.CashLabel), _ => SaleCashPaymentLabel.Text = _viewModel.CashLabel)
                .ReadOnlyProperty(nameof(_viewModel.CashlessLabel), _ => SaleCashlessPaymentLabel.Text = _viewModel.CashlessLabel)
                .ReadOnlyProperty(nameof(_viewModel.RefundCashLabel), _ => SaleCashRefundLabel.Text = _viewModel.RefundCashLabel)
                .ReadOnlyProperty(nameof(_viewModel.RefundCashlessLabel), _ => SaleCashlessRefundLabel.Text = _viewModel.RefundCashlessLabel)
                .Subscribe(_viewModel.ConfirmDialogRequested, ViewModelOnConfirmDialogRequested)
                .Subscribe(_viewModel.CloseRequested, ViewModelOnCloseRequested)
                .Subscribe(_viewModel.RefreshListRequested, ViewModelOnRefreshListRequested);
        }
    }
}
