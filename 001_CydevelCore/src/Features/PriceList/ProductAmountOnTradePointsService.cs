/*
 * Builds, for one product, a map from each outlet of the partner other than the current one to its
 * stock of that product, together with that stock formatted with the product's accounting unit.
 * The work runs on the thread pool, and each outlet's stock is read from the local repository by
 * the outlet's store id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.User;

namespace Cydevel.Core.Features.PriceList
{
    /// <summary>
    /// Reads the synced stock of a product at every outlet of the partner except the current one.
    /// An outlet without a stock row counts as zero.
    /// </summary>
    internal sealed class ProductAmountOnTradePointsService : IProductAmountOnTradePointsService
    {
        private readonly IPriceList _priceList;
        private readonly IPriceListRepository _priceListRepository;
        private readonly IUserService _userService;

        public ProductAmountOnTradePointsService(IPriceList priceList, IPriceListRepository priceListRepository, IUserService userService)
        {
            _priceList = priceList ?? throw new ArgumentNullException(nameof(priceList));
            _priceListRepository = priceListRepository ?? throw new ArgumentNullException(nameof(priceListRepository));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
        }

        public Task<Dictionary<Outlet, FillItemsAmountResult>> FillItemsAmount(Guid itemServerId)
        {
            return Task.Run(() =>
            {
                var product = _priceList.GetPriceListItemByServerId(itemServerId);
                // An unknown product, or one without an accounting unit, still gets amounts,
                // formatted with an empty unit title.
                var unitTitle = product?.AccountingUnit?.Title ?? string.Empty;
                // When there is no current department this id is null, so no outlet is excluded.
                var currentDepartmentId = _userService.CurrentDepartment?.Id;

                var result = new Dictionary<Outlet, FillItemsAmountResult>();
                foreach (var outlet in _priceList.PartnerService.Departments.Where(t => t.Id != currentDepartmentId))
                {
                    // The whole stock of the store is loaded for each outlet, even though only one
                    // product is looked up.
                    var amounts = _priceListRepository.GetProductAmountsForStore(outlet.StoreId);
                    // For example, a store with no row for this product gives 0, which is
                    // formatted like any other amount.
                    var amount = amounts.TryGetValue(itemServerId, out var storeProductAmount) ? storeProductAmount.Amount : 0M;
                    result[outlet] = new FillItemsAmountResult(amount, ValuesConverter.GetFormatAmountWithUnit(amount, unitTitle));
                }

                return result;
            });
        }
    }
}
