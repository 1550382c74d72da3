/*
 * Hosts a product statistics list for one sales type. The constructor resolves the view model from
 * the account's resolver and sets up its commands. OnLoaded binds the view model, listens to its
 * product collection and finds the host NavigationWindow. Each collection change or refresh
 * request rebuilds Items2 from scratch on the UI thread. Confirm and detail dialogs are added to
 * the window's HostGrid and removed when they report a result. OnUnloaded disposes the bindings
 * and detaches the collection handler, so every load binds again.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Statistics;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Item.ViewModels.Sale.Features;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Features.Infrastructure;

namespace Cydevel.Wpf.Features.Statistics
{
	public partial class ProductsStatistics : UserControl, ConfirmDialog.IOnConfirmDialogResultListener
	{
		public NavigationWindow NavigationWindow { get; private set; }

		public event EventHandler ShowDateDialog;

		private readonly TenantContext _tenantContext;
		private readonly ProductsStatisticsViewModel _viewModel;
		private readonly SalesType _salesType;

		public ProductsStatistics(AccountContext accountContext, TenantContext tenantContext, SalesType salesType, ProductRatingMode productRatingMode)
		{
			_tenantContext = tenantContext;
			_viewModel = accountContext.Resolver.Resolve<ProductsStatisticsViewModel>();
			_salesType = salesType;
			_viewModel.InitCommand(salesType);
			InitializeComponent();
			_viewModel.CreateCommand(productRatingMode);
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
			// The control itself is the DataContext, so XAML bindings such as the one to Items2
			// resolve against this class rather than the view model.
			DataContext = this;
			TotalTitle.Text = CommonResources.common_total + ":";
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			BindViewModel();
			_viewModel.ProductsListData.CollectionChanged += ProductsOnCollectionChanged;
			// A refresh starts on load only when the view model already holds products but no
			// elements exist yet. For example, with 3 products and an empty Items2 a refresh
			// starts, and with 0 products nothing starts here.
			if ((Items2.Count == 0) && _viewModel.ProductsListData.Count > 0)
				_viewModel.StartRefreshCommand();
			// The host window must be a NavigationWindow or this cast throws. The dialog handlers
			// read HostGrid from this property.
			NavigationWindow = (NavigationWindow) Window.GetWindow(this);
		}

		private void ProductsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			Application.Current.Dispatcher.RunOnUiThread(() =>
			{
				// The change type is ignored and every change rebuilds all elements, so adding one
				// product to a list of 20 recreates 21 elements.
				Items2.Clear();
				foreach (var product in _viewModel.ProductsListData)
				{
					var element = new StatisticSaleItemElement(product.ToStatisticItem(), false, _tenantContext);
					Items2.Add(element);
				}
				NumberOfTitlesTextBlock.Text = _viewModel.ProductsListData.Count.ToString();
				SumTextBlock.Text = _viewModel.SalesPrice;
			});
		}

		public System.Collections.ObjectModel.ObservableCollection<object> Items2 { get; } = new System.Collections.ObjectModel.ObservableCollection<object>();

		private void ViewModelLaunchDetailsScreen(ProductsStatisticsViewModel.SalesStatisticDetailInfo info)
		{
			var dialog = new StatisticsDetailDialog(info);
			// A new detail dialog is added only if none is already in HostGrid. Otherwise this
			// dialog is never shown, and its close handler finds nothing to remove.
			if (!NavigationWindow.HostGrid.Children.OfType<StatisticsDetailDialog>().Any())
				NavigationWindow.HostGrid.Children.Add(dialog);

			dialog.StatisticsDetailDialogResulted += () =>
			{
				if (NavigationWindow.HostGrid.Children.Contains(dialog))
					NavigationWindow.HostGrid.Children.Remove(dialog);
			};
		}

		private readonly Cydevel.Core.Helpers.Mvvm.Disposable _binds = new Cydevel.Core.Helpers.Mvvm.Disposable();

		private void ViewModelOnRangeTypeDialogRequested(object e)
		{
			ShowDateDialog?.Invoke(this, EventArgs.Empty);
		}

		private void ViewModelOnConfirmRequested(ConfirmDialogRequestedArgs e)
		{
			var confirmDialog = new ConfirmDialog(e, this);
			NavigationWindow?.HostGrid?.Children.Add(confirmDialog);
		}

		private void ViewModelOnRefreshListRequested(object obj)
		{
			// A Reset event is used only to satisfy the handler's signature, because the handler
			// rebuilds the list whatever the arguments are.
			Application.Current.Dispatcher.RunOnUiThread(() => ProductsOnCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)));
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			// Disposing _binds ends the subscriptions that BindViewModel made, which keeps the
			// rebinding in OnLoaded from stacking callbacks.
			_binds.Dispose();
			_viewModel.ProductsListData.CollectionChanged -= ProductsOnCollectionChanged;
		}


		public void OnDialogResult(ConfirmDialog dialog, string tag, DialogButton button)
		{
			// Positive maps to Positive and any other button maps to Negative before the tag is
			// passed to the view model.
			_viewModel.OnDialogResultCommand(tag, button == DialogButton.Positive ? ConfirmDialogButton.Positive : ConfirmDialogButton.Negative);
			//Hide confirm dialog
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

		private void InfoOnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			_viewModel.DetailInfoImageClicked();
		}
	}
}
