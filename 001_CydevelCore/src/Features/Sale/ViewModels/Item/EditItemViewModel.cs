/*
 * Edits or deletes one line of a sale: the current sale, or a deferred sale when a non-empty
 * deferred id is given. Create finds the line, works on a copy of it and looks up its price list
 * product before handing the line's values to the ItemViewModel base. The right button writes the
 * edited values onto the copy and asks the sale service to update the sale. The left button
 * removes a line, first resolving which line when marked goods appear in several lines. Both
 * buttons set Inactive so a repeated click does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.AccountDatabase.Entities;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using MethodBoundaryAspect.Fody.Attributes;
using Scale1CConnector;

namespace Cydevel.Core.Features.Sale.ViewModels.Item
{
	[SafeInvoke]
	internal sealed class EditItemViewModel : ItemViewModel, IEditItemViewModel
	{
		public static EditItemViewModel Create(ICydevelFiscalService cydevelFiscalService, ICurrentSaleService currentSaleService,
			IUserService userService, IPriceList priceList, Guid saleItemForEditingId, string unitTitle,
			decimal baseToUnitRatio, Guid deferredSaleId, List<SaleItemComponent> components, IScale1CService scaleService,IGlobalAlertDialogService globalAlertDialogService, IAnalyticsService analyticsService,TenantContext tenantContext)
		{
			if (currentSaleService == null) throw new ArgumentNullException(nameof(currentSaleService));
			if (priceList == null) throw new ArgumentNullException(nameof(priceList));
			if (saleItemForEditingId == Guid.Empty) throw new ArgumentException(nameof(saleItemForEditingId));

			// The copy keeps edits off the stored line until UpdateItemInSale is called.
			var saleItemForEditing = deferredSaleId != Guid.Empty
				? currentSaleService.Sales.First(t => t.Id == deferredSaleId).Items.Select(x=>x.ToDomain()).First(item => item.Id == saleItemForEditingId).Copy()
				: currentSaleService.CurrentSale.Items.First(item => item.Id == saleItemForEditingId).Copy();

			var priceListItem = priceList.GetPriceListItemByServerId(saleItemForEditing.ServerProductId);

			return new EditItemViewModel(priceList, cydevelFiscalService, currentSaleService,
				userService, priceListItem, saleItemForEditing, unitTitle, baseToUnitRatio, deferredSaleId,
				components, scaleService, globalAlertDialogService, analyticsService, tenantContext);
		}

		private readonly Domain.SaleItem _saleItemForEditing;
		private readonly Guid _deferredSaleId;

		private EditItemViewModel(IPriceList priceList, ICydevelFiscalService cydevelFiscalService,
			ICurrentSaleService currentSaleService, IUserService userService, Product priceListItem,
			Domain.SaleItem saleItemForEditing, string unitTitle, decimal baseToUnitRatio, Guid deferredSaleId,
			List<SaleItemComponent> components, IScale1CService scaleService, IGlobalAlertDialogService globalAlertDialogService, IAnalyticsService analyticsService,TenantContext tenantContext)
			: base(priceList, cydevelFiscalService, currentSaleService, userService, priceListItem,
				saleItemForEditing.Amount, saleItemForEditing.DiscountType, saleItemForEditing.Discount,
				saleItemForEditing.SellPricePerUnit, saleItemForEditing.InitialPricePerUnit, unitTitle, baseToUnitRatio, components, scaleService,globalAlertDialogService, analyticsService,tenantContext)
		{
			ItemViewModelMode = ItemViewModelMode.Editing;
			_saleItemForEditing = saleItemForEditing;
			_deferredSaleId = deferredSaleId;
		}

		public override string LeftButtonTitle => CommonResources.common_delete.ToUpper();
		public override string RightButtonTitle => CommonResources.itemfragment_edit_button;

		public override async Task LeftButtonClickedCommand()
		{
			if (Inactive)
			{
				return;
			}

			var currentSale = _deferredSaleId != Guid.Empty
				? CurrentSaleService.Sales.First(t => t.Id == _deferredSaleId).ToDomain()
				: CurrentSaleService.CurrentSale;
			
			Guid saleItemToRemoveId;
			
			// When a marked product appears in more than one line, the line removed is the one
			// matching the scanned marking code, not necessarily the line opened for editing. With
			// a single line, the edited line itself is removed.
			if (_saleItemForEditing.IsMarked)
			{
				var countProductInSale = currentSale.Items.Count(t => t.ServerProductId == _saleItemForEditing.ServerProductId);
				
				if (countProductInSale > 1)
				{
					// With no scanned code yet, this only requests the scanning dialog. Nothing is
					// removed until CurrentSaleItemMarkingCode is set and the command runs again.
					if (CurrentSaleItemMarkingCode == null)
					{
						ShowMarkedCodeScanningDialogRequest.OnNext(PriceListItem.Title);
						return;
					}
				
					if (currentSale.Items.FirstOrDefault(x => x.ServerProductId == _saleItemForEditing.ServerProductId && x.MarkingCode == CurrentSaleItemMarkingCode) == null)
					{
						ToastRequested.OnNext(new ToastRequestedArgs(CommonResources.product_with_mark_code_not_found));
						// Clearing the code makes the next click ask for a scan again.
						CurrentSaleItemMarkingCode = null;
						return;
					}

					saleItemToRemoveId = currentSale.Items.First(x => x.ServerProductId == _saleItemForEditing.ServerProductId && x.MarkingCode == CurrentSaleItemMarkingCode).Id;
				}
				else
				{
					saleItemToRemoveId = _saleItemForEditing.Id;
				}
			}
			else if (_saleItemForEditing.Components != null && _saleItemForEditing.Components.Count() > 0 && _saleItemForEditing.Components.Any(
				t => PriceList.GetPriceListItemByServerId(t.ProductId)
					.IsMarked))
			{
				var countCompositeInSale = currentSale.Items.Count(t => t.ServerProductId == _saleItemForEditing.ServerProductId);
				
				if (countCompositeInSale > 1)
				{
					if (CurrentSaleItemMarkingCode == null)
					{
						// A fixed prompt is passed instead of a product title, because any marked
						// component's code identifies the line.
						ShowMarkedCodeScanningDialogRequest.OnNext("Любой маркированный товар набора");
					return;
					}
				
					// Looks for the scanned code in any component's MarkingCodes across the lines
					// of this composite product in the sale.
					if (currentSale.Items.Any(x => x.ServerProductId == _saleItemForEditing.ServerProductId && x.Components != null && x.Components.FirstOrDefault(t => t.MarkingCodes != null && t.MarkingCodes.Contains(CurrentSaleItemMarkingCode)) != null) == false)
					{
						ToastRequested.OnNext(new ToastRequestedArgs(CommonResources.product_with_mark_code_not_found));
						CurrentSaleItemMarkingCode = null;
						return;
					}
				
					// This uses the same condition as the check above, so First finds a line here.
					// For example, if the composite is in two lines and the scanned code is in a
					// component of the second line, the second line's id is chosen.
					saleItemToRemoveId = currentSale.Items.First(x => x.ServerProductId == _saleItemForEditing.ServerProductId && x.Components != null && x.Components.Any(t =>t.MarkingCodes != null && t.MarkingCodes.Contains(CurrentSaleItemMarkingCode))).Id;
				}
				else
				{
					saleItemToRemoveId = _saleItemForEditing.Id;
				}
			}
			else
			{
				saleItemToRemoveId = _saleItemForEditing.Id;
			}

			// Set before removal starts, so a second click returns early. It is not reset here
			// because the window is asked to close.
			Inactive = true;
			CurrentSaleItemMarkingCode = null;

			// The removal task is started, then the toast and close requests go out, and only then
			// is the task awaited. The window therefore closes without waiting for the removal to
			// finish.
			var remove = CurrentSaleService.RemoveItemFromSale(currentSale, saleItemToRemoveId);
			OnToastRequested(new ToastRequestedArgs(CommonResources.element_deleted));

			OnWindowCloseRequest();

			await remove;
		}

		public override async Task RightButtonClickedCommand()
		{
			if (Inactive)
			{
				return;
			}

			Inactive = true;

			// With a zero amount, Inactive is reset so the user can correct the amount and press
			// again.
			if (Amount == decimal.Zero)
			{
				ToastRequested?.OnNext(new ToastRequestedArgs(CommonResources.error_zero_amount));
				Inactive = false;
				return;
			}

			_saleItemForEditing.Amount = Amount;
			// A null UnitPrice stores 0 as the sell price.
			_saleItemForEditing.SellPricePerUnit = UnitPrice.GetValueOrDefault();
			_saleItemForEditing.IsPriceSetManually = IsPriceSetManually;
			_saleItemForEditing.SetDiscount(DiscountType, InternalDiscount);

			// The same start, toast, close, then await order as the delete path.
			var update = CurrentSaleService.UpdateItemInSale(
				_deferredSaleId != Guid.Empty
					? CurrentSaleService.Sales.First(t => t.Id == _deferredSaleId).ToDomain()
					: CurrentSaleService.CurrentSale, _saleItemForEditing);

			OnToastRequested(new ToastRequestedArgs(CommonResources.element_changed));

			OnWindowCloseRequest();

			await update;
		}

		protected override decimal GetMaxAmountWhenDisabledSubzeroSales()
		{
			var currentSale = _deferredSaleId != Guid.Empty
				? CurrentSaleService.Sales.First(t => t.Id == _deferredSaleId).ToDomain()
				: CurrentSaleService.CurrentSale;
			// Passes the edited line's id along with the chosen sale and the components to compute
			// the allowed maximum.
			return PriceListItem.AmountForEditingInSale(BaseToUnitRatio, currentSale, Components, _saleItemForEditing.Id);
		}
	}
}
