/*
 * Builds the product, category and unit lists behind four price-list tabs, all drawn from one
 * price list. Products go through one of two sortable wrappers. The main one is then filtered by
 * can-be-sold and by hidden state and shared by the All, Favorite and Store tabs. The stocktake
 * one is filtered by product type and feeds only the stocktaking tab. Categories and units are
 * shared, lazily rebuilt lists that are reset whenever the price list or the stocktake category
 * changes. Each tab persists its selected category and unit through the partner service and
 * switches its visible list between the current folder and search results.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.TenantDatabase.Entities;
using Cydevel.Core.Features.Partner;
using Cydevel.Core.Features.PriceList.ViewModels.Common;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Features.Stocktake;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using JetBrains.Annotations;

namespace Cydevel.Core.Features.PriceList
{
    /// <summary>
    /// Holds the tab objects and the two sort modes; changing a sort mode swaps the transform
    /// function on the matching sorted list, and every list built on top of that wrapper sees the
    /// new order.
    /// </summary>
    internal sealed class TransformedPriceListService : ITransformedPriceListService
    {
        /// <summary>
        /// Sorted view for the All, Favorite and Store tabs, driven by PriceListSortMode.
        /// </summary>
        [NotNull] private readonly TransformedListData<Product, Product> _sortedPriceList;
        /// <summary>
        /// Separate sorted view over the same price list for the stocktaking tab, so its sort order
        /// is independent of the main tabs.
        /// </summary>
        [NotNull] private readonly TransformedListData<Product, Product> _sortedStocktakePriceList;

        public TransformedPriceListService([NotNull] IPriceList priceList,
                                           [NotNull] IFavoriteProductService favoriteProductService,
                                           [NotNull] IPartnerService partnerService,
                                           [NotNull] IApplicationSettingsService applicationSettingsService,
                                           [NotNull] IPriceElementHiddenService priceElementHiddenService,
                                           [NotNull] ICategoryOrderPositionService categoryOrderPositionService)
        {
            if (priceList == null) throw new ArgumentNullException(nameof(priceList));
            if (favoriteProductService == null) throw new ArgumentNullException(nameof(favoriteProductService));
            if (priceElementHiddenService == null) throw new ArgumentNullException(nameof(priceElementHiddenService));

            // Both wrappers start with the None sort, which passes the source through unchanged.
            _sortedPriceList = new TransformedListData<Product, Product>(priceList, GetSortingFunc(PriceListSortMode.None));
            _sortedStocktakePriceList = new TransformedListData<Product, Product>(priceList, GetStocktakeSortingFunc(StocktakePriceListSortMode.None));

            // Filter order: can-be-sold is applied to the sorted list first, and hidden elements
            // are removed from that result, so the tabs receive sorted, sellable, visible
            // products.
            IListData<Product> priceListFilteredByCanBeSold = new PriceListFilteredByCanBeSold(_sortedPriceList);
            IListData<Product> priceListFilteredByCanBeSoldByIsHidden = new ProductsListFilteredByIsHidden(priceListFilteredByCanBeSold, priceElementHiddenService, applicationSettingsService);

            // The synthetic without-category entry gets the same hidden and order-position
            // services as the real categories before it is merged into the category list below.
            var withoutCategory = Category.WithoutCategory;
            withoutCategory.InitProviders(priceElementHiddenService, categoryOrderPositionService);

            // The lambda reads priceList.Categories each time it runs and returns a new array. The
            // without-category entry is appended, then everything is ordered by TruePosition with
            // Title breaking ties, e.g. two categories both at position 3 are ordered
            // alphabetically.
            var commonCategories = new ListDataProxy<Category>(() =>
                priceList.Categories
                         .Concat(new[] { withoutCategory })
                         .OrderBy(y => y.TruePosition)
                         .ThenBy(t => t.Title)
                         .ToArray());

            var categoriesFilteredByIsHidden = new CategoriesListFilteredByIsHidden(commonCategories, priceElementHiddenService, applicationSettingsService);
            // The hidden filter runs first, and the result is then sorted using the order-position
            // service; this chain serves only the three price-list tabs.
            var sortCommonCategories = new CategoriesListSorted(categoriesFilteredByIsHidden, categoryOrderPositionService);

            // A Reset notification tells the proxy's consumers that the whole category list must
            // be re-read rather than patched item by item.
            priceList.CategoriesChanged += (o, a) => { commonCategories.SourceChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset)); };
            // A change of the stocktake category also resets the shared category list, including
            // the copy the stocktaking tab uses.
            partnerService.StocktakeCategoryIdChanged += (sender, args) => { commonCategories.SourceChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset)); };

            // Units come from the price list's Units values, ordered alphabetically by Title, and
            // are rebuilt the same way on UnitsChanged.
            var commonUnits = new ListDataProxy<ProductUnit>(() =>
                priceList.Units
                         .Select(t => t.Value)
                         .OrderBy(t => t.Title)
                         .ToArray());

            priceList.UnitsChanged += (o, a) => { commonUnits.SourceChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset)); };

            AllTab = new AllPriceListTab(partnerService, priceListFilteredByCanBeSoldByIsHidden, sortCommonCategories, commonUnits);
            FavoriteTab = new FavoritePriceListTab(partnerService, favoriteProductService, priceListFilteredByCanBeSoldByIsHidden, sortCommonCategories, commonUnits);
            StoreTab = new StorePriceListTab(partnerService, priceListFilteredByCanBeSoldByIsHidden, sortCommonCategories, commonUnits);
            // The stocktaking tab bypasses the can-be-sold and hidden filters, keeping only the
            // product-type filter. It receives the unfiltered, unsorted-by-service category proxy
            // rather than the hidden-filtered chain.
            StocktakingTab = new StocktakeTab(partnerService, new PriceListFilteredByOnlyProductType(_sortedStocktakePriceList), commonCategories, commonUnits);
        }

        public ITab AllTab { [NotNull] get; }
        public ITab FavoriteTab { [NotNull] get; }
        public ITab StoreTab { [NotNull] get; }
        public ITab StocktakingTab { [NotNull] get; }

        PriceListSortMode _priceListSortMode = PriceListSortMode.None;
        public PriceListSortMode PriceListSortMode
        {
            get => _priceListSortMode;
            set
            {
                // Setting the mode it already has returns early, so the transform function is
                // replaced only on a real change.
                if (_priceListSortMode == value) return;

                _priceListSortMode = value;
                // The new function replaces the old one on the shared sorted list; the filters and
                // tabs built on it follow from there.
                _sortedPriceList.TransformFunction = GetSortingFunc(value);
            }
        }

        StocktakePriceListSortMode _stocktakePriceListSortMode = StocktakePriceListSortMode.None;
        public StocktakePriceListSortMode StocktakePriceListSortMode
        {
            get => _stocktakePriceListSortMode;
            set
            {
                if (_stocktakePriceListSortMode == value) return;

                _stocktakePriceListSortMode = value;
                _sortedStocktakePriceList.TransformFunction = GetStocktakeSortingFunc(value);
            }
        }

        /// <summary>
        /// Maps a sort mode to a function over the product sequence. Every mode except None
        /// materialises a new list. LINQ's OrderBy is stable, so products with equal keys keep
        /// their source order.
        /// </summary>
        static TransformedListData<Product, Product>.TransformFunc GetSortingFunc(PriceListSortMode priceListSortMode)
        {
            switch (priceListSortMode)
            {
                // None returns the source as is, keeping the price list's own order.
                case PriceListSortMode.None: return source => source;
                case PriceListSortMode.ByName: return source => source.OrderBy(t => t.Title).ToList();
                case PriceListSortMode.ByNameDesc: return source => source.OrderByDescending(t => t.Title).ToList();
                // Price sorting keys on the price for the product's price-list screen unit, as
                // returned by TryGetPriceForUnit.
                case PriceListSortMode.ByPrice: return source => source.OrderBy(t => t.TryGetPriceForUnit(t.UnitForPriceListScreen)).ToList();
                case PriceListSortMode.ByPriceDesc: return source => source.OrderByDescending(t => t.TryGetPriceForUnit(t.UnitForPriceListScreen)).ToList();
                // Count sorting keys on Amount evaluated with the screen unit's base-to-unit
                // ratio, so quantities are compared in each product's displayed unit.
                case PriceListSortMode.ByCount: return source => source.OrderBy(t => t.Amount(t.UnitForPriceListScreen.BaseToUnitRatio)).ToList();
                case PriceListSortMode.ByCountDesc: return source => source.OrderByDescending(t => t.Amount(t.UnitForPriceListScreen.BaseToUnitRatio)).ToList();
                // Any enum value without a case, including a cast integer, throws here; this also
                // happens in the sort-mode setter before the field's new value is used.
                default: throw new ArgumentOutOfRangeException(nameof(priceListSortMode), priceListSortMode, null);
            }
        }

        /// <summary>
        /// Stocktaking supports only None and the two name orders; any other value throws.
        /// </summary>
        static TransformedListData<Product, Product>.TransformFunc GetStocktakeSortingFunc(StocktakePriceListSortMode stocktakePriceListSortMode)
        {
            switch (stocktakePriceListSortMode)
            {
                case StocktakePriceListSortMode.None: return source => source;
                case StocktakePriceListSortMode.ByName: return source => source.OrderBy(t => t.Title).ToList();
                case StocktakePriceListSortMode.ByNameDesc: return source => source.OrderByDescending(t => t.Title).ToList();
                default: throw new ArgumentOutOfRangeException(nameof(stocktakePriceListSortMode), stocktakePriceListSortMode, null);
            }
        }

        /// <summary>
        /// Common tab logic. The group-by object supplies the folder view. A search list runs over
        /// all of the tab's products. A wrapper exposes whichever of the two applies to the current
        /// query.
        /// </summary>
        private abstract class Tab : ITab
        {
            private readonly ProgramSearcher _programSearcher = new ProgramSearcher();
            [NotNull] protected readonly IPartnerService PartnerService;
            /// <summary>
            /// The single list handed out as ProductsFilteredBySearch; its wrapped target changes,
            /// so consumers keep one stable reference.
            /// </summary>
            private readonly ListDataWrapper<IFolderElement> _listDataWrapper = new ListDataWrapper<IFolderElement>();
            [NotNull] public IListData<Product> ProductsFilteredByTab { get; }

            /// <summary>
            /// Switch builds a group-by that uses both categories and units; ByCategory and ByUnit
            /// use only one of them.
            /// </summary>
            protected enum GroupByMode { Switch, ByCategory, ByUnit }

            [NotNull] private readonly SearchFilteredListData<IFolderElement> _productsFilteredBySearch;

            protected Tab([NotNull] IPartnerService partnerService, [NotNull] IListData<Product> productsFilteredByTab, [NotNull] IListData<Category> commonCategories, [NotNull] IListData<ProductUnit> commonUnits, GroupByMode groupByMode)
            {
                PartnerService = partnerService ?? throw new ArgumentNullException(nameof(partnerService));

                switch (groupByMode)
                {
                    case GroupByMode.Switch:
                        // The abstract getter and setter methods are passed as delegates, so each
                        // subclass decides where the selected category and unit are read from and
                        // saved to.
                        ProductsGroupBy = new ProductsGroupBySwitch(partnerService, productsFilteredByTab, commonCategories,
                                                                    commonUnits, GetSelectedCategoryId, SetSelectedCategoryId, GetSelectedUnitId, SetSelectedUnitId);
                        break;

                    case GroupByMode.ByCategory:
                        ProductsGroupBy = new ProductsGroupByCategory(commonCategories, productsFilteredByTab, GetSelectedCategoryId, SetSelectedCategoryId);
                        break;

                    case GroupByMode.ByUnit:
                        ProductsGroupBy = new ProductsGroupByUnit(commonUnits, productsFilteredByTab, GetSelectedUnitId, SetSelectedUnitId);
                        break;

                    default: throw new ArgumentOutOfRangeException(nameof(groupByMode));
                }

                // The group-by above took the parameter directly; the property is set afterwards
                // for the search list and for outside callers.
                ProductsFilteredByTab = productsFilteredByTab;

                // Searching covers every product of the tab, not just the current folder; the
                // predicate handed to Product.Match asks the group-by whether a product fits the
                // current folder criterion.
                _productsFilteredBySearch = new SearchFilteredListData<IFolderElement>(ProductsFilteredByTab, _programSearcher, new FuncListSearchFilter<IFolderElement>
                {
                    SearchFilter = (source, query) =>
                    {
                        // A null, empty or whitespace query returns the source untouched.
                        if (string.IsNullOrWhiteSpace(query)) return source;

                        return Product.Match(source, query, p => ProductsGroupBy.TestProductForCurrentFolderCriterion(p)).ToList();
                    }
                });

                // Initially the wrapper shows the current folder's elements, matching an empty
                // query.
                _listDataWrapper.SetWrappedList(ProductsGroupBy.CurrentFolderElements);
            }

            protected abstract Guid GetSelectedCategoryId();
            protected abstract Task SetSelectedCategoryId(Guid categoryId);

            protected abstract Guid GetSelectedUnitId();
            protected abstract Task SetSelectedUnitId(Guid unitId);

            public IProductsGroupBy ProductsGroupBy { [NotNull] get; }

            public IListData<IFolderElement> ProductsFilteredBySearch => _listDataWrapper;

            /// <summary>
            /// Subscriptions are forwarded to the search list, so handlers are attached there even
            /// while the wrapper shows folder elements.
            /// </summary>
            public event EventHandler ProductsFilteredBySearchFiltered
            {
                add => _productsFilteredBySearch.Filtered += value;
                remove => _productsFilteredBySearch.Filtered -= value;
            }

            public string SearchQuery
            {
                get => _programSearcher.Query;
                set
                {
                    // A blank or whitespace query, e.g. "  ", points the wrapper back at the
                    // current folder; anything else points it at the search results. The wrapper
                    // is switched before the searcher's query is updated.
                    _listDataWrapper.SetWrappedList(string.IsNullOrWhiteSpace(value)
                                                        ? ProductsGroupBy.CurrentFolderElements
                                                        : _productsFilteredBySearch);

                    _programSearcher.Query = value;
                }
            }
        }

        /// <summary>
        /// Stocktaking groups only by category; its selections are stored in the partner's
        /// stocktake settings.
        /// </summary>
        private sealed class StocktakeTab : Tab
        {
            public StocktakeTab(IPartnerService partnerService, IListData<Product> productsFilteredByTab, IListData<Category> commonCategories, IListData<ProductUnit> commonUnits) 
                : base(partnerService, productsFilteredByTab, commonCategories, commonUnits, GroupByMode.ByCategory)
            {
            }

            protected override Guid GetSelectedCategoryId()
            {
                // Read live from the partner settings on every call, so a value saved through the
                // setter below is seen on the next read.
                return PartnerService.PartnerSettings.StocktakeCategoryId;
            }

            protected override Task SetSelectedCategoryId(Guid categoryId)
            {
                return PartnerService.SetStocktakeCategoryId(categoryId);
            }

            protected override Guid GetSelectedUnitId()
            {
                return PartnerService.PartnerSettings.StocktakeGroupByUnitId;
            }

            protected override Task SetSelectedUnitId(Guid unitId)
            {
                return PartnerService.SetStocktakeGroupByUnitId(unitId);
            }
        }

        /// <summary>
        /// Receives the shared filtered products unchanged and stores its selections in the All-tab
        /// settings.
        /// </summary>
        private class AllPriceListTab : Tab
        {
            public AllPriceListTab(IPartnerService partnerService, IListData<Product> commonProducts, IListData<Category> commonCategories, IListData<ProductUnit> commonUnits)
                : base(partnerService, commonProducts, commonCategories, commonUnits, GroupByMode.Switch)
            {
            }

            protected override Guid GetSelectedCategoryId()
            {
                return PartnerService.PartnerSettings.PriceListAllTabCategoryId;
            }

            protected override Task SetSelectedCategoryId(Guid categoryId)
            {
                return PartnerService.SetPriceListAllTabCategoryId(categoryId);
            }

            protected override Guid GetSelectedUnitId()
            {
                return PartnerService.PartnerSettings.PriceListAllTabGroupByUnitId;
            }

            protected override Task SetSelectedUnitId(Guid unitId)
            {
                return PartnerService.SetPriceListAllTabGroupByUnitId(unitId);
            }
        }

        private class FavoritePriceListTab : Tab
        {
            /// <summary>
            /// Narrows the shared products to favorites and gives the group-by NullListData
            /// instances in place of the shared category and unit lists.
            /// </summary>
            public FavoritePriceListTab(IPartnerService partnerService, IFavoriteProductService favoriteProductService, IListData<Product> commonPriceList, IListData<Category> commonCategories, [NotNull] IListData<ProductUnit> commonUnits)
                : base(partnerService, new PriceListFilteredByFavorite(commonPriceList, favoriteProductService), new NullListData<Category>(), new NullListData<ProductUnit>(), GroupByMode.Switch)
            {
            }

            protected override Guid GetSelectedCategoryId()
            {
                // Returns the fixed all-categories id rather than a stored setting; the setter
                // below still writes to the favorites-tab setting.
                return Category.AllCategoriesId;
            }

            protected override Task SetSelectedCategoryId(Guid categoryId)
            {
                return PartnerService.SetPriceListFavoritesTabCategoryId(categoryId);
            }

            protected override Guid GetSelectedUnitId()
            {
                // Likewise returns the fixed all-units id instead of reading a saved value.
                return ProductUnit.AllUnitsId;
            }

            protected override Task SetSelectedUnitId(Guid unitId)
            {
                return PartnerService.SetPriceListFavoritesTabGroupByUnitId(unitId);
            }
        }

        private class StorePriceListTab : Tab
        {
            /// <summary>
            /// Narrows the shared products with the store filter and stores its selections in the
            /// Store-tab settings.
            /// </summary>
            public StorePriceListTab(IPartnerService partnerService, IListData<Product> commonPriceList, IListData<Category> commonCategories, IListData<ProductUnit> commonUnits)
                : base(partnerService, new PriceListFilteredByStore(commonPriceList), commonCategories, commonUnits, GroupByMode.Switch)
            {
            }

            protected override Guid GetSelectedCategoryId()
            {
                return PartnerService.PartnerSettings.PriceListStoreTabCategoryId;
            }

            protected override Task SetSelectedCategoryId(Guid categoryId)
            {
                return PartnerService.SetPriceListStoreTabCategoryId(categoryId);
            }

            protected override Guid GetSelectedUnitId()
            {
                return PartnerService.PartnerSettings.PriceListStoreTabGroupByUnitId;
            }

            protected override Task SetSelectedUnitId(Guid unitId)
            {
                return PartnerService.SetPriceListStoreTabGroupByUnitId(unitId);
            }
        }
    }
}
