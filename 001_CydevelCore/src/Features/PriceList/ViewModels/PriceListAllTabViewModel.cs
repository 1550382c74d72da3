/*
 * Binds the shared tab logic of PriceListTabViewModel to the all-products tab. The constructor
 * passes every dependency to the base class and keeps its own reference to the transformed
 * price-list service, and the Tab override returns that service's AllTab.
 */
using System;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Sale;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Features.User;

namespace Cydevel.Core.Features.PriceList.ViewModels
{
	internal sealed class PriceListAllTabViewModel : PriceListTabViewModel, IPriceListAllTabViewModel
	{
		private readonly ITransformedPriceListService _transformedPriceListService;

		public PriceListAllTabViewModel(AccountContext accountContext,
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
			// The base also receives this service; this copy exists to read AllTab. The null check
			// runs only after the base constructor has finished.
			_transformedPriceListService = transformedPriceListService ?? throw new ArgumentNullException(nameof(transformedPriceListService));
		}

		/// <summary>
		/// Read on each access rather than cached, so it returns whatever AllTab the service holds
		/// at that moment.
		/// </summary>
		protected override ITab Tab => _transformedPriceListService.AllTab;
	}
}
