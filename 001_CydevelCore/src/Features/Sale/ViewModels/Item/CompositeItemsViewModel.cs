/*
 * Shows a sale item's components as bindable list data, filling the list only once the price list
 * reports it is synchronized. CreateCommand stores the components and subscribes to the price
 * list's synchronize events, and CloseCommand removes those subscriptions, so each CreateCommand
 * needs a matching CloseCommand. When a synchronization finishes, the list is rebuilt and
 * IsSynchronized is raised again so the view can refresh.
 */
using System;
using System.Collections.Generic;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Helpers;
using Cydevel.Core.Resources.Strings;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Infrastructure;
using MethodBoundaryAspect.Fody.Attributes;

namespace Cydevel.Core.Features.Sale.ViewModels.Item
{
	[SafeInvoke]
	public class CompositeItemsViewModel : NotifyObject
	{
		private Guid _itemServerId;
		private List<SaleItemComponent> _compositeItems;
		private string _title;
		private Product _item;

		public IPriceList PriceList { get; }

		public ViewRequest CloseRequested { get; } = new ViewRequest();

		private readonly IGlobalAlertDialogService _globalAlertDialogService;
		private readonly IAnalyticsService _analyticsService;

		public CompositeItemsViewModel(IPriceList priceList, IGlobalAlertDialogService globalAlertDialogService,
			IAnalyticsService analyticsService)
		{
			_globalAlertDialogService = globalAlertDialogService ??
			                            throw new ArgumentNullException(nameof(globalAlertDialogService));
			_analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
			PriceList = priceList ?? throw new ArgumentNullException(nameof(priceList));
		}

		/// <summary>
		/// Reports the exception to analytics and shows its text in a dialog. Any exception from
		/// that reporting is swallowed, and the finally block requests closing the view in every
		/// case, even when reporting failed.
		/// </summary>
		public void OnSafeInvokeException(MethodExecutionArgs args)
		{
			try
			{
				_analyticsService.Error(args.Exception, false);
				_globalAlertDialogService.ShowDialog(args.Exception?.ToString());
			}
			catch
			{
			}
			finally
			{
				CloseRequested.OnNext(null);
			}
		}

		public void CreateCommand(List<SaleItemComponent> components)
		{
			_compositeItems = components;
			// These subscriptions keep this view model reachable from the price list until
			// CloseCommand removes them. Calling CreateCommand twice without CloseCommand
			// subscribes each handler twice.
			PriceList.SynchronizeStarted += PriceListOnSynchronizeStarted;
			PriceList.SynchronizeFinished += PriceListOnSynchronizeFinished;
			Title = CommonResources.composite_items;
			// When not yet synchronized, CompositeItems stays null until
			// PriceListOnSynchronizeFinished fills it.
			if (IsSynchronized)
			{
				FillCompositeItems();
			}
		}

		public void CloseCommand()
		{
			PriceList.SynchronizeStarted -= PriceListOnSynchronizeStarted;
			PriceList.SynchronizeFinished -= PriceListOnSynchronizeFinished;
		}

		public void BackPressedCommand()
		{
			CloseRequested.OnNext(null);
		}

		private void FillCompositeItems()
		{
			// The lambda reads the _compositeItems field when called, so the proxy sees whatever
			// list was stored last.
			CompositeItems =
				new ListDataProxy<SaleItemComponent>(() => _compositeItems, null, null);

			OnPropertyChanged(nameof(CompositeItems));
		}

		private void PriceListOnSynchronizeStarted(object sender, EventArgs eventArgs)
		{
			OnPropertyChanged(nameof(IsSynchronized));
		}

		private void PriceListOnSynchronizeFinished(object sender, ResultEventArgs resultEventArgs)
		{
			// The list is rebuilt whatever result resultEventArgs carries.
			FillCompositeItems();
			OnPropertyChanged(nameof(IsSynchronized));
		}

		public bool IsSynchronized => PriceList.IsSynchronized;

		public string Title
		{
			get => _title;
			set => Set(ref _title, value);
		}

		public IListData<SaleItemComponent> CompositeItems { get; private set; }
	}
}
