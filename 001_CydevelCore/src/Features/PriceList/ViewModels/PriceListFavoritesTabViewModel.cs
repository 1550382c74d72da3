/*
 * Runs the price list's favorites tab. It points the shared base tab logic at FavoriteTab and
 * shows a hint on adding favorites while that tab holds no products. StartCommand subscribes to
 * changes of PriceListElements and sets the hint once, and StopCommand unsubscribes. The two calls
 * must be paired, or handlers pile up.
 */
using System;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Sale;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Features.User;
using Cydevel.Core.Resources.Strings;
using Cydevel.Core.Helpers;

namespace Cydevel.Core.Features.PriceList.ViewModels
{
	internal sealed class PriceListFavoritesTabViewModel : PriceListTabViewModel, IPriceListFavoritesTabViewModel
	{
		private readonly ITransformedPriceListService _transformedPriceListService;

		public PriceListFavoritesTabViewModel(AccountContext accountContext,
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
		}

		protected override ITab Tab => _transformedPriceListService.FavoriteTab;

		public override void StartCommand()
		{
			base.StartCommand();

			PriceListElements.CollectionChanged += PriceListElementsOnCollectionChanged;

			ApplyHelpText();

			// Set after the base start logic, so it overrides any value the base gave the
			// up-one-category button.
			CategoryUpButtonVisible = false;
		}

		public override void StopCommand()
		{
			base.StopCommand();

			PriceListElements.CollectionChanged -= PriceListElementsOnCollectionChanged;
		}

		/// <summary>
		/// Any change to the displayed elements re-evaluates the hint; the event arguments are not
		/// used.
		/// </summary>
		private void PriceListElementsOnCollectionChanged(object sender, EventArgs eventArgs)
		{
			ApplyHelpText();
		}

		private void ApplyHelpText()
		{
			// The count comes from Tab.ProductsFilteredByTab, not from PriceListElements. With
			// zero favorite products the hint text is shown; with one or more, HelpText becomes
			// null.
			HelpText = Tab.ProductsFilteredByTab.Count == 0 ? CommonResources.help_how_add_favorite_product : null;
		}
	}
}
