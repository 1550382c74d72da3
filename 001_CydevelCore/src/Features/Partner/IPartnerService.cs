/*
 * Holds the current partner's data: its tenant, departments, suppliers and settings. These load
 * either from the local database or through an async call that also takes an API user. Changes are
 * announced through events, and async setters store per-tab price-list and stocktake grouping
 * choices, each keyed by a unit or category id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Database.TenantDatabase.Entities;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;

namespace Cydevel.Core.Features.Partner
{
    public interface IPartnerService
    {
        Api.Cydevel.Data.Partner Partner { get; }

        Database.ApplicationDatabase.Entities.Tenant Tenant { get; }

        IReadOnlyList<Api.Cydevel.Data.Outlet> Departments { get; }

        IReadOnlyList<Supplier> Suppliers { get; }

        PartnerSettings PartnerSettings { get; }

        /// <summary>
        /// Loads synchronously from local storage, while LoadPartner is async, returns a Result and
        /// also needs the user.
        /// </summary>
        void LoadFromDatabase(AccountContext accountContext);

        Task<Result> LoadPartner(AccountContext accountContext, Api.Cydevel.Data.User user);

        event EventHandler<PartnerChangedArgs> PartnerChanged;

        event EventHandler<DepartmentsChangedArgs> DepartmentsChanged;

        event EventHandler<SuppliersChangedArgs> SuppliersChanged;

        /// <summary>
        /// This is an Event property rather than a C# event, unlike the other notifications here.
        /// </summary>
        Event ProductsGroupByModeChanged { get; }

        Task SetProductsGroupByMode(ProductsGroupByMode mode);

        /// <summary>
        /// There are four unit-id and four category-id setters, one for each price-list tab (all,
        /// favorites, store) and one for stocktake. Only the stocktake category has its own change
        /// event.
        /// </summary>
        Task SetPriceListAllTabGroupByUnitId(Guid unitId);

        Task SetPriceListFavoritesTabGroupByUnitId(Guid unitId);

        Task SetPriceListStoreTabGroupByUnitId(Guid unitId);

        Task SetStocktakeGroupByUnitId(Guid unitId);

        Task SetPriceListAllTabCategoryId(Guid categoryId);

        Task SetPriceListFavoritesTabCategoryId(Guid categoryId);

        Task SetPriceListStoreTabCategoryId(Guid categoryId);

        Task SetStocktakeCategoryId(Guid categoryId);

        Task SetPartner(AccountContext accountContext);

        event EventHandler StocktakeCategoryIdChanged;

    }
}
