/*
 * Shows how much of one item other trade points hold, using a view model resolved from the account
 * context. The constructor passes the item id to the view model. Loading wires property bindings
 * and starts the view model's command, and unloading closes that command and disposes the
 * bindings. A progress grid shows until the view model reports it is synchronized. Both dialog
 * closing and the close button raise DialogCloseRequested for the host.
 */
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Sale.ViewModels.Item;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Sale;
using System;
using System.Windows;

namespace Cydevel.Wpf.Features.PriceList.Controls
{
	public partial class ProductAmountOnTradePointsUserControl
	{
		public event Action DialogCloseRequested;

		private readonly ProductAmountOnTradePointsViewModel _viewModel;

		/// <summary>
		/// Collects the bindings made in CreatePropertyBinds so OnUnloaded can release them all at
		/// once.
		/// </summary>
		private readonly Disposable _binds = new Disposable();

		public ProductAmountOnTradePointsUserControl(AccountContext accountContext, Guid itemId)
		{
			_viewModel = accountContext.Resolver.Resolve<ProductAmountOnTradePointsViewModel>();

			// The item id is set here so it is in place before OnLoaded calls CreateCommand.
			_viewModel.InitItemId(itemId);

			Loaded += OnLoaded;
			Unloaded += OnUnloaded;

			InitializeComponent();

			Title.Text = CommonResources.amount_on_trade_points_title;
			CloseButton.Content = FromAndroidResources.whats_new_close_button;
		}

		private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
		{
			_viewModel.CloseCommand();
			_binds.Dispose();
		}

		private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
		{
			CreatePropertyBinds();
			ApplyLocalization();

			_viewModel.CreateCommand();
		}

		private void CreatePropertyBinds()
		{
			// Handlers run through the dispatcher on the UI thread because they change controls.
			Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
				.ReadOnlyProperty(nameof(_viewModel.IsSynchronized), OnIsSynchronizedChanged)
				.ReadOnlyProperty(nameof(_viewModel.AmountOnOtherTradePoints), OnAmountOnOtherTradePointsChanged);
		}

		private void AddItems()
		{
			foreach (var kvp in _viewModel.AmountOnOtherTradePoints)
			{
				var saleItemDetailsUserControl = new SaleItemDetailsUserControl();
				// Each row takes the trade point's Title from the key and the amount from the
				// value.
				saleItemDetailsUserControl.SetData(kvp.Key.Title, kvp.Value);

				HostStackPanel.Children.Add(saleItemDetailsUserControl);
			}
		}

		private void ApplyLocalization()
		{
			ProgressbarLabel.Content = CommonResources.sync_in_process;
		}

		private void DialogOnDialogClosing(object sender, MaterialDesignThemes.Wpf.DialogClosingEventArgs eventargs)
		{
			DialogCloseRequested?.Invoke();
		}

		private void CloseButtonClicked(object sender, RoutedEventArgs e)
		{
			DialogCloseRequested?.Invoke();
		}

		private void OnIsSynchronizedChanged(System.ComponentModel.PropertyChangedEventArgs args)
		{
			if (_viewModel.IsSynchronized)
			{
				ProgressBarGrid.Visibility = Visibility.Collapsed;
				HostStackPanel.Visibility = Visibility.Visible;
			}
			else
			{
				ProgressBarGrid.Visibility = Visibility.Visible;
				HostStackPanel.Visibility = Visibility.Collapsed;
			}
		}

		private void OnAmountOnOtherTradePointsChanged(System.ComponentModel.PropertyChangedEventArgs args)
		{
			// A null collection leaves the current rows in place rather than clearing them.
			if (_viewModel.AmountOnOtherTradePoints == null)
			{
				return;
			}

			// Clearing first stops rows from an earlier value piling up alongside the new ones.
			HostStackPanel.Children.Clear();
			AddItems();
		}
	}
}
