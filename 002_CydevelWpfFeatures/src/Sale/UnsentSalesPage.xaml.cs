/*
 * Lists the unsent sales held by UnsentViewModel and shows the one the user picks. On load, the
 * page puts its send button on the host window's toolbar and hides search. It then binds
 * view-model properties and events to UI handlers, marshalled to the UI thread, and only then
 * starts the view model. Unload reverses this: it restores search, stops the view model and
 * disposes the bindings. The view model drives the list rebuild, the sale overlay and
 * synchronisation through events; clicks on sales and toolbar buttons go back to it as commands.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Database.AccountDatabase.Entities;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Sale.ViewModels.Unsent;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Features.Statistics;
using Cydevel.Wpf.Helpers;
using Cydevel.Wpf.Helpers.Controls;
using MaterialDesignThemes.Wpf;

namespace Cydevel.Wpf.Features.Sale
{
    /// <summary>
    ///     Логика взаимодействия для UnsentSalesPage.xaml
    /// </summary>
    public partial class UnsentSalesPage
    {
        /// <summary>
        /// Owns every subscription made in BindViewModel; disposing it on unload detaches them all.
        /// </summary>
        private readonly Disposable _binds = new Disposable();
        private readonly UnsentViewModel _viewModel;
        private AccountContext _accountContext;
        /// <summary>
        /// At most one sale overlay exists; it is replaced or cleared before another is made.
        /// </summary>
        private CompletedSaleControl _saleControl;
        /// <summary>
        /// Created once so that the Contains and Remove calls on the toolbar find this same
        /// instance; its name stays empty until SendButtonTitle is pushed.
        /// </summary>
        private readonly ToolbarButtonModel _sendButtonModel;

        public UnsentSalesPage(AccountContext accountContext)
        {
            _accountContext = accountContext;
            _viewModel = accountContext.Resolver.Resolve<UnsentViewModel>();

            InitializeComponent();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // Makes the page itself the binding source, so properties such as Items2 are reachable
            // from XAML.
            DataContext = this;

            _sendButtonModel = new ToolbarButtonModel(100, string.Empty, PackIconKind.Send, () => _viewModel.SendCommand());
        }

        /// <summary>
        /// Set only between load and unload; it is null outside that span.
        /// </summary>
        public NavigationWindow NavigationWindow { get; private set; }

        /// <summary>
        /// A flat list: each sale row is followed by its item rows and a separator.
        /// </summary>
        public ObservableCollection<object> Items2 { get; } = new ObservableCollection<object>();

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The window must be assigned before binding, since the title, subtitle and
            // send-button handlers read it. StartCommand comes last so any events it raises
            // already have listeners.
            SetupNavigationButtons();
            BindViewModel();
            _viewModel.StartCommand();

            UnsentSaleLabel.Content = CommonResources.statistics_second_screen_title;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Undoes the collapse done in SetupNavigationButtons.
            if (NavigationWindow?.ToolbarSearchView is { } searchView)
                searchView.Visibility = Visibility.Visible;

            NavigationWindow = null;

            _viewModel.StopCommand();
            _binds.Dispose();
        }

        private void RefreshItemsList()
        {
            // Items2 feeds the UI, so the rebuild runs on the UI thread.
            Application.Current.Dispatcher.RunOnUiThread(() =>
            {
                // Old sale rows are unhooked before clearing so discarded view models no longer
                // call into the page.
                foreach (var obj in Items2)
                    if (obj is Core.Features.Sale.ViewModels.Item.SaleListElementViewModel sale)
                        sale.Clicked -= SaleElementOnClicked;

                Items2.Clear();

                // Two unsent sales with 3 and 1 items give 2 sale rows, 4 item rows and 2
                // separators, so Items2 holds 8 entries.
                foreach (var unsent in _viewModel.UnsentSales)
                {
                    var viewModel = new Core.Features.Sale.ViewModels.Item.SaleListElementViewModel(_viewModel.TimeConverter, _viewModel.PriceList)
                    {
                        Sale = unsent
                    };
                    viewModel.SetWarningImageVisibleCommand(true);
                    viewModel.Clicked += SaleElementOnClicked;
                    Items2.Add(viewModel);

                    foreach (var item in viewModel.SaleItems)
                        Items2.Add(item);

                    Items2.Add(new SeparatorStub());
                }
            });
        }

        private void SaleElementOnClicked(object sender, Core.Database.AccountDatabase.Entities.Sale e)
        {
            _viewModel.ShowSaleCommand(e, false);
        }

        private void SetupNavigationButtons()
        {
            // GetWindow returns null when the page is not hosted in a window, and the cast keeps
            // null, hence the null-conditional calls. A window of another type makes the cast
            // throw.
            NavigationWindow = (NavigationWindow) Window.GetWindow(this);
            // The toolbar is emptied so only this page's send button remains.
            NavigationWindow?.ToolbarButtons.Clear();

            if (NavigationWindow?.ToolbarSearchView is { } searchView)
                searchView.Visibility = Visibility.Collapsed;

            NavigationWindow?.ToolbarButtons.Add(_sendButtonModel);
        }

        private void ViewModelOnRefreshListRequested(object e)
        {
            RefreshItemsList();
        }

        private void ViewModelOnShowSaleRequested(Core.Database.AccountDatabase.Entities.Sale e)
        {
            // An already open sale is removed and unhooked before the new one replaces it.
            if (_saleControl != null)
            {
                UnsentSaleScreen.Children.Remove(_saleControl);
                _saleControl.OnClosed -= OnSaleClosed;
                _saleControl = null;
            }
            
            _saleControl = new CompletedSaleControl(_accountContext, Core.Features.Infrastructure.CydevelView.Sale, e, false);
            _saleControl.OnClosed += OnSaleClosed;
            UnsentSaleScreen.Children.Add(_saleControl);
            // The overlay becomes visible only after the control is in place.
            UnsentSaleScreen.Visibility = Visibility.Visible;
        }

        private void OnSaleClosed(object sender, EventArgs e)
        {
            // The handler is detached first, then the view model is told, then the control is
            // removed and the overlay hidden.
            _saleControl.OnClosed -= OnSaleClosed;
            _viewModel.SaleClosedCommand();
            UnsentSaleScreen.Children.Remove(_saleControl);
            _saleControl = null;
            
            UnsentSaleScreen.Visibility = Visibility.Collapsed;
        }

        private void ViewModelOnStartSyncRequested(object e)
        {
            NavigationWindow.StartSynchronization();
        }

        private void ExplanatoryControl_OnButtonClicked(object sender, EventArgs e)
        {
            // The control's current tag tells the view model which explanation's button was
            // pressed.
            _viewModel.ExplanatoryButtonClickedCommand(ExplanatoryControl.ExplanatoryTag);
        }

        private void ViewModelOnToastRequested(ToastRequestedArgs e)
        {
            Snackbar.MessageQueue.Enqueue(e.Message);
        }

        private void ViewModelOnInactiveChanged(PropertyChangedEventArgs e)
        {
            Inactive.Visibility = _viewModel.Inactive ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ViewModelOnUnsentRefundsVisibleChanged(PropertyChangedEventArgs e)
        {
            UnsendRefundsGrid.Visibility = _viewModel.UnsentRefundsVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ViewModelOnExplanatoryInfoChanged(PropertyChangedEventArgs e)
        {
            var info = _viewModel.ExplanatoryInfo;
            // A null info hides the panel; otherwise Show fills it from the info fields.
            if (info != null)
            {
                ExplanatoryControl.Show(info.Title, info.Description, info.ButtonText, null, info.Tag, info.MessageType);
                return;
            }

            ExplanatoryControl.Visibility = Visibility.Collapsed;
        }

        private void ViewModelOnSendButtonTitleChanged(PropertyChangedEventArgs e)
        {
            _sendButtonModel.Name = _viewModel.SendButtonTitle;
        }

        private void ViewModelOnUnsentRefundsTitleChanged(PropertyChangedEventArgs e)
        {
            UnsentRefundsTitle.Content = _viewModel.UnsendedRefundsTitle;
        }

        private void ViewModelOnUnsentRefundsValueChanged(PropertyChangedEventArgs e)
        {
            UnsentRefundsValue.Content = _viewModel.UnsentRefundsValue;
        }

        private void ViewModelOnSendButtonVisibleChanged(PropertyChangedEventArgs e)
        {
            // Nothing is done while the page is not loaded in a window.
            if (NavigationWindow == null)
                return;

            if (_viewModel.SendButtonVisible)
            {
                // The Contains check keeps repeated "visible" notifications from adding the button
                // twice.
                if (!NavigationWindow.ToolbarButtons.Contains(_sendButtonModel))
                    NavigationWindow.ToolbarButtons.Add(_sendButtonModel);
            }
            else
            {
                NavigationWindow.ToolbarButtons.Remove(_sendButtonModel);
            }
        }

        private void ViewModelOnTitleChanged(PropertyChangedEventArgs e)
        {
            NavigationWindow.ToolbarTitle = _viewModel.Title;
        }

        private void ViewModelOnSubtitleChanged(PropertyChangedEventArgs e)
        {
            NavigationWindow.ToolbarSubtitle = _viewModel.Subtitle;
        }

        private void BindViewModel()
        {
            // Each entry links a view-model property name or event to a handler. The builder runs
            // the handlers through Dispatcher.RunOnUiThread and keeps the registrations in _binds
            // so unload can release them.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.UnsendedRefundsTitle), ViewModelOnUnsentRefundsTitleChanged)
                .Subscribe(_viewModel.ToastRequest, ViewModelOnToastRequested)
                .ReadOnlyProperty(nameof(_viewModel.Inactive), ViewModelOnInactiveChanged)
                .ReadOnlyProperty(nameof(_viewModel.UnsentRefundsVisible), ViewModelOnUnsentRefundsVisibleChanged)
                .ReadOnlyProperty(nameof(_viewModel.ExplanatoryInfo), ViewModelOnExplanatoryInfoChanged)
                .ReadOnlyProperty(nameof(_viewModel.SendButtonTitle), ViewModelOnSendButtonTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.UnsentRefundsValue), ViewModelOnUnsentRefundsValueChanged)
                .ReadOnlyProperty(nameof(_viewModel.SendButtonVisible), ViewModelOnSendButtonVisibleChanged)
                .ReadOnlyProperty(nameof(_viewModel.Title), ViewModelOnTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.Subtitle), ViewModelOnSubtitleChanged)
                .Subscribe(_viewModel.RefreshListRequested, ViewModelOnRefreshListRequested)
                .Subscribe(_viewModel.ShowSaleRequested, ViewModelOnShowSaleRequested)
                .Subscribe(_viewModel.StartSyncRequested, ViewModelOnStartSyncRequested);
        }
    }
}
