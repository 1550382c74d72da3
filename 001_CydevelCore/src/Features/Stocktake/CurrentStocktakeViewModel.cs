/*
 * Shows the current stocktake's items and opens an item dialog when one is tapped. Inactive is set
 * while a dialog is open and blocks further taps until ItemClosedCommand clears it. Items whose
 * product is not found in the price list are ignored.
 */
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using JetBrains.Annotations;

namespace Cydevel.Core.Features.Stocktake
{
	public sealed class CurrentStocktakeViewModel : NotifyObject
	{
		private readonly IStocktakeService _stocktakeService;
		private bool _inactive;

		public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequested { get; } = new ViewRequest<ConfirmDialogRequestedArgs>();

		public ViewRequest<StocktakeItem> ItemDialogRequested { get; } = new ViewRequest<StocktakeItem>();

		public CurrentStocktakeViewModel(IStocktakeService stocktakeService, [NotNull] IPriceList priceList)
		{
			_stocktakeService = stocktakeService;
			PriceList = priceList;
		}

		public IPriceList PriceList { get; }

		public IListData<StocktakeItem> StocktakeItems => _stocktakeService.CurrentStocktakeItems;

		public bool Inactive
		{
			get => _inactive;
			private set => Set(ref _inactive, value);
		}

		public void StocktakeItemClicked(StocktakeItem item)
		{
			if (Inactive)
			{
				return;
			}

			// A product missing from the price list gives no dialog and no feedback.
			if (PriceList.GetPriceListItemByServerId(item.ProductId) == null)
			{
				return;
			}

			ItemDialogRequested?.OnNext(item);
			// Set after the request so further taps are ignored until ItemClosedCommand.
			Inactive = true;
		}

		[UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
		public void ItemClosedCommand()
		{
			Inactive = false;
		}
	}
}
