/*
 * Keeps an in-memory catalogue of products with their prices per price list, stock amounts per
 * store and categories. It fills the catalogue from the local tenant database and keeps it current
 * through a paged network synchronization whose results are written back to the database at the
 * end. Products and categories get small nested provider objects. These compute prices, sale
 * units, amounts and parent categories lazily from the shared dictionaries and drop their cached
 * values when PriceChanged, AmountChanged or CategoriesChanged fires. The product list is guarded
 * by a plain lock, while reload, synchronization and price or amount access use three async locks,
 * taken in the order reload, database load, secondary data. Changes of account context, department
 * or suppliers re-raise the change events, remove products or clear the local base, and consumers
 * see every change as a Reset collection notification.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Cydevel.Core.Api;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database;
using Cydevel.Core.Database.AccountDatabase.Entities;
using Cydevel.Core.Database.TenantDatabase;
using Cydevel.Core.Database.TenantDatabase.Entities;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Partner;
using Cydevel.Core.Features.PriceList.ViewModels.Common;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Nito.AsyncEx;
using Tools;

namespace Cydevel.Core.Features.PriceList
{
    /// <summary>
    /// Owns the shared product list, price and amount dictionaries and the locks around them; the
    /// nested provider classes read these private members through their outer reference, so they
    /// only work with the instance that created them.
    /// </summary>
    public sealed class PriceList : IPriceList
    {
        private readonly IAccountService _accountService;
        private readonly ILogger _logger;

        /// <summary>
        /// Resolved per account context through GetService, so every call passes the context that
        /// is current at that moment; a sync captures it once at its start.
        /// </summary>
        private readonly IAccountContextService<IUserService> _userService;
        private readonly ISynchronizationTimeRepository _synchronizationTimeRepository;
        private readonly ICategoryRepository _categoryRepository;
        private readonly ITenantDatabase _tenantDatabase;
        private readonly IAnalyticsService _analyticsService;
        private readonly ISynchroniazationTimerService _synchronizationTimerService;
        private readonly IPriceListRepository _priceListRepository;
        private readonly IAccountContextService<INetworkManager> _networkManager;
        /// <summary>
        /// These three public services are kept here so product and category provider setup can
        /// hand them to the Favorites, Hidden and CategoryOrderPosition providers below.
        /// </summary>
        public readonly IFavoriteProductService _favoriteProductService;
        public readonly IPriceElementHiddenService _priceElementHiddenService;
        public readonly ICategoryOrderPositionService _categoryOrderPositionService;

        /// <summary>
        /// Supplies the departments and suppliers that reload and sync iterate over; its
        /// PartnerChanged and SuppliersChanged events are subscribed in the constructor and removed
        /// in Dispose.
        /// </summary>
        public IPartnerService PartnerService { get; private set; }

        /// <summary>
        /// Raised after _categories has been replaced, by ReloadDataImpl and UpdateCategories;
        /// every ProductCategoriesProvider rebuilds its cached lists on it.
        /// </summary>
        public event EventHandler CategoriesChanged;

        /// <summary>
        /// Raised after the title-keyed _units map has been refreshed from the product list, either
        /// by the local loader or by a synchronized product page.
        /// </summary>
        public event EventHandler UnitsChanged;

        /// <summary>
        /// Gives one product its prices for the current price list and the units derived from them,
        /// caching each value until the outer list raises PriceChanged.
        /// </summary>
        public class ProductPriceProvider
        {
            private readonly PriceList _outer;
            private readonly Guid _goodServerId;
            private readonly ProductUnit[] _productUnits;
            /// <summary>
            /// Each cache holds a factory and is replaced on reset, so a value is computed only on
            /// first read after construction or after the last PriceChanged.
            /// </summary>
            private ValueLazy<IReadOnlyList<(Price price, bool canBeDeleted)>> _prices;
            private ValueLazy<ProductUnit> _accountingUnit;
            private ValueLazy<ProductUnit[]> _saleUnits;
            private ValueLazy<ProductUnit> _unitForPriceListScreen;

            /// <summary>
            /// The resets only install the lazy factories, so building a provider costs no lookup.
            /// Subscribing to PriceChanged ties the provider's cached values to every later price
            /// sync or department change.
            /// </summary>
            public ProductPriceProvider(PriceList outer, Guid goodServerId, Guid accountingUnitId, ProductUnit[] productUnits)
            {
                _outer = outer;
                _goodServerId = goodServerId;
                _productUnits = productUnits;

                AccountingUnitId = accountingUnitId;

                ResetAccountingUnit();
                ResetSaleUnits();
                ResetPrices();
                ResetUnitForPriceListScreen();

                outer.PriceChanged += OuterOnPriceChanged;
            }

            /// <summary>
            /// Reads the prices of this product from the price list chosen for the current
            /// department. Each entry is paired with a flag that is true for every price returned
            /// here.
            /// </summary>
            private IReadOnlyList<(Price price, bool canBeDeleted)> GetPrices()
            {
                // The department's own price list from the user service wins; the trade point's
                // price list is the fallback when the user service gives none or no service is
                // found.
                var priceListId = _outer._userService.GetService(_outer._currentAccountContext)?.CurrentDepartmentPriceList
                                  ?? _outer._currentTradePoint.PriceListId;
                // Same async lock that UpdatePrices and ReloadDataImpl take while they fill
                // _priceListsItemPrices, so a page merge cannot run during this scan.
                using (_outer._loadSecondaryDataFromDatabaseMutex.Lock())
                {
                    _outer._priceListsItemPrices.TryGetValue(priceListId, out var priceListItemPrices);
                    // A price list that has never been loaded or synchronized has no entry, which
                    // yields the empty list below rather than null.
                    if (priceListItemPrices != null)
                    {
                        // Scans every price in the price list and keeps the live ones of this
                        // product, so the cost grows with the size of the price list, not of the
                        // product.
                        return priceListItemPrices.Where(outletPrice => outletPrice.Value.IsDeleted == false && outletPrice.Value.ProductId == _goodServerId).Select(outletPrice => (outletPrice.Value, true)).ToList();
                    }
                }

                return new List<(Price price, bool canBeDeleted)>();
            }
            
            /// <summary>
            /// Cached result of GetPrices; reset by OuterOnPriceChanged.
            /// </summary>
            public IReadOnlyList<(Price price, bool canBeDeleted)> Prices => _prices.Value;

            public Guid AccountingUnitId { get; }

            /// <summary>
            /// Falls back to ProductUnit.NullUnit when the accounting unit id is not among the
            /// product's units, so this is never null.
            /// </summary>
            public ProductUnit AccountingUnit => _accountingUnit.Value;

            public ProductUnit[] SaleUnits => _saleUnits.Value;

            /// <summary>
            /// Recomputed on every read from the cached Prices, SaleUnits-independent.
            /// </summary>
            public ProductUnit UnitForPriceListScreen => GetUnitForPriceListScreen();

            /// <summary>
            /// Picks the unit shown on the price list screen. It uses the accounting unit when
            /// there are no prices or when one of them is for that unit; otherwise it uses the unit
            /// of the cheapest price. For example, with the accounting unit "piece" unpriced and
            /// prices 100 per box and 12 per pack, the pack is chosen; an unknown unit id falls
            /// back to the accounting unit.
            /// </summary>
            private ProductUnit GetUnitForPriceListScreen()
            {
                return Prices == null || Prices.Count == 0 || Prices.Select(x => x.Item1).FirstOrDefault(t => t.UnitId == AccountingUnitId) != null
                    ? AccountingUnit
                    : _productUnits.FirstOrDefault(t => t.Id == Prices.Select(x => x.Item1).MinBy(x => x.Value).UnitId) ?? AccountingUnit;
            }

            private void ResetUnitForPriceListScreen()
            {
                _unitForPriceListScreen = new ValueLazy<ProductUnit>(GetUnitForPriceListScreen);
            }

            /// <summary>
            /// Builds the units a product can be sold in from the distinct unit ids that have a
            /// price. Order: accounting unit first, then base units, then ascending
            /// BaseToUnitRatio, then title. With prices for pack (ratio 6) and box (ratio 24) and
            /// accounting unit piece unpriced, the result is pack, box; with no priced unit known
            /// to the product it is just the accounting unit.
            /// </summary>
            private ProductUnit[] GetSaleUnits()
            {
                // Copied into locals so the sorting lambdas below read them once instead of
                // through the lazy property per element.
                var accountingUnitId = AccountingUnitId;
                var accountingUnit = AccountingUnit;

                return Prices.Select(t => t.Item1.UnitId).Distinct().ToList().Let(saleUnitsIds => _productUnits.Where(t => saleUnitsIds.Contains(t.Id)).OrderByDescending(t => t.Id == accountingUnitId)
                    .ThenByDescending(t => t.IsBaseUnit()).ThenBy(t => t.BaseToUnitRatio).ThenBy(t => t.Title).ToArray().Let(r => r.Length == 0 ? new[] {accountingUnit} : r));
            }

            private void ResetSaleUnits()
            {
                _saleUnits = new ValueLazy<ProductUnit[]>(GetSaleUnits);
            }

            /// <summary>
            /// Linear search over the product's units; ProductUnit.NullUnit stands in when the id
            /// is not found.
            /// </summary>
            private ProductUnit GetAccountingUnit()
            {
                return _productUnits.FirstOrDefault(t => t.Id == AccountingUnitId) ?? ProductUnit.NullUnit;
            }

            private void ResetAccountingUnit()
            {
                _accountingUnit = new ValueLazy<ProductUnit>(GetAccountingUnit);
            }

            private void ResetPrices()
            {
                _prices = new ValueLazy<IReadOnlyList<(Price price, bool canBeDeleted)>>(GetPrices);
            }

            /// <summary>
            /// Every cache is reset, not only the prices, because sale units and the screen unit
            /// are derived from them; since all four are lazy, the order of the resets does not
            /// matter.
            /// </summary>
            private void OuterOnPriceChanged(object sender, EventArgs e)
            {
                ResetPrices();
                ResetAccountingUnit();
                ResetSaleUnits();
                ResetUnitForPriceListScreen();
            }
        }

        /// <summary>
        /// Resolves a product's category ids against the outer category list and walks up to their
        /// ancestors, caching both lists until CategoriesChanged.
        /// </summary>
        public class ProductCategoriesProvider
        {
            private readonly PriceList _outer;
            private ValueLazy<IReadOnlyList<Category>> _productCategories;
            private ValueLazy<IReadOnlyList<Guid>> _parentCategories;

            public ProductCategoriesProvider(PriceList outer, Guid[] productCategoriesIds)
            {
                _outer = outer;
                ProductCategoriesIds = productCategoriesIds;

                // Subscribing first and then calling the handler with nulls installs the initial
                // lazies through the same path a later category reload uses.
                outer.CategoriesChanged += ResetProductCategories;
                ResetProductCategories(null, null);
            }

            public Guid[] ProductCategoriesIds { get; }

            public IReadOnlyList<Category> ProductCategories => _productCategories.Value;

            public IReadOnlyList<Guid> ParentCategories => _parentCategories.Value;

            /// <summary>
            /// Result follows the order of _categories, not of the ids; ids with no matching
            /// category are simply absent.
            /// </summary>
            private IReadOnlyList<Category> GetProductCategories()
            {
                return _outer._categories.Where(t => ProductCategoriesIds.Contains(t.Id)).ToArray();
            }

            /// <summary>
            /// Collects each id as given, then climbs ParentId links adding each ancestor not yet
            /// present. For ids [C] with C under B and B a root whose ParentId is Guid.Empty, the
            /// result is [C, B, Guid.Empty], since the empty parent is added before the loop stops.
            /// </summary>
            private IReadOnlyList<Guid> GetParentCategories()
            {
                var parentCategoriesIds = new List<Guid>();

                foreach (var id in ProductCategoriesIds)
                {
                    parentCategoriesIds.Add(id);
                    var categoryId = id;
                    while (categoryId != Guid.Empty)
                    {
                        var category = _outer._categories.FirstOrDefault(t => t.Id == categoryId);
                        // A parent id missing from the loaded categories ends the climb for this
                        // branch without error.
                        if (category == null) break;
                        if (!parentCategoriesIds.Contains(category.ParentId))
                        {
                            parentCategoriesIds.Add(category.ParentId);
                        }

                        categoryId = category.ParentId;
                    }
                }

                return parentCategoriesIds;
            }

            /// <summary>
            /// Parameters are unused; the signature only matches EventHandler so it can be
            /// subscribed to CategoriesChanged.
            /// </summary>
            private void ResetProductCategories(object o, EventArgs a)
            {
                _productCategories = new ValueLazy<IReadOnlyList<Category>>(GetProductCategories);
                _parentCategories = new ValueLazy<IReadOnlyList<Guid>>(GetParentCategories);
            }
        }
        
        /// <summary>
        /// Thin pass-through to the favorites service for one product id; nothing is cached, so
        /// each read of IsFavorite asks the service again.
        /// </summary>
        public class FavoritesProvider
        {
            private readonly IFavoriteProductService _favoriteProductService;
            private readonly Guid _productId;


            public FavoritesProvider(IFavoriteProductService favoriteProductService, Guid productId)
            {
                _favoriteProductService = favoriteProductService;
                _productId = productId;
            }

            public bool IsFavorite
            {
                get => _favoriteProductService.GetIsProductFavorite(_productId);
                // Setting writes a whole ProductFavorite record for this product with the new
                // flag.
                set => _favoriteProductService.SetProductFavoriteState(new ProductFavorite {IsFavorite = value, ProductId = _productId});
            }
        }

        /// <summary>
        /// Pass-through to the hidden-element service for one price element id, with no local
        /// caching.
        /// </summary>
        public class PriceElementHiddenProvider
        {
            private readonly IPriceElementHiddenService _priceElementHiddenService;
            private readonly Guid _priceElementId;


            public PriceElementHiddenProvider(IPriceElementHiddenService priceElementHiddenService, Guid priceElementId)
            {
                _priceElementHiddenService = priceElementHiddenService;
                _priceElementId = priceElementId;
            }

            public bool IsHidden
            {
                get => _priceElementHiddenService.GetIsPriceElementHidden(_priceElementId);
                set => _priceElementHiddenService.SetPriceElementHiddenState(new PriceElementHidden {IsHidden = value, PriceElementId = _priceElementId});
            }
        }
        
        /// <summary>
        /// Pass-through to the category order service for one category id; reads and writes of
        /// Position go straight to the service.
        /// </summary>
        public class CategoryOrderPositionProvider
        {
            private readonly ICategoryOrderPositionService _categoryOrderPositionService;
            private readonly Guid _categoryId;


            public CategoryOrderPositionProvider(ICategoryOrderPositionService categoryOrderPositionService,
                Guid categoryId)
            {
                _categoryOrderPositionService = categoryOrderPositionService;
                _categoryId = categoryId;
            }

            public bool HasLocalPosition => _categoryOrderPositionService.GetCategoryHasLocalPosition(_categoryId);

            public decimal Position
            {
                get => _categoryOrderPositionService.GetCategoryPosition(_categoryId);
                // Writes a CategoryOrderPosition record carrying this category id and the new
                // value.
                set => _categoryOrderPositionService.SetCategoryPosition(new CategoryOrderPosition
                    {Position = value, CategoryId = _categoryId});
            }
        }

        /// <summary>
        /// Computes how many units of one product the current store can supply and applies sales to
        /// the stored amounts, caching the plain amount until AmountChanged.
        /// </summary>
        public class ProductAmountProvider
        {
            private readonly PriceList _outer;
            private readonly Guid _goodServerId;
            private readonly ProductType _productType;
            private readonly Component[] _components;
            /// <summary>
            /// Lazy&lt;T&gt; with the default constructor uses ExecutionAndPublication mode, so
            /// concurrent first reads run GetAmount once.
            /// </summary>
            private Lazy<decimal> _amount;

            public ProductAmountProvider(PriceList outer, Guid goodServerId, ProductType productType, Component[] components)
            {
                _outer = outer;
                _goodServerId = goodServerId;
                _productType = productType;
                _components = components;
                ResetAmount();

                // Any AmountChanged on the outer list, including one raised by another product's
                // sale, resets this cache.
                outer.AmountChanged += OuterOnAmountChanged;
            }

            /// <summary>
            /// With selected components it works per chosen component; otherwise a composite is
            /// computed from its defined components, a service gets the maximum amount, and any
            /// other product reads its stock in the current store.
            /// </summary>
            private decimal GetAmount(List<SaleItemComponent> selectedComponents = null)
            {
                if (selectedComponents != null && selectedComponents.Any())
                {
                    // Groups the selection by product, sums the amount needed per product and
                    // returns the smallest whole count over them. For example, X needed 3 with
                    // stock 10 gives floor(3.33) = 3, Y needed 2 with stock 5 gives 2, so 2 are
                    // available.
                    return selectedComponents.GroupBy(x => x.ProductId).Select(z => new Tuple<Guid, decimal, decimal>(z.Key, z.ToList().First().BaseToUnitRatio, z.Sum(x => x.Amount))).Min(t =>
                    {
                        // The product is looked up before the lock is taken, since the lookup takes
                        // the same lock.
                        var isService = _outer.GetPriceListItemByServerId(t.Item1).IsService;
                        using (_outer._loadSecondaryDataFromDatabaseMutex.Lock())
                        {
                            // A product with no stock entry, or a store with no dictionary, counts
                            // as stock 0 before division.
                            var result = isService
                                ? Product.GetMaxAmountForProduct()
                                : ((_outer._tradePointsItemAmounts.TryGetValue(_outer._currentTradePoint.StoreId, out var tradePointAmounts)
                                      ? tradePointAmounts.TryGetValue(t.Item1, out var a) ? a : null
                                      : null)?.Amount ?? 0) / t.Item3;
                            // Floored because only whole sets of the component can be built from
                            // the stock.
                            return Math.Floor(result);
                        }
                    });
                }

                // A composite's own stock entry is never read; availability comes only from its
                // components.
                if (_productType == ProductType.Composite)
                {
                    return GetCompositeAmount(_components);
                }

                if (_productType == ProductType.Service) return Product.GetMaxAmountForProduct();

                StoreProductAmount tradePointAmount = null;
                using (_outer._loadSecondaryDataFromDatabaseMutex.Lock())
                {
                    if (_outer._tradePointsItemAmounts.TryGetValue(_outer._currentTradePoint.StoreId, out var dictionary))
                    {
                        dictionary.TryGetValue(_goodServerId, out tradePointAmount);
                    }
                }

                // No store dictionary or no entry for this product both mean 0, not an error.
                return tradePointAmount?.Amount ?? 0m;

                // For each slot, the best alternative component is taken, and the product can be
                // made only as often as its weakest slot allows. Slot 1 holds A (stock 10, needs
                // 2, gives 5) or B (stock 3, needs 1, gives 3), so it gives 5. Slot 2 holds C
                // (stock 8, needs 4, gives 2). The result is 2, and no components at all gives 0.
                decimal GetCompositeAmount(IEnumerable<Component> components)
                {
                    decimal GetComponentAmount(Component component)
                    {
                        var product = _outer.GetPriceListItemByServerId(component.ProductId);
                        // A component unknown both in memory and in the database contributes 0,
                        // which makes its slot 0 unless another alternative in the slot is
                        // available.
                        if (product == null) return 0m;

                        // Nested composites recurse through their own components, so the amount of
                        // a sub-assembly is itself limited by its weakest slot.
                        if (product.IsComposite) return GetCompositeAmount(product.Components);
                        // A negative stock is treated as 0 before division, and the quotient is
                        // floored to whole units.
                        return product.IsService ? Product.GetMaxAmountForProduct() : Math.Floor((product.Amount(1) < 0 ? 0 : product.Amount(1)) / component.Amount);
                    }

                    var componentAmounts = components.Select(component => (component, GetComponentAmount(component)));
                    var actualComponents = componentAmounts.GroupBy(component => component.component.SlotNumber).Select(slotComponents => slotComponents.MaxBy(t => t.Item2)).Select(component => new {componentAmount = component.Item2}).ToList();

                    return actualComponents.Count == 0 ? 0 : actualComponents.Min(a => a.componentAmount);
                }
            }

            /// <summary>
            /// Replaces the lazy instead of recomputing, so the next Amount read pays the cost.
            /// </summary>
            private void ResetAmount()
            {
                _amount = new Lazy<decimal>(() => GetAmount());
            }

            private void OuterOnAmountChanged(object sender, EventArgs e)
            {
                ResetAmount();
            }

            /// <summary>
            /// Converts the sale to base units and negates it; 2 packs with BaseToUnitRatio 6
            /// remove 12 base units.
            /// </summary>
            public void DecreaseAmount(SaleItem saleItem)
            {
                IncreaseAmount(-saleItem.BaseToUnitRatio * saleItem.Amount, saleItem.Components);
            }

            /// <summary>
            /// Same conversion as DecreaseAmount with a positive sign, for example when a sale is
            /// returned.
            /// </summary>
            public void IncreaseAmount(SaleItem saleItem)
            {
                IncreaseAmount(saleItem.BaseToUnitRatio * saleItem.Amount, saleItem.Components);
            }

            /// <summary>
            /// The amount is in base units. A composite has no stock of its own, so the change is passed
            /// to each component product, multiplied by that component's amount. For example, +2 of
            /// an item needing 3 of X changes X by +6. A composite without components is rejected.
            /// </summary>
            public void IncreaseAmount(decimal amountInBaseUnits, SaleItemComponent[] components)
            {
                if (_productType == ProductType.Composite && (components == null || components.Length == 0))
                    throw new InvalidOperationException();

                if (_productType == ProductType.Composite)
                {
                    foreach (var saleItemComponent in components)
                    {
                        _outer.GetPriceListItemByServerId(saleItemComponent.ProductId)?.IncreaseAmount(amountInBaseUnits * saleItemComponent.Amount, null);
                    }

                    _outer.AmountChanged?.Invoke(this, EventArgs.Empty);
                    _outer.OnListChanged();
                    return;
                }

                // Services have no stock entry, so a sale of a service changes nothing and raises
                // no event.
                if (_productType == ProductType.Service) return;

                // Based on the cached Amount, which is read before the lock is taken below; the
                // result replaces the stored amount rather than adding to it under the lock.
                var newAmount = Amount + amountInBaseUnits;
                var tradePointServerId = _outer._currentTradePoint.StoreId;

                // The amounts are shared with the sync, which writes them on another thread.
                using (_outer._loadSecondaryDataFromDatabaseMutex.Lock())
                {
                    // A store that has never been loaded gets its dictionary created here, so a
                    // sale can be recorded before the first amount sync.
                    if (!_outer._tradePointsItemAmounts.TryGetValue(tradePointServerId, out var tradePointAmounts))
                    {
                        tradePointAmounts = new Dictionary<Guid, StoreProductAmount>();
                        _outer._tradePointsItemAmounts.Add(tradePointServerId, tradePointAmounts);
                    }

                    tradePointAmounts.TryGetValue(_goodServerId, out var tradePointAmount);
                    if (tradePointAmount != null)
                    {
                        // The stored object is changed in place, so the in-memory dictionary and
                        // any repository write share the same instance.
                        tradePointAmount.Amount = newAmount;
                        // Writes through to the database only when the local base holds data and
                        // no sync is running; during a sync the change stays in memory only.
                        if (_outer.IsSynchronized && !_outer.Synchronization.Item1)
                        {
                            _outer._priceListRepository.UpdateTradePointItemAmount(new[] {tradePointAmount});
                        }
                    }
                    else
                    {
                        // A product without a stock entry gets a new one holding the computed
                        // amount, keyed by product id in the current store's dictionary.
                        tradePointAmount = new StoreProductAmount
                        {
                            Amount = newAmount,
                            ProductServerId = _goodServerId,
                            StoreServerId = tradePointServerId
                        };
                        tradePointAmounts.Add(tradePointAmount.ProductServerId, tradePointAmount);
                        if (_outer.IsSynchronized && !_outer.Synchronization.Item1)
                        {
                            _outer._priceListRepository.UpdateTradePointItemAmount(new[] {tradePointAmount});
                        }
                    }
                }

                // Raised after the lock is released; it resets every product's cached amount, and
                // the Reset notification makes list views re-read.
                _outer.AmountChanged?.Invoke(this, EventArgs.Empty);
                _outer.OnListChanged();
            }

            /// <summary>
            /// Cached plain amount; selected components bypass it through GetStoreAvailableAmount.
            /// </summary>
            public decimal Amount => _amount.Value;

            /// <summary>
            /// No selection or an empty one returns the cached amount; a selection is computed each
            /// time and not cached.
            /// </summary>
            public decimal GetStoreAvailableAmount(List<SaleItemComponent> selectedComponents)
            {
                if (selectedComponents == null || !selectedComponents.Any()) 
                    return _amount.Value;
                return GetAmount(selectedComponents);
            }
        }

        /// <summary>
        /// Switches the list to a new account context. Removing each handler before adding it keeps
        /// repeated loads from subscribing twice.
        /// </summary>
        private void LoadAccountContext(AccountContext accountContext)
        {
            _currentAccountContext = accountContext;
            _userService.GetService(accountContext).CurrentDepartmentChanged -= UserServiceOnCurrentDepartmentChanged;
            _userService.GetService(accountContext).CurrentDepartmentChanged += UserServiceOnCurrentDepartmentChanged;

            _userService.GetService(accountContext).CurrentDepartmentPricesListChanged -= UserServiceOnCurrentDepartmentPricesListChanged;
            _userService.GetService(accountContext).CurrentDepartmentPricesListChanged += UserServiceOnCurrentDepartmentPricesListChanged;
            
            // Calling both handlers directly applies the context's current department and price
            // list at once instead of waiting for the user service to raise its events.
            UserServiceOnCurrentDepartmentChanged(null, accountContext);
            UserServiceOnCurrentDepartmentPricesListChanged(null, accountContext);
        }

        /// <summary>
        /// Does nothing before the first context is loaded; the stored context is left in place and
        /// is overwritten by the next load.
        /// </summary>
        private void UnloadAccountContext()
        {
            if (_currentAccountContext == null) return;

            _userService.GetService(_currentAccountContext).CurrentDepartmentChanged -= UserServiceOnCurrentDepartmentChanged;
            _userService.GetService(_currentAccountContext).CurrentDepartmentPricesListChanged -= UserServiceOnCurrentDepartmentPricesListChanged;
        }

        /// <summary>
        /// A price list change for the current department invalidates both prices and amounts of
        /// every product and tells consumers to reload the list.
        /// </summary>
        private void UserServiceOnCurrentDepartmentPricesListChanged(object sender, AccountContext e)
        {
            // These events start with empty delegates and are never set to null in this class,
            // so Invoke without a null check does not throw.
            PriceChanged.Invoke(this, EventArgs.Empty);
            AmountChanged.Invoke(this, EventArgs.Empty);
            OnListChanged();
        }

        /// <summary>
        /// Reacts only when the department id really changes; on the first call _currentTradePoint
        /// is null, so the comparison is true and the department is stored.
        /// </summary>
        private void UserServiceOnCurrentDepartmentChanged(object sender, AccountContext e)
        {
            var newDepartment = _userService.GetService(e).CurrentDepartment;

            if (_currentTradePoint?.Id != newDepartment.Id)
            {
                // Stored before the events fire, because the providers read _currentTradePoint
                // when their caches are rebuilt.
                _currentTradePoint = newDepartment;
                PriceChanged.Invoke(this, EventArgs.Empty);
                AmountChanged.Invoke(this, EventArgs.Empty);
                OnListChanged();
            }
        }

        /// <summary>
        /// Removes the products of suppliers that were dropped and marks added suppliers as never
        /// synchronized, so their products are fetched on the next sync.
        /// </summary>
        private async void PartnerServiceOnSuppliersChanged(object sender, SuppliersChangedArgs suppliersChangedArgs)
        {
            // Set difference by supplier id, old minus new; supplier objects themselves are not
            // compared.
            var removedSuppliers = suppliersChangedArgs.PrevSuppliers.Select(t => t.Id).Except(suppliersChangedArgs.NewSuppliers.Select(t => t.Id)).ToList();

            if (removedSuppliers.Count != 0)
            {
                // Takes the reload lock and then the database-load lock, the same order
                // ReloadDataImpl uses, so this cannot interleave with a reload or a sync.
                using (await _reloadDataMutex.LockAsync().ConfigureAwait(false))
                using (await _loadDataFromDatabaseMutex.LockAsync().ConfigureAwait(false))
                {
                    lock (_listLocker)
                    {
                        // The list is copied and replaced instead of edited, so readers holding
                        // the previous list through GetList keep a consistent snapshot.
                        var source = _list.ToList();
                        source.RemoveAll(t => removedSuppliers.Contains(t.SupplierId));
                        _list = source;
                        OnListChanged();
                    }

                    _priceListRepository.RemoveItemsBySuppliers(removedSuppliers);

                    foreach (var removedSupplier in removedSuppliers)
                    {
                        // Each removed supplier's stored sync time is reset, so the supplier
                        // starts over if it is added again later.
                        _synchronizationTimeRepository.ResetSupplierLastSynchrnozationTime(removedSupplier);
                    }
                }
            }

            // Reverse set difference, new minus old, for suppliers that were added.
            var additionalSupplier = suppliersChangedArgs.NewSuppliers.Select(t => t.Id).Except(suppliersChangedArgs.PrevSuppliers.Select(t => t.Id)).ToList();
            if (additionalSupplier.Count != 0)
            {
                foreach (var supplier in additionalSupplier)
                {
                    // A null time marks the supplier as having no last sync, which DoSync checks
                    // before choosing an incremental product request.
                    _synchronizationTimeRepository.SaveLastSynchronizationTime(supplier, null);
                }
            }
        }

        /// <summary>
        /// Clears the local base only when a previous partner existed and its id differs from the
        /// new one; the first partner assignment keeps the data.
        /// </summary>
        private async void PartnerServiceOnPartnerChanged(object sender, PartnerChangedArgs partnerChangedArgs)
        {
            if (partnerChangedArgs.PrevPartner.HasValue)
            {
                if (partnerChangedArgs.PrevPartner.Value.Id != partnerChangedArgs.NewPartner.Id)
                {
                    await CleanLocalBaseAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Adopts the list produced by the local database loader and registers every unit by its
        /// title.
        /// </summary>
        private void LocalItemLoaderOnListChanged(object sender, EventArgs e)
        {
            lock (_listLocker)
            {
                _list = _localItemLoader.GetList();
                foreach (var unit in _list.SelectMany(t => t.Units))
                {
                    // Units are keyed by title, so a later unit with the same title replaces an
                    // earlier one.
                    _units[unit.Title] = unit;
                }
            }

            // Raised outside the list lock, so handlers that call GetList or Count do not wait on
            // this thread.
            OnListChanged();
            UnitsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Validates every dependency, wires the loader, task wrappers and partner events, applies
        /// the current account context and starts the first reload from the local database.
        /// </summary>
        public PriceList(IAccountService accountService, IAccountContextService<IUserService> userService, IPartnerService partnerService, ISynchronizationTimeRepository synchronizationTimeRepository, ICategoryRepository categoryRepository, IAnalyticsService analyticsService, ITenantDatabase tenantDatabase, ISynchroniazationTimerService synchroniazationTimerService,
            IAccountContextService<INetworkManager> networkManager, IPriceListRepository priceListRepository, IProductRepository productRepository, TenantContext tenantContext,
            IFavoriteProductService favoriteProductService, ILogger logger, IPriceElementHiddenService priceElementHiddenService, ICategoryOrderPositionService categoryOrderPositionService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _priceElementHiddenService = priceElementHiddenService ?? throw new ArgumentNullException(nameof(priceElementHiddenService));
            _categoryOrderPositionService = categoryOrderPositionService ?? throw new ArgumentNullException(nameof(categoryOrderPositionService));
            _accountService = accountService ?? throw new ArgumentNullException(nameof(accountService));
            PartnerService = partnerService ?? throw new ArgumentNullException(nameof(partnerService));
            // The product repository is not kept as a field; it is only handed to the local data
            // loader below.
            if (productRepository == null) throw new ArgumentNullException(nameof(productRepository));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _synchronizationTimeRepository = synchronizationTimeRepository ?? throw new ArgumentNullException(nameof(synchronizationTimeRepository));
            _categoryRepository = categoryRepository ?? throw new ArgumentNullException(nameof(categoryRepository));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _synchronizationTimerService = synchroniazationTimerService ?? throw new ArgumentNullException(nameof(synchroniazationTimerService));
            _networkManager = networkManager ?? throw new ArgumentNullException(nameof(networkManager));
            _favoriteProductService = favoriteProductService ?? throw new ArgumentNullException(nameof(favoriteProductService));
            _tenantDatabase = tenantDatabase ?? throw new ArgumentNullException(nameof(tenantDatabase));
            _priceListRepository = priceListRepository ?? throw new ArgumentNullException(nameof(priceListRepository));

            // The account context current at construction time; later changes arrive through
            // CurrentAccountContextChanged.
            var currentAccountContext = _accountService.GetCurrentAccountContext().Value;

            // The loader receives this instance; its CollectionChanged feeds
            // LocalItemLoaderOnListChanged, which replaces _list.
            _localItemLoader = new PriceListListDataLoader(this, productRepository);
            _localItemLoader.CollectionChanged += LocalItemLoaderOnListChanged;

            // Synchronization and reload each go through one wrapper object, so every caller of
            // SynchronizeAsync and ReloadDataAsync goes through the same task source.
            _commonSynchronizationTask = new CommonTask<Result>(SynchronizeImpl);
            _reloadDataCommonTask = new CommonTask(ReloadDataImpl);

            partnerService.PartnerChanged += PartnerServiceOnPartnerChanged;
            partnerService.SuppliersChanged += PartnerServiceOnSuppliersChanged;

            _accountService.CurrentAccountContextChanged.Subscribe(a =>
                {
                    // The switch runs on a thread-pool task, so the notifying thread does not wait
                    // for the handlers that LoadAccountContext calls.
                    Task.Factory.StartNew(() =>
                    {
                        UnloadAccountContext();

                        // A context for another tenant only unloads the old one, leaving this list
                        // without department subscriptions until a matching context arrives.
                        if (a.New.Value.Account.AccountId.Tenant == tenantContext.Tenant.Name)
                        {
                            LoadAccountContext(a.New.Value);
                        }
                    });
                }
            );

            // Must run before ReloadDataAsync, because the reload and the providers it triggers
            // read _currentTradePoint.
            LoadAccountContext(currentAccountContext);

            // Not awaited; callers that need the loaded list use GetReadyList, which waits for the
            // database-load lock.
            ReloadDataAsync();
        }

        /// <summary>
        /// Starts with an empty delegate so it can be invoked without a null check.
        /// </summary>
        public event EventHandler LocalBaseCleaned = (a, b) => { };

        /// <summary>
        /// Signalled from the Synchronization setter only when the state or percent actually
        /// changes.
        /// </summary>
        public Event SynchronizationChanged { get; } = new Event();

        public event EventHandler SynchronizeStarted = (a, b) => { };
        /// <summary>
        /// Raised once per sync run with its final result, including the Ok result returned after a
        /// cancellation.
        /// </summary>
        public event EventHandler<ResultEventArgs> SynchronizeFinished = (a, b) => { };
        /// <summary>
        /// Raised after each product page has been merged into the list during a sync.
        /// </summary>
        public event EventHandler<ResultEventArgs> PartSynchronized = (a, b) => { };

        /// <summary>
        /// Looks in the in-memory list first, then in the tenant database. A product found in the
        /// database gets its providers attached but is not added to the list, so every call returns
        /// a new object for it.
        /// </summary>
        public Product GetPriceListItemByServerId(Guid itemServerId)
        {
            using (_loadSecondaryDataFromDatabaseMutex.Lock())
            {
                var local = GetList().FirstOrDefault(t => t.Id == itemServerId);
                if (local != null)
                {
                    return local;
                }

                // The database connection has its own lock, taken inside the secondary-data lock;
                // other code that touches both must use the same order.
                using (_tenantDatabase.DatabaseConnection.Lock())
                {
                    var result = _tenantDatabase.DatabaseConnection.Find<Product>(b => b.Id == itemServerId);
                    if (result == null)
                    {
                        return null;
                    }
                    ToPriceListItemList(result);
                    return result;
                }
            }
        }

        /// <summary>
        /// Returns null, not an empty array, when no product matches either in memory or in the
        /// database.
        /// </summary>
        public Product[] GetPriceListItemsByBarcode(Barcode barcode, bool filterByInSale = false)
        {
            List<Product> result;
            using (_loadSecondaryDataFromDatabaseMutex.Lock())
            {
                var goods = GetList();
                // AreSame decides the match; filterByInSale additionally requires CanBeSold.
                result = filterByInSale ? goods.Where(t => t.Barcodes.FirstOrDefault(barcode.AreSame) != null && t.CanBeSold).ToList() 
                    : goods.Where(t => t.Barcodes.FirstOrDefault(barcode.AreSame) != null).ToList();

                if (result.Count == 0)
                {
                    using (_tenantDatabase.DatabaseConnection.Lock())
                    {
                        // The Contains test on the stored barcode JSON is only a coarse database
                        // filter; the in-memory AreSame test below removes false matches such as a
                        // value found inside a longer barcode.
                        result = filterByInSale ? _tenantDatabase.DatabaseConnection.Table<Product>().Where(b => b.BarcodesJson.Contains(barcode.SignificantBarcodeValue) && b.CanBeSold).ToList()
                            : _tenantDatabase.DatabaseConnection.Table<Product>().Where(b => b.BarcodesJson.Contains(barcode.SignificantBarcodeValue)).ToList();
                        result = filterByInSale ? result.Where(t => t.Barcodes.FirstOrDefault(barcode.AreSame) != null && t.CanBeSold).ToList()
                            : result.Where(t => t.Barcodes.FirstOrDefault(barcode.AreSame) != null).ToList();

                        if (result.Count == 0)
                        {
                            return null;
                        }

                        // Products found only in the database get their providers attached but are
                        // not added to the in-memory list.
                        foreach (var local in result)
                        {
                            ToPriceListItemList(local);
                        }
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Same lookup order as by server id: in-memory list first, then a single Find in the
        /// database; a miss in both returns null.
        /// </summary>
        public Product GetPriceListItemByArticle(string article)
        {
            using (_loadSecondaryDataFromDatabaseMutex.Lock())
            {
                // Exact, case-sensitive string comparison on Article; the first match in list
                // order is returned.
                var local = GetList().FirstOrDefault(t => t.Article == article);
                if (local != null)
                {
                    return local;
                }

                using (_tenantDatabase.DatabaseConnection.Lock())
                {
                    var result = _tenantDatabase.DatabaseConnection.Find<Product>(b => b.Article == article);
                    if (result == null)
                    {
                        return null;
                    }
                    ToPriceListItemList(result);
                    return result;
                }
            }
        }

        /// <summary>
        /// Wipes the local data: cancels a running sync, then under the reload lock and the list
        /// lock empties the loader, list and repository, stops the timer and raises the events.
        /// </summary>
        private void CleanLocalBase()
        {
            // Cancelling first lets a running DoSync throw at its next token check and release the
            // reload lock that this method waits for below.
            _cleanBaseCancellationTokenSource?.Cancel();

            using (_reloadDataMutex.Lock())
            {
                lock (_listLocker)
                {
                    _localItemLoader.UnloadData();
                    _list = new List<Product>();
                    _priceListRepository.Clean();
                    // The timer stays stopped until a later reload or sync restarts it.
                    _synchronizationTimerService.Stop();
                    _analyticsService.BaseCleared();
                    LocalBaseCleaned(this, EventArgs.Empty);
                    OnListChanged();
                }
            }
        }

        /// <summary>
        /// The live concurrent map, not a copy; it is only added to or overwritten, never cleared
        /// in this class.
        /// </summary>
        public IDictionary<string, ProductUnit> Units => _units;

        public Task ReloadDataAsync()
        {
            return _reloadDataCommonTask.StartOrGetTask();
        }

        /// <summary>
        /// Reloads categories, amounts and price lists from the local database, then the product
        /// list, then restarts the sync timer.
        /// </summary>
        private async Task ReloadDataImpl()
        {
            using (await _reloadDataMutex.LockAsync().ConfigureAwait(false))
            {
                // Holding the database-load lock for the whole reload makes GetReadyList wait
                // until the products are in memory.
                using (await _loadDataFromDatabaseMutex.LockAsync().ConfigureAwait(false))
                {
                    using (await _loadSecondaryDataFromDatabaseMutex.LockAsync().ConfigureAwait(false))
                    {
                        // Categories get their providers and CategoriesChanged fires while the
                        // secondary lock is still held.
                        _categories = await _categoryRepository.GetCategoriesAsync().ConfigureAwait(false);
                        InitCategoriesProviders();
                        CategoriesChanged?.Invoke(this, EventArgs.Empty);

                        // Each department's store amounts replace any dictionary already held for
                        // that store; stores of no current department keep their old entries.
                        foreach (var department in PartnerService.Departments)
                        {
                            _tradePointsItemAmounts[department.StoreId] = _priceListRepository.GetProductAmountsForStore(department.StoreId);
                        }

                        // Replaces the whole price dictionary at once instead of merging into it.
                        _priceListsItemPrices = _priceListRepository.GetPriceLists();
                    }

                    // Runs after the secondary lock is released; the loader's change event then
                    // fills _list through LocalItemLoaderOnListChanged.
                    await _localItemLoader.ReloadDataAsync().ConfigureAwait(false);
                    _synchronizationTimerService.Restart();
                }
            }
        }

        /// <summary>
        /// Gives every loaded category its providers, which subscribe to CategoriesChanged on this
        /// list.
        /// </summary>
        public void InitCategoriesProviders()
        {
            foreach (var category in _categories)
            {
                category.InitProviders(this);
            }
        }

        /// <summary>
        /// Attaches providers to each product in turn; the products are changed in place and
        /// nothing is added to the list.
        /// </summary>
        public void ToPriceListItemList(IEnumerable<Product> products)
        {
            foreach (var product in products)
            {
                ToPriceListItemList(product);
            }
        }

        public void ToPriceListItemList(Product product)
        {
            product.InitProviders(this);
        }

        /// <summary>
        /// Products are merged by id, and a product from a newer part replaces the stored one; a
        /// deleted one is dropped.
        /// </summary>
        private static void UpdatePriceList(Dictionary<Guid, Product> source, IReadOnlyCollection<Product> newPart)
        {
            foreach (var product in newPart)
            {
                if (product.IsDeleted)
                {
                    source.Remove(product.Id);
                    continue;
                }

                source[product.Id] = product;
            }
        }

        /// <summary>
        /// Builds a merged list: each source item is replaced by the first matching new item,
        /// unmatched new items are appended, and items the delete predicate selects are removed.
        /// Source [A1, B1] with new [B2, C2] gives [A1, B2, C2]; the matching is quadratic in the
        /// two sizes.
        /// </summary>
        private static List<T> UpdateList<T>(IReadOnlyCollection<T> source, IReadOnlyCollection<T> newPart, Func<T, T, bool> equal, Predicate<T> delete)
            where T : class
        {
            var @return = new List<T>(source.Count + newPart.Count);
            @return.AddRange(source.Select(itemSource => new {itemSource, tt = newPart.FirstOrDefault(t => equal(t, itemSource))})
                .Select(a => a.tt ?? a.itemSource));
            @return.AddRange(newPart.Where(newPartItem => !source.Any(t => equal(t, newPartItem))));
            @return.RemoveAll(delete);

            return @return;
        }

        /// <summary>
        /// Fetches all categories and breaks ties in Position within each parent, so siblings sort
        /// deterministically, then publishes them.
        /// </summary>
        private async Task<Result<IReadOnlyList<Category>>> UpdateCategories()
        {
            var categoriesResult = await _networkManager.GetService(_currentAccountContext).GetCatogoris().ConfigureAwait(false);
            // On failure the current categories stay untouched and the failed result goes straight
            // back to DoSync.
            if (categoriesResult.Failure) return categoriesResult;

            var groupsByParent = categoriesResult.Value.GroupBy(t => t.ParentId).ToList();

            var resultList = new List<Category>();
            foreach (var group in groupsByParent)
            {
                // Sorted by Position and then Title, so the title decides which of the tied
                // categories keeps the original position.
                var items = group.OrderBy(t => t.Position).ThenBy(t => t.Title).ToList();

                // Walks siblings and nudges each repeated position just above its predecessor.
                // Positions [1, 1, 1, 2] become [1, 1.00001, 1.00002, 2]: the second 1 matches its
                // neighbour, and the third still equals the remembered 1 and so follows the nudged
                // value.
                var previousPosition = items[0].Position;
                for (var i = 1; i < items.Count; i++)
                {
                    if (items[i].Position == items[i - 1].Position)
                    {
                        previousPosition = items[i].Position;
                    }

                    if (items[i].Position == previousPosition)
                    {
                        items[i].Position = items[i - 1].Position + 0.00001M;
                    }
                }

                resultList.AddRange(items);
            }

            // Only memory is updated here; the categories reach the database in the save phase of
            // DoSync.
            _categories = resultList;
            InitCategoriesProviders();
            CategoriesChanged?.Invoke(this, EventArgs.Empty);

            return categoriesResult;
        }

        /// <summary>
        /// Pulls changed prices of one price list page by page since its last saved sync time and
        /// merges them into memory. It also records the updates and the server time for the save
        /// phase.
        /// </summary>
        private async Task<Result<List<Price>>> UpdatePrices(Guid priceListId, SyncProgressManager syncProgressManager)
        {
            // Captured once so every page of this call goes to the same account context even if it
            // changes meanwhile.
            var currentAccountContext = _currentAccountContext;

            using (await _loadSecondaryDataFromDatabaseMutex.LockAsync().ConfigureAwait(false))
            {
                // Ensures the price list has a dictionary before the first page arrives, so the
                // merge below can index it directly.
                if (!_priceListsItemPrices.Keys.Contains(priceListId))
                {
                    _priceListsItemPrices[priceListId] = new Dictionary<(Guid, Guid), Price>();
                }
            }

            var updates = new List<Price>();

            Result<SyncronizedPagedDataResponse<Price>> itemsPricesPart = null;
            var lastSynchronizationTime = _synchronizationTimeRepository.GetLastSynchronizationPriceListPricesTime(priceListId);
            DateTime? syncronizedAt = null;
            int? pageCount = null;

            var page = 1;
            // A do-while, so at least one request is made even when the total turns out to be 0.
            do
            {
                itemsPricesPart = await _networkManager.GetService(currentAccountContext).GetItemsPrices(priceListId, page, _pricesPartCount, lastSynchronizationTime).ConfigureAwait(false);
                if (itemsPricesPart.Failure) return Result.Fail<List<Price>>(itemsPricesPart.Error);
                if (pageCount == null)
                {
                    // Computed from the first response only; a total of 25000 with 10000 per page
                    // gives 3 pages, and a total of 0 gives 0, which ends the loop after the first
                    // request.
                    pageCount = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(itemsPricesPart.Value.Total) / _pricesPartCount));
                }

                if (syncronizedAt == null)
                {
                    // The server time of the first page is kept for all pages; it is stored in the
                    // save phase and used as the next incremental start.
                    syncronizedAt = itemsPricesPart.Value.SyncronizedAt;
                }

                // The page is merged under the lock that readers of the prices take.
                using (await _loadSecondaryDataFromDatabaseMutex.LockAsync().ConfigureAwait(false))
                {
                    var outletPricesDictionary = _priceListsItemPrices[priceListId];

                    foreach (var price in itemsPricesPart.Value.Data)
                    {
                        if (price.IsDeleted)
                        {
                            outletPricesDictionary.Remove((price.ProductId, price.UnitId));
                        }

                        outletPricesDictionary[(price.ProductId, price.UnitId)] = price;
                    }
                }

                updates.AddRange(itemsPricesPart.Value.Data);

                // Progress for this price list: with 25000 prices, page 2 returning 10000 reports
                // 20000 of 25000.
                Synchronization = (true, syncProgressManager.SyncPrices(priceListId, ((pageCount == 0 ? 0 : page - 1) * _pricesPartCount) + itemsPricesPart.Value.Data.Count, itemsPricesPart.Value.Total));
                page++;
            } while (pageCount != null && (page <= pageCount));

            if (syncronizedAt != null)
            {
                // Recorded only when a page reported a server time; DoSync later writes these
                // updates and the time to the repository.
                _priceListsItemPricesUpdates[priceListId] = new Tuple<List<Price>, DateTime>(updates, syncronizedAt.Value);
                PriceChanged.Invoke(this, EventArgs.Empty);
            }

            // Carries only the data of the last page; the full set of updates is kept in
            // _priceListsItemPricesUpdates.
            return Result.Ok(itemsPricesPart.Value.Data);
        }

        /// <summary>
        /// Fetches the outlet price lists in one request and returns them as a list; they are
        /// stored in the save phase only.
        /// </summary>
        private async Task<Result<List<OutletPricesList>>> UpdatePricesLists()
        {
            var result = await _networkManager.GetService(_currentAccountContext).GetOutletsPricesLists().ConfigureAwait(false);
            if (result.Failure)
            {
                return Result.Fail<List<OutletPricesList>>(result.Error);
            }

            return Result.Ok(result.Value.ToList());
        }

        /// <summary>
        /// Pulls the changed stock amounts of one store page by page since its last saved time,
        /// merges them into memory and records them for the save phase.
        /// </summary>
        private async Task<Result<List<StoreProductAmount>>> UpdateAmounts(Guid storeId, SyncProgressManager syncProgressManager)
        {
            var currentAccountContext = _currentAccountContext;

            using (await _loadSecondaryDataFromDatabaseMutex.LockAsync().ConfigureAwait(false))
            {
                // Creates the store's dictionary first, so the merge can index it without a
                // further check.
                if (!_tradePointsItemAmounts.Keys.Contains(storeId))
                {
                    _tradePointsItemAmounts[storeId] = new Dictionary<Guid, StoreProductAmount>();
                }
            }

            var updates = new List<StoreProductAmount>();

            Result<SyncronizedPagedDataResponse<StoreProductAmount>> storeProductAmountsPart = null;
            var lastSynchronizationTime = _synchronizationTimeRepository.GetLastSynchronizationTradePointAmountsTime(storeId);
            DateTime? syncronizedAt = null;
            int? pageCount = null;

            var page = 1;
            do
            {
                storeProductAmountsPart = await _networkManager.GetService(currentAccountContext).GetItemsAmount(storeId, page, _amountsPartCount,
                    lastSynchronizationTime).ConfigureAwait(false);
                if (storeProductAmountsPart.Failure) return Result.Fail<List<StoreProductAmount>>(storeProductAmountsPart.Error);
                if (pageCount == null)
                {
                    // Same page count rule as for prices: the first response's total divided by
                    // 10000 and rounded up.
                    pageCount = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(storeProductAmountsPart.Value.Total) / _amountsPartCount));
                }

                if (syncronizedAt == null)
                {
                    syncronizedAt = storeProductAmountsPart.Value.SyncronizedAt;
                }

                // The page is merged under the lock that sales take to change the same amounts.
                using (await _loadSecondaryDataFromDatabaseMutex.LockAsync().ConfigureAwait(false))
                {
                    var productAmountsDictionary = _tradePointsItemAmounts[storeId];

                    foreach (var item in storeProductAmountsPart.Value.Data)
                    {
                        // Incoming entries replace stored ones by product id, including entries
                        // that a local sale changed in place.
                        productAmountsDictionary[item.ProductServerId] = item;
                    }
                }

                updates.AddRange(storeProductAmountsPart.Value.Data);
                page++;
            } while (pageCount != null && (page <= pageCount));

            if (syncronizedAt != null)
            {
                _tradePointsItemAmountsUpdates[storeId] = new Tuple<List<StoreProductAmount>, DateTime>(updates, syncronizedAt.Value);
                // Invalidates every product's cached amount so the new stock becomes visible.
                AmountChanged.Invoke(this, EventArgs.Empty);
            }

            // Reported once per store after all pages; a store with at least one update counts as
            // complete.
            Synchronization = (true, syncProgressManager.SyncAmounts(storeId, updates.Count));

            // Only the last page's data; the full update set is kept in
            // _tradePointsItemAmountsUpdates.
            return Result.Ok(storeProductAmountsPart.Value.Data);
        }

        /// <summary>
        /// Turns stage counters of one sync run into a percentage that never goes down, so the
        /// shown progress does not jump back when later stages start from zero.
        /// </summary>
        private sealed class SyncProgressManager
        {
            /// <summary>
            /// Stage weights add up to 100: categories 5, units 5, prices 25, amounts 25, products
            /// 30, saving 10.
            /// </summary>
            private static readonly decimal _categoryPart = 05M;
            private static readonly decimal _unitPart = 05M;
            private static readonly decimal _pricePart = 25M;
            private static readonly decimal _amountPart = 25M;
            private static readonly decimal _productPart = 30M;
            private static readonly decimal _saveToDbPart = 10M;

            private decimal _categoryTotal;
            private decimal _unitTotal;

            /// <summary>
            /// All-or-nothing: any category total above zero counts the full 5 points.
            /// </summary>
            private decimal CurrentCategoryPercent => (_categoryTotal > 0M ? 1M : 0M) * _categoryPart;
            private decimal CurrentUnitPercent => (_unitTotal > 0M ? 1M : 0M) * _unitPart;

            private decimal CurrentPricePercent
            {
                get
                {
                    // The 25 price points are split evenly over the registered price lists. With
                    // two lists, one at 5000 of 10000 and one untouched, the sum is 0.5 × 12.5 +
                    // 0.01 × 12.5 = 6.375; a zero total counts as 1 percent of its share.
                    var singlePriceListPart = _priceLists.Count == 0M ? 0M : _pricePart / _priceLists.Count;
                    return _priceLists.Sum(t => (t.Value.PriceTotal == 0M ? 0.01M : t.Value.PriceCurrent / t.Value.PriceTotal) * singlePriceListPart);
                }
            }

            private decimal CurrentAmountPercent
            {
                get
                {
                    // A store counts its full share only once it has a positive total; with four
                    // stores each is worth 6.25 points.
                    var singleStorePart = _stores.Count == 0M ? 0M : _amountPart / _stores.Count;
                    return _stores.Sum(t => (t.Value.AmountTotal > 0 ? 1M : 0M) * singleStorePart);
                }
            }

            private decimal _productCurrent;
            private decimal _productTotal;

            /// <summary>
            /// Products scale linearly with pages done; before any total is known they count 1
            /// percent of 30, that is 0.3.
            /// </summary>
            private decimal CurrentProductPercent => (_productTotal == 0M ? 0.01M : _productCurrent / _productTotal) * _productPart;

            private decimal _saveToDbTotal;

            private decimal CurrentSaveToDbPercent => (_saveToDbTotal > 0 ? 1M : 0M) * _saveToDbPart;

            private Dictionary<Guid, PriceListSyncData> _priceLists = new Dictionary<Guid, PriceListSyncData>();
            private Dictionary<Guid, StoreSyncData> _stores = new Dictionary<Guid, StoreSyncData>();
            private decimal _prevCurrentPercent;

            /// <summary>
            /// The new sum is returned only when it exceeds the best value returned so far, so a
            /// newly registered stage that lowers a share cannot make the progress fall.
            /// </summary>
            private decimal CurrentPercent
            {
                get
                {
                    var percent = CurrentCategoryPercent + CurrentUnitPercent + CurrentPricePercent + CurrentAmountPercent + CurrentProductPercent + CurrentSaveToDbPercent;

                    if (percent <= _prevCurrentPercent) return _prevCurrentPercent;

                    _prevCurrentPercent = percent;
                    return percent;
                }
            }

            /// <summary>
            /// Only unknown ids are added; existing entries keep their counters, so registering the
            /// same list twice does not reset it.
            /// </summary>
            public void SetPriceLists(Guid[] priceLists)
            {
                foreach (var priceList in priceLists)
                {
                    if (!_priceLists.TryGetValue(priceList, out var _))
                    {
                        _priceLists[priceList] = new PriceListSyncData();
                    }
                }
            }

            public void SetStores(Guid[] stores)
            {
                foreach (var store in stores)
                {
                    if (!_stores.TryGetValue(store, out var _))
                    {
                        _stores[store] = new StoreSyncData();
                    }
                }
            }

            /// <summary>
            /// Each Sync method stores its counter and returns the rounded total; Convert.ToInt32
            /// rounds a decimal to the nearest integer, with ties going to the even number.
            /// </summary>
            public int SyncCategories(int total)
            {
                _categoryTotal = total;

                return Convert.ToInt32(CurrentPercent);
            }

            public int SyncUnits(int total)
            {
                _unitTotal = total;
                return Convert.ToInt32(CurrentPercent);
            }

            /// <summary>
            /// The id must have been registered through SetPriceLists first; the dictionary indexer
            /// throws otherwise.
            /// </summary>
            public int SyncPrices(Guid priceList, int current, int total)
            {
                var data = _priceLists[priceList];

                data.PriceCurrent = current;
                data.PriceTotal = total;

                return Convert.ToInt32(CurrentPercent);
            }

            /// <summary>
            /// Same rule as for prices: the store must come from SetStores.
            /// </summary>
            public int SyncAmounts(Guid store, int total)
            {
                _stores[store].AmountTotal = total;
                return Convert.ToInt32(CurrentPercent);
            }

            public int SyncProducts(int current, int total)
            {
                _productCurrent = current;
                _productTotal = total;
                return Convert.ToInt32(CurrentPercent);
            }

            public int SyncSaveToDb(int total)
            {
                _saveToDbTotal = total;
                return Convert.ToInt32(CurrentPercent);
            }

            private sealed class PriceListSyncData
            {
                public decimal PriceCurrent { get; set; }
                public decimal PriceTotal { get; set; }
            }

            private sealed class StoreSyncData
            {
                public decimal AmountTotal { get; set; }
            }
        }

        /// <summary>
        /// Runs one full sync under the reload lock: categories, prices and amounts of the current
        /// department, product pages, prices and amounts of the other departments, outlet price
        /// lists, then one save phase.
        /// </summary>
        private async Task<Result> DoSync()
        {
            // A new source each run; CleanLocalBase cancels through this field, so it reaches the
            // most recently started sync.
            _cleanBaseCancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = _cleanBaseCancellationTokenSource.Token;

            using (await _reloadDataMutex.LockAsync().ConfigureAwait(false))
            {
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var syncProgressManager = new SyncProgressManager();
                    var currentAccountContext = _currentAccountContext;

                    // Department events are detached while the sync runs; changes are picked up
                    // after each product page instead, and FinishSynchronizaion attaches them
                    // again.
                    _userService.GetService(currentAccountContext).CurrentDepartmentChanged -= UserServiceOnCurrentDepartmentChanged;
                    _userService.GetService(currentAccountContext).CurrentDepartmentPricesListChanged -= UserServiceOnCurrentDepartmentPricesListChanged;

                    cancellationToken.ThrowIfCancellationRequested();

                    // Update buffers are reset at the start, so the save phase writes only what
                    // this run fetched.
                    _itemUpdates = null;
                    _priceListsItemPricesUpdates = new Dictionary<Guid, Tuple<List<Price>, DateTime>>();
                    _tradePointsItemAmountsUpdates = new Dictionary<Guid, Tuple<List<StoreProductAmount>, DateTime>>();

                    cancellationToken.ThrowIfCancellationRequested();

                    var categoriesResult = _needLogWithTime
                        ? await _logger.LogConfiguredTaskWithTimeAsync("Загрузка категорий - UpdateCategories()", UpdateCategories().ConfigureAwait(false))
                        : await UpdateCategories().ConfigureAwait(false);
                    if (categoriesResult.Failure) return categoriesResult;

                    // The units stage is driven by the category count as well, so both count as
                    // done as soon as any category arrived.
                    Synchronization = (true, syncProgressManager.SyncCategories(categoriesResult.Value.Count));
                    Synchronization = (true, syncProgressManager.SyncUnits(categoriesResult.Value.Count));

                    cancellationToken.ThrowIfCancellationRequested();

                    _currentTradePoint = _userService.GetService(currentAccountContext).CurrentDepartment;
                    // Same price list rule as the providers use: the department's own price list
                    // first, else the trade point's.
                    var currentPriceListId = _userService.GetService(currentAccountContext).CurrentDepartmentPriceList ?? _currentTradePoint.PriceListId;
                    var currentStoreId = _currentTradePoint.StoreId;

                    var departments = PartnerService.Departments.ToList();
                    // Each price list is synced once even if several departments share it or list
                    // it as additional.
                    var allPricesLists = departments.Select(t => t.PriceListId).Concat(departments.SelectMany(x => x.AdditionalPriceListIds)).Distinct().ToArray();
                    var allStores = departments.Select(t => t.StoreId).ToArray();

                    syncProgressManager.SetPriceLists(allPricesLists);
                    syncProgressManager.SetStores(allStores);

                    // The current department's prices and amounts come before the products, so the
                    // first pages already show correct values.
                    var currentPricesResult = _needLogWithTime
                        ? await _logger.LogConfiguredTaskWithTimeAsync($"Загрузка цен - UpdatePrices(currentPriceListId = {currentPriceListId})", UpdatePrices(currentPriceListId, syncProgressManager).ConfigureAwait(false))
                        : await UpdatePrices(currentPriceListId, syncProgressManager).ConfigureAwait(false);
                    if (currentPricesResult.Failure) return currentPricesResult;

                    var currentAmountsResult = _needLogWithTime
                        ? await _logger.LogConfiguredTaskWithTimeAsync($"Загрузка количества - UpdateAmounts(currentStoreId = {currentStoreId})", UpdateAmounts(currentStoreId, syncProgressManager).ConfigureAwait(false))
                        : await UpdateAmounts(currentStoreId, syncProgressManager).ConfigureAwait(false);
                    if (currentAmountsResult.Failure) return currentAmountsResult;

                    cancellationToken.ThrowIfCancellationRequested();

                    DateTime? syncronizedAt = null;
                    var suppliersIds = PartnerService.Suppliers.Select(t => t.Id).ToArray();
                    DateTime? lastSynchronizationTime = null;
                    // An incremental product request is made only when suppliers exist and none of
                    // them lacks a stored time; the first supplier's time then stands for all of
                    // them. Otherwise null is passed.
                    if (suppliersIds.Any() && !_synchronizationTimeRepository.HasAnySuppliersWithoutLastSynchronizationTime())
                    {
                        lastSynchronizationTime = _synchronizationTimeRepository.GetSupplierLastSynchronizationTime(suppliersIds.First());
                    }

                    // Built lazily from the current list on the first page and then kept across
                    // pages, so each page is merged into the same id map.
                    Dictionary<Guid, Product> sourceDictionary = null;
                    Result<SyncronizedPagedDataResponse<Product>> itemsPart = null;
                    int? pageCount = null;

                    var page = 1;
                    do
                    {
                        itemsPart = _needLogWithTime
                            ? await _logger.LogConfiguredTaskWithTimeAsync("Загрузка товаров - _networkManager.GetService().GetItems(" +
                                                                           $"page = {page}, pageSize = {999}," +
                                                                           $"suppliers.Length = {suppliersIds.Length}," +
                                                                           "lastSync = " + lastSynchronizationTime?.Date.ToShortDateString() + ")",
                                _networkManager.GetService(currentAccountContext).GetItems(page, 999, true, true, null, suppliersIds, lastSynchronizationTime).ConfigureAwait(false))
                            : await _networkManager.GetService(currentAccountContext).GetItems(page, 999, true, true, null, suppliersIds, lastSynchronizationTime).ConfigureAwait(false);

                        cancellationToken.ThrowIfCancellationRequested();
                        if (itemsPart.Failure) return itemsPart;
                        if (pageCount == null)
                        {
                            // Products are requested 999 per page, so a total of 2500 gives 3
                            // pages.
                            pageCount = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(itemsPart.Value.Total) / 999));
                        }

                        cancellationToken.ThrowIfCancellationRequested();

                        if (syncronizedAt == null)
                        {
                            // The first page's server time is later saved for every supplier.
                            syncronizedAt = itemsPart.Value.SyncronizedAt;
                        }

                        // Providers are attached before the products enter the list, so no
                        // consumer sees a product without them.
                        ToPriceListItemList(itemsPart.Value.Data);

                        cancellationToken.ThrowIfCancellationRequested();

                        if (_itemUpdates == null)
                        {
                            // Sized by the total of the first page to hold all pages without
                            // regrowing.
                            _itemUpdates = new List<Product>(itemsPart.Value.Total);
                        }

                        _itemUpdates.AddRange(itemsPart.Value.Data);

                        cancellationToken.ThrowIfCancellationRequested();

                        // Checked after every page because department events are detached; a
                        // switch loads the new department's prices and amounts before the next
                        // page.
                        var currentDepartment = _userService.GetService(currentAccountContext).CurrentDepartment;
                        if (_currentTradePoint.Id != currentDepartment.Id)
                        {
                            currentPriceListId = _userService.GetService(currentAccountContext).CurrentDepartmentPriceList ?? currentDepartment.PriceListId;
                            currentStoreId = currentDepartment.StoreId;
                            _currentTradePoint = currentDepartment;

                            var pricesResult = _needLogWithTime
                                ? await _logger.LogConfiguredTaskWithTimeAsync($"Если во время загрузки части товаров сменилась торговая точка, то запросить для нее цены - UpdatePrices(currentPriceListId = {currentPriceListId})", UpdatePrices(currentPriceListId, syncProgressManager).ConfigureAwait(false))
                                : await UpdatePrices(currentPriceListId, syncProgressManager).ConfigureAwait(false);
                            if (pricesResult.Failure) return pricesResult;

                            var amountsResult = _needLogWithTime
                                ? await _logger.LogConfiguredTaskWithTimeAsync($"Если во время загрузки части товаров сменилась торговая точка, то запросить количество - UpdateAmounts(currentStoreId = {currentStoreId})", UpdateAmounts(currentStoreId, syncProgressManager).ConfigureAwait(false))
                                : await UpdateAmounts(currentStoreId, syncProgressManager).ConfigureAwait(false);
                            if (amountsResult.Failure) return amountsResult;

                            cancellationToken.ThrowIfCancellationRequested();

                            PriceChanged.Invoke(this, EventArgs.Empty);
                            AmountChanged.Invoke(this, EventArgs.Empty);
                            OnListChanged();
                        }

                        lock (_listLocker)
                        {
                            if (sourceDictionary == null)
                            {
                                // Snapshot taken once under the list lock; later pages keep
                                // merging into it.
                                sourceDictionary = _list.ToDictionary(t => t.Id);
                            }

                            if (_needLogWithTime) _logger.LogActionWithTime("Отработка метода - UpdatePriceList(_list, priceListItems)", () => { UpdatePriceList(sourceDictionary, itemsPart.Value.Data); });
                            else UpdatePriceList(sourceDictionary, itemsPart.Value.Data);
                            // The list is replaced by a new list built from the map, so earlier
                            // snapshots returned by GetList are left unchanged.
                            _list = sourceDictionary.Values.ToList();
                            foreach (var unit in _list.SelectMany(t => t.Units))
                            {
                                _units[unit.Title] = unit;
                            }
                        }

                        OnListChanged();
                        UnitsChanged?.Invoke(this, EventArgs.Empty);

                        // Same progress rule as for prices: page 2 of 2500 with 999 items gives (2
                        // − 1) × 999 + 999 = 1998 of 2500.
                        var current = ((pageCount == 0 ? 0 : page - 1) * 999) + itemsPart.Value.Data.Count;
                        Synchronization = (true, syncProgressManager.SyncProducts(current, itemsPart.Value.Total));
                        PartSynchronized(this, new ResultEventArgs(Result.Ok()));

                        cancellationToken.ThrowIfCancellationRequested();

                        page++;
                    } while (pageCount != null && (page <= pageCount));

                    cancellationToken.ThrowIfCancellationRequested();

                    // Price lists and stores of the other departments follow the products; the
                    // ones already synced for the current department are skipped.
                    foreach (var priceList in allPricesLists.Where(t => t != currentPriceListId))
                    {
                        var pricesPriceListResult = _needLogWithTime
                            ? await _logger.LogConfiguredTaskWithTimeAsync($"Загрузка цен для других ТТ - UpdatePrices(priceListId = {priceList})", UpdatePrices(priceList, syncProgressManager).ConfigureAwait(false))
                            : await UpdatePrices(priceList, syncProgressManager).ConfigureAwait(false);
                        if (pricesPriceListResult.Failure) return pricesPriceListResult;

                        cancellationToken.ThrowIfCancellationRequested();
                    }

                    foreach (var store in allStores.Where(t => t != currentStoreId))
                    {
                        var amountsResult = _needLogWithTime
                            ? await _logger.LogConfiguredTaskWithTimeAsync($"Загрузка количества для других ТТ - UpdateAmounts(storeId = {store})", UpdateAmounts(store, syncProgressManager).ConfigureAwait(false))
                            : await UpdateAmounts(store, syncProgressManager).ConfigureAwait(false);
                        if (amountsResult.Failure) return amountsResult;

                        cancellationToken.ThrowIfCancellationRequested();
                    }

                    var pricesResultLists = await UpdatePricesLists().ConfigureAwait(false);
                    // A failure here returns before the save phase, so nothing fetched in this run
                    // is written to the database.
                    if (pricesResultLists.Failure) return pricesResultLists;

                    cancellationToken.ThrowIfCancellationRequested();

                    // Nothing is written when the product stage reported no server time.
                    if (syncronizedAt != null)
                    {
                        if (_needLogWithTime) await _logger.LogActionWithTime($"Сохранение категорий в БД - _categoryRepository.SaveCategories(updateCatogories.Value.Count = {categoriesResult.Value.Count}", () => _categoryRepository.SaveCategories(categoriesResult.Value).ConfigureAwait(false));
                        else
                            await _categoryRepository.SaveCategories(categoriesResult.Value).ConfigureAwait(false);

                        // Saving happens only after every network stage has succeeded, so a failed
                        // sync leaves the stored timestamps at their previous values.
                        _priceListRepository.UpdateOutletPricesLists(pricesResultLists.Value);

                        foreach (var priceList in _priceListsItemPricesUpdates.Keys)
                        {
                            // Each price list's updates are written before its timestamp, so the
                            // next incremental sync starts after what is actually stored.
                            _priceListRepository.UpdateTradePointItemPrice(_priceListsItemPricesUpdates[priceList].Item1);
                            _synchronizationTimeRepository.SavePriceListItemPriceTimestamp(priceList, _priceListsItemPricesUpdates[priceList].Item2);
                        }

                        foreach (var store in _tradePointsItemAmountsUpdates.Keys)
                        {
                            _priceListRepository.UpdateTradePointItemAmount(_tradePointsItemAmountsUpdates[store].Item1);
                            _synchronizationTimeRepository.SaveTradePointItemAmountTimestamp(store, _tradePointsItemAmountsUpdates[store].Item2);
                        }

                        // All product pages are written in one call at the end.
                        _priceListRepository.UpdateItemsBase(_itemUpdates);

                        Synchronization = (true, syncProgressManager.SyncSaveToDb(1));

                        // Supplier timestamps are cleared as a whole before the new server time is
                        // saved for each current supplier.
                        if (suppliersIds.Length != 0)
                        {
                            _synchronizationTimeRepository.ClearAllSupplierSynchronizationResults();
                        }

                        foreach (var supplier in suppliersIds)
                        {
                            _synchronizationTimeRepository.SaveLastSynchronizationTime(supplier, syncronizedAt.Value);
                        }
                    }

                    // A final Reset notification, and the sync timer is restarted after success.
                    OnListChanged();
                    _synchronizationTimerService.Restart();
                    return Result.Ok();
                }
                catch (OperationCanceledException)
                {
                    // A cancelled sync, for example by CleanLocalBase, is reported as success and
                    // releases the reload lock.
                    return Result.Ok();
                }
            }
        }

        /// <summary>
        /// Asks the repository every time; true as soon as the local base holds any data.
        /// </summary>
        public bool IsSynchronized => !_synchronizationTimeRepository.IsLocalBaseEmpty();

        /// <summary>
        /// The state flag is true while a sync runs; percents comes from SyncProgressManager.
        /// </summary>
        public (bool state, int percents) Synchronization
        {
            get => _synchronization;
            private set
            {
                var old = Synchronization;

                // Writing an equal value is ignored, so subscribers are signalled only on real
                // changes.
                if (old.state == value.state && old.percents == value.percents)
                {
                    return;
                }

                _synchronization = value;

                SynchronizationChanged.OnNext(null);
            }
        }

        /// <summary>
        /// Runs the clean on a thread-pool task; the task completes when the base is empty.
        /// </summary>
        public Task CleanLocalBaseAsync()
        {
            return Task.Factory.StartNew(CleanLocalBase);
        }

        public Task<Result> SynchronizeAsync()
        {
            // Delegates to the task wrapper built in the constructor around SynchronizeImpl.
            return _commonSynchronizationTask.StartOrGetTask();
        }

        private async Task<Result> SynchronizeImpl()
        {
            // DoSync is started before the state is set, so it can already be waiting on the
            // reload lock when the 0 percent state is shown.
            var managedTask = DoSync();
            Synchronization = (true, 0);

            SynchronizeStarted(this, EventArgs.Empty);

            var status = _needLogWithTime ? await _logger.LogConfiguredTaskWithTimeAsync("Отработка метода - DoSync())", managedTask.ConfigureAwait(false)) : await managedTask.ConfigureAwait(false);

            // The state returns to idle before SynchronizeFinished is raised, so handlers already
            // see the sync as finished.
            Synchronization = (false, 0);
            FinishSynchronizaion(status);

            return status;
        }

        /// <summary>
        /// Ends a sync run: on failure with an empty local base the loader is unloaded, then the
        /// result is reported and the department events are attached again.
        /// </summary>
        private void FinishSynchronizaion(Result status)
        {
            if (status.Failure && !IsSynchronized) _localItemLoader.UnloadData();

            SynchronizeFinished(this, new ResultEventArgs(status));

            // Uses the account context that is current now, which can differ from the one the sync
            // started with.
            _userService.GetService(_accountService.GetCurrentAccountContext().Value).CurrentDepartmentChanged += UserServiceOnCurrentDepartmentChanged;
            _userService.GetService(_accountService.GetCurrentAccountContext().Value).CurrentDepartmentPricesListChanged += UserServiceOnCurrentDepartmentPricesListChanged;
        }

        /// <summary>
        /// Only ever raised with Reset, so subscribers must re-read the whole list.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        /// <summary>
        /// Product pages of the running sync, written to the repository in its save phase.
        /// </summary>
        private volatile List<Product> _itemUpdates;
        private IDictionary<Guid, Tuple<List<Price>, DateTime>> _priceListsItemPricesUpdates;
        private IDictionary<Guid, Tuple<List<StoreProductAmount>, DateTime>> _tradePointsItemAmountsUpdates;

        /// <summary>
        /// Private events start with an empty delegate and are invoked without a null check; every
        /// price and amount provider subscribes here.
        /// </summary>
        private event EventHandler PriceChanged = (a, b) => { };

        private event EventHandler AmountChanged = (a, b) => { };

        /// <summary>
        /// Shared by every path that changes the list, prices or amounts.
        /// </summary>
        private void OnListChanged()
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Guards reads and replacement of _list; it is the innermost lock and is never held across
        /// an await.
        /// </summary>
        private readonly object _listLocker = new object();
        /// <summary>
        /// Outermost async lock, held by reload, sync, clean and supplier removal, so these never
        /// overlap.
        /// </summary>
        private readonly AsyncLock _reloadDataMutex = new AsyncLock();
        /// <summary>
        /// Held for a whole reload and for supplier removal; GetReadyList waits on it.
        /// </summary>
        private readonly AsyncLock _loadDataFromDatabaseMutex = new AsyncLock();
        private readonly CommonTask<Result> _commonSynchronizationTask;
        private readonly CommonTask _reloadDataCommonTask;
        /// <summary>
        /// Reads products from the local database and reports its list through CollectionChanged.
        /// </summary>
        private readonly IListDataLoader<Product, object> _localItemLoader;

        /// <summary>
        /// Replaced by a new list rather than changed in place in this class.
        /// </summary>
        private volatile IReadOnlyList<Product> _list = new List<Product>();
        /// <summary>
        /// Page size for both price and amount requests; products use 999 per page instead.
        /// </summary>
        private const int _pricesPartCount = 10000;
        private const int _amountsPartCount = 10000;
        private volatile IReadOnlyList<Category> _categories = new Category[0];
        /// <summary>
        /// Guards both dictionaries below and database lookups by id, barcode or article; sales,
        /// providers and the sync take it.
        /// </summary>
        private readonly AsyncLock _loadSecondaryDataFromDatabaseMutex = new AsyncLock();

        /// <summary>
        /// Store id to product id to amount; filled by reload, sync and sales.
        /// </summary>
        private readonly IDictionary<Guid, Dictionary<Guid, StoreProductAmount>> _tradePointsItemAmounts = new Dictionary<Guid, Dictionary<Guid, StoreProductAmount>>();
        /// <summary>
        /// Price list id to (product id, unit id) to price.
        /// </summary>
        private IDictionary<Guid, Dictionary<(Guid itemServerId, Guid unitServerId), Price>> _priceListsItemPrices = new Dictionary<Guid, Dictionary<(Guid itemServerId, Guid unitServerId), Price>>();

        /// <summary>
        /// Concurrent map so units can be read while the list is being rebuilt; keyed by title.
        /// </summary>
        private ConcurrentDictionary<string, ProductUnit> _units = new ConcurrentDictionary<string, ProductUnit>();
        /// <summary>
        /// The department whose price list and store the providers read.
        /// </summary>
        private Outlet _currentTradePoint;

        private CancellationTokenSource _cleanBaseCancellationTokenSource;
        private AccountContext _currentAccountContext;
        private (bool state, int percents) _synchronization;

        /// <summary>
        /// Returns the current list reference under the lock; since the list is replaced rather
        /// than changed, callers can enumerate it without holding a lock.
        /// </summary>
        public IReadOnlyList<Product> GetList()
        {
            IReadOnlyList<Product> temp;
            lock (_listLocker)
            {
                temp = _list;
            }

            return temp;
        }

        /// <summary>
        /// Waits for a reload in progress to finish before returning the list.
        /// </summary>
        public async Task<IReadOnlyList<Product>> GetReadyList()
        {
            using (await _loadDataFromDatabaseMutex.LockAsync().ConfigureAwait(false))
            {
                return GetList();
            }
        }

        /// <summary>
        /// The enumerator belongs to the list current at the call, so a later replacement does not
        /// affect an enumeration already started.
        /// </summary>
        public IEnumerator<Product> GetEnumerator()
        {
            lock (_listLocker)
            {
                return _list.GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        public int Count
        {
            get
            {
                lock (_listLocker)
                {
                    return _list.Count;
                }
            }
        }

        public IReadOnlyList<Category> Categories => _categories;

        /// <summary>
        /// False skips every timing log; when true, each stage is wrapped in the logger's timing
        /// helpers.
        /// </summary>
        private bool _needLogWithTime = false;

        /// <summary>
        /// Detaches only the partner events; handlers on the user service and the account context
        /// stream stay attached.
        /// </summary>
        public void Dispose()
        {
            PartnerService.PartnerChanged -= PartnerServiceOnPartnerChanged;
            PartnerService.SuppliersChanged -= PartnerServiceOnSuppliersChanged;
        }
    }
}
