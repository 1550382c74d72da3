/*
 * Lists deferred sales from a resolved view model and opens one chosen sale at a time in an
 * embedded SaleWindow. The constructor wires Loaded and Unloaded. On load the page takes over the
 * host navigation window's toolbar, binds view model events and properties, then starts the view
 * model. On unload it restores the search view, stops the view model and disposes the bindings.
 * Refresh requests rebuild a flat display list, and show requests replace any hosted sale window
 * in DeferredSaleScreen.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Database.AccountDatabase.Entities;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Sale.ViewModels.Deferred;
using Cydevel.Core.Features.Sale.ViewModels.Item;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Item.ViewModels.Sale.Features;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Infrastructure;
using JetBrains.Annotations;

namespace Cydevel.Wpf.Features.Sale
{
	public partial class DeferredSalesPage : Page
	{
		public NavigationWindow NavigationWindow { get; private set; }

		/// <summary>
		/// Collects every subscription made in BindViewModel; OnUnloaded disposes it so the page
		/// stops reacting to view model events once it leaves the window.
		/// </summary>
		private readonly Core.Helpers.Mvvm.Disposable _binds = new Core.Helpers.Mvvm.Disposable();
		/// <summary>
		/// Mixed-type list the view binds to, holding for each sale its SaleListElementViewModel
		/// row, then that sale's SaleItems, then a SeparatorStub.
		/// </summary>
		public ObservableCollection<object> Items2 { get; } = new ObservableCollection<object>();

		private readonly DeferredViewModel _viewModel;

		private SaleWindow _deferredSale;

		private AccountContext _accountContext;
		private TenantContext _tenantContext;
		
		public DeferredSalesPage(AccountContext accountContext, TenantContext tenantContext)
		{
			_accountContext = accountContext;
			_tenantContext = tenantContext;
			_viewModel = accountContext.Resolver.Resolve<DeferredViewModel>();
			

			// The page is its own data context so the XAML can bind to Items2.
			DataContext = this;
			InitializeComponent();
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Must run before BindViewModel, because the Title and Subtitle bindings write
			// straight to NavigationWindow.
			SetupNavigationButtons();
			BindViewModel();
			_viewModel.StartCommand();
			DeferredSaleLabel.Content = Core.Resources.Strings.CommonResources.statistics_second_screen_title;
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			if (NavigationWindow?.ToolbarSearchView != null)
				NavigationWindow.ToolbarSearchView.Visibility = Visibility.Visible;

			NavigationWindow = null;
			_viewModel.StopCommand();
			_binds.Dispose();
		}

		private void BindViewModel()
		{
			Core.Helpers.Mvvm.Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
				.Subscribe(_viewModel.RefreshListRequested, ViewModelOnRefreshListRequested)
				.Subscribe(_viewModel.ShowSaleRequested, ViewModelOnShowSaleRequested)
				.Subscribe(_viewModel.StartSyncRequested, ViewModelOnStartSyncRequested)
				.ReadOnlyProperty(nameof(_viewModel.Inactive), a => Inactive.Visibility = (_viewModel.Inactive) ? Visibility.Visible : Visibility.Collapsed)
				.Subscribe(_viewModel.ToastRequest, e => Snackbar.MessageQueue.Enqueue(e.Message))
				.ReadOnlyProperty(nameof(_viewModel.ExplanatoryInfo), a =>
				{
					// A null ExplanatoryInfo hides the control instead of showing an empty
					// message.
					if (_viewModel.ExplanatoryInfo != null)
						ExplanatoryControl.Show(_viewModel.ExplanatoryInfo.Title, _viewModel.ExplanatoryInfo.Description, _viewModel.ExplanatoryInfo.ButtonText, null, _viewModel.ExplanatoryInfo.Tag, _viewModel.ExplanatoryInfo.MessageType);
					else
					{
						ExplanatoryControl.Visibility = Visibility.Hidden;
					}
				})
				.ReadOnlyProperty(nameof(_viewModel.Title), a => NavigationWindow.ToolbarTitle = _viewModel.Title)
				.ReadOnlyProperty(nameof(_viewModel.Subtitle), a => NavigationWindow.ToolbarSubtitle = _viewModel.Subtitle);
		}

		private void RefreshItemsList()
		{
			Application.Current.Dispatcher.RunOnUiThread(() =>
			{
				// Clicked is removed from the old rows before clearing so discarded rows no longer
				// call back into the page.
				foreach (var i in Items2)
				{
					if (i is SaleListElementViewModel s)
						s.Clicked -= SaleElementOnClicked;
				}
				
				Items2.Clear();
				
				foreach (var x in _viewModel.DeferredSales)
				{
					// For example, a sale with two items adds four entries: this row, the two
					// items and one separator.
					var sale = new SaleListElementViewModel(_viewModel.TimeConverter, _viewModel.PriceList, false, false) {Sale = x};

					sale.SetWarningImageVisibleCommand(true);
					sale.Clicked += SaleElementOnClicked;
					Items2.Add(sale);

					foreach (var i in sale.SaleItems)
					{
						Items2.Add(i);
					}
					Items2.Add(new SeparatorStub());
				}
			});
		}

		private void SaleElementOnClicked([CanBeNull] object sender, Core.Database.AccountDatabase.Entities.Sale e)
		{
			
			_viewModel.ShowSaleCommand(e, false);
		}
		
		private void SetupNavigationButtons()
		{
			// Window.GetWindow gives null when the page is not in a window, and the cast throws if
			// the host is another window type.
			NavigationWindow = (NavigationWindow)Window.GetWindow(this);
			NavigationWindow?.ToolbarButtons.Clear();

			if (NavigationWindow?.ToolbarSearchView != null)
				NavigationWindow.ToolbarSearchView.Visibility = Visibility.Hidden;
		}

		private void ViewModelOnRefreshListRequested(object e)
		{
			RefreshItemsList();
		}

		private void OnSaleClosed(object sender, EventArgs e)
		{
			// Unhooked first so this closed window raises nothing more into the page.
			_deferredSale.OnClosed -= OnSaleClosed;
			
			_viewModel.SaleClosedCommand();
			
			DeferredSaleScreen.Children.Remove(_deferredSale);
			
			_deferredSale = null;
			
			DeferredSaleScreen.Visibility = Visibility.Hidden;
		}

		private void ViewModelOnStartSyncRequested(object e)
		{
			NavigationWindow.StartSynchronization();
		}

		private void ViewModelOnShowSaleRequested(Guid saleId)
		{
			// Only one sale window is hosted at a time, so an existing one is removed and unhooked
			// before the new one replaces it.
			if (_deferredSale != null)
			{
				DeferredSaleScreen.Children.Remove(_deferredSale);
				_deferredSale.OnClosed -= OnSaleClosed;
				_deferredSale = null;
			}

			_deferredSale = new SaleWindow(_accountContext, _tenantContext, saleId, false);
			_deferredSale.OnClosed += OnSaleClosed;
			DeferredSaleScreen.Children.Add(_deferredSale);
			DeferredSaleScreen.Visibility = Visibility.Visible;
		}

		private void ExplanatoryControl_OnButtonClicked(object sender, EventArgs e)
		{
			// Passes back the tag given to Show in the ExplanatoryInfo binding, so the view model
			// can tell which message's button was pressed.
			_viewModel.ExplanatoryButtonClickedCommand(ExplanatoryControl.ExplanatoryTag);
		}
	}
}
