/*
 * Runs the price list's store tab on the shared tab logic of PriceListTabViewModel, using
 * StoreTab. When the tab has no products and no user-started full synchronization is running, it
 * shows a prepared empty-store explanatory panel whose button starts a full synchronization. In
 * every other case it falls back to the base class's explanatory choice.
 */
using System;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Sale;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.PriceList.ViewModels
{
	internal sealed class PriceListStoreTabViewModel : PriceListTabViewModel, IPriceListStoreTabViewModel
	{
		private readonly ITransformedPriceListService _transformedPriceListService;
		private readonly ExplanatoryInfo _emptyStoreExplanatory;

		public PriceListStoreTabViewModel(AccountContext accountContext,
										  ITimeConverter timeConverter,
										  ISynchronizationTimeRepository synchronizationTimeRepository,
										  IPriceList priceList,
										  ITransformedPriceListService transformedPriceListService,
										  IFullSynchronizationByUserService fullSynchronizationByUserService,
										  ICurrentSaleService currentSaleService,
										  IUserService userService,
										  IBeepService beepService,
										  IAppDeviceService appDeviceService,
										  IPriceElementHiddenService priceElementHiddenService,
										  IAppThemeService themeService)
			: base(accountContext,
				   timeConverter,
				   synchronizationTimeRepository,
				   priceList,
				   transformedPriceListService,
				   fullSynchronizationByUserService,
				   currentSaleService,
				   userService,
				   beepService,
				   appDeviceService,
				   priceElementHiddenService,
				   themeService)
		{
			_transformedPriceListService = transformedPriceListService ?? throw new ArgumentNullException(nameof(transformedPriceListService));
			// Built once and reused. Its action calls the base class's synchronization service
			// each time the button is pressed, and the other callback is left null.
			_emptyStoreExplanatory = new ExplanatoryInfo(CommonResources.explanatory_empty_store_title,
														 CommonResources.explanatory_empty_store_description,
														 CommonResources.explanatory_refresh_info_button,
														 async () => await FullSynchronizationByUserService.FullSynchronizationByUser(),
														 null,
														 ExplanatoryMessageType.EmptyStore);
		}

		protected override ITab Tab => _transformedPriceListService.StoreTab;

		protected override void ApplyExplanatory()
		{
			// While a full synchronization is in progress, the empty-store panel and its refresh
			// button stay hidden, and the base explanatory applies instead, even if the tab is
			// empty.
			if (Tab.ProductsFilteredByTab.Count == 0 && !FullSynchronizationByUserService.FullSynchronizationByUserInProgress)
				Explanatory = _emptyStoreExplanatory;
			else
				base.ApplyExplanatory();
		}
	}
}
