/*
 * Holds a product record that SQLite stores and JSON carries, with its array properties kept in
 * SQLite as JSON text columns. InitProviders binds the product to a PriceList. After that, the
 * price, stock, category, favorite and hidden-flag providers are each created on first read and
 * cached, and most calculated properties read through them. The static Match overloads rank search
 * hits by which field matched the query. The composite-product methods look up each component in
 * the bound price list, recursing into nested composites. Call InitProviders before reading any
 * provider-backed member, because a provider captures whatever _priceList holds when it is first
 * built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cydevel.Core.Database.AccountDatabase.Entities;
using Cydevel.Core.Database.TenantDatabase.Entities;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Helpers;
using Cydevel.Core.Resources.Strings;
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using Tools;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using SaleItem = Cydevel.Core.Database.AccountDatabase.Entities.SaleItem;

namespace Cydevel.Core.Api.Cydevel.Data
{
    public sealed class Product : IFolderElement, INotifyPropertyChanged
    {
        /// <summary>
        /// Set once by InitProviders; while it is null, IsProvidersInited is false.
        /// </summary>
        private PriceList _priceList;

        /// <summary>
        /// Provider caches. Each stays null until its property is first read, and the same instance
        /// is reused after that.
        /// </summary>
        public PriceList.ProductPriceProvider _productPriceProvider;
        public PriceList.ProductAmountProvider _productAmountProvider;
        public PriceList.ProductCategoriesProvider _productCategoriesProvider;
        public PriceList.FavoritesProvider _productFavoriteProvider;
        public PriceList.PriceElementHiddenProvider _priceElementHiddenProvider;

        #region Server properties

        /// <summary>
        /// The IFolderElement view gets the raw PictureURL, while the public PictureUrl below
        /// returns the small-size variant. [Ignore] keeps a member out of the SQLite table, and
        /// [JsonIgnore] keeps it out of JSON.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        string IFolderElement.PictureUrl => PictureURL;

        [Ignore]
        [JsonIgnore]
        public bool IsSelected { get; set; }

        /// <summary>
        /// SQLite primary key of the stored row.
        /// </summary>
        [PrimaryKey]
        public Guid Id { get; set; }

        public ProductType ProductType { get; set; }
        public ProductMarkedType ProductMarkedType { get; set; }

        /// <summary>
        /// Derived from ProductType and not stored as a column.
        /// </summary>
        [Ignore]
        public bool IsService => ProductType == ProductType.Service;

        public string Article { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// Categories, Barcodes, Units and Components are skipped by SQLite but still travel in
        /// JSON. Their matching *Json string properties are what SQLite persists.
        /// </summary>
        [Ignore]
        public Guid[] Categories { get; set; }

        [Ignore]
        public ProductBarcode[] Barcodes { get; set; }

        [Ignore]
        public ProductUnit[] Units { get; set; }

        public bool IsWeighted { get; set; }
        public bool CanBeSold { get; set; }
        public string PictureURL { get; set; }
        public Guid SupplierId { get; set; }
        public Guid AccountingUnitId { get; set; }

        public bool IsComposite { get; set; }
        public bool IsMarked { get; set; }
        public bool IsExcisable { get; set; }

        [Ignore]
        public Component[] Components { get; set; }

        /// <summary>
        /// Round-trips Barcodes through a text column. A null array is written as an empty JSON
        /// array, and an empty or whitespace column loads back as an empty array rather than null.
        /// </summary>
        [JsonIgnore]
        public string BarcodesJson
        {
            get => JsonConvert.SerializeObject(Barcodes ?? new ProductBarcode[0]);
            set => Barcodes = string.IsNullOrWhiteSpace(value)
                ? new ProductBarcode[0]
                : JsonConvert.DeserializeObject<ProductBarcode[]>(value);
        }

        /// <summary>
        /// Same round-trip as BarcodesJson, applied to Units.
        /// </summary>
        [JsonIgnore]
        public string UnitsJson
        {
            get => JsonConvert.SerializeObject(Units ?? new ProductUnit[0]);
            set => Units = string.IsNullOrWhiteSpace(value)
                ? new ProductUnit[0]
                : JsonConvert.DeserializeObject<ProductUnit[]>(value);
        }

        /// <summary>
        /// Same round-trip, applied to the Categories id array.
        /// </summary>
        [JsonIgnore]
        public string CategoriesJson
        {
            get => JsonConvert.SerializeObject(Categories ?? new Guid[0]);
            set => Categories = string.IsNullOrWhiteSpace(value)
                ? new Guid[0]
                : JsonConvert.DeserializeObject<Guid[]>(value);
        }

        /// <summary>
        /// Same round-trip, applied to Components.
        /// </summary>
        [JsonIgnore]
        public string ComponentsJson
        {
            get => JsonConvert.SerializeObject(Components ?? new Component[0]);
            set => Components = string.IsNullOrWhiteSpace(value)
                ? new Component[0]
                : JsonConvert.DeserializeObject<Component[]>(value);
        }

        public bool IsDeleted { get; set; }

        public bool IsArchived { get; set; }

        #endregion

        #region Calculated and runtime properties

        /// <summary>
        /// The exact inverse of PriceExists. It is true when no price matches the price-list unit.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public bool NoPriceTextVisible => !TryGetPriceForUnit(UnitForPriceListScreen).HasValue;

        /// <summary>
        /// Price for the price-list unit with the currency, or the no-price text, for the price
        /// list rows to bind to.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string PriceText => TryGetPriceForUnit(UnitForPriceListScreen).Let(p => p.HasValue ? p.Value.GetFormatPriceWithCurrency(CurrencySymbol) : CommonResources.common_no_price);

        /// <summary>
        /// Stock amount in the price-list unit followed by that unit's title, for the price list
        /// rows to bind to.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string AmountText => Amount(UnitForPriceListScreen.BaseToUnitRatio).GetFormatCount() + " " + UnitForPriceListScreen.Title;
             
        /// <summary>
        /// Within this class, only the IsFavorite setter raises this event; the other properties
        /// change without notifying.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Методы связанные с ПЛ

        /// <summary>
        /// Sums the price per unit times the amount for each item. For example, items (10 × 3) and
        /// (5 × 1) give 35, and an empty sequence gives 0.
        /// </summary>
        public static decimal GetItemsPrice(IEnumerable<SaleItem> items)
        {
            return items.Sum(item => item.SellPricePerUnit * item.Amount);
        }

        /// <summary>
        /// Returns a fixed upper bound of 999999 and does not depend on any product.
        /// </summary>
        public static decimal GetMaxAmountForProduct()
        {
            return 999999;
        }

        #endregion

        #region Price list binding, prices, stock and search

        /// <summary>
        /// Binds the product to a price list exactly once. A second call throws
        /// InvalidOperationException, and a null list throws ArgumentNullException.
        /// </summary>
        public void InitProviders(PriceList priceList)
        {
            if (IsProvidersInited) throw new InvalidOperationException();
            _priceList = priceList ?? throw new ArgumentNullException(nameof(priceList));
        }

        [Ignore]
        [JsonIgnore]
        public bool IsProvidersInited => _priceList != null;

        /// <summary>
        /// Yields null when the product is not bound, or when the partner service or tenant in the
        /// chain is null.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string CurrencySymbol => _priceList?.PartnerService?.Tenant?.GetCurrencySymbol();

        /// <summary>
        /// Double-checked locking on this instance. The outer check skips the lock once the
        /// provider is cached, and the inner check ensures that concurrent first readers create
        /// only one provider. Units and AccountingUnitId are passed as they are at first read, so
        /// replacing Units afterwards does not reach the cached provider.
        /// </summary>
        public PriceList.ProductPriceProvider ProductPriceProvider
        {
            get
            {
                if (_productPriceProvider != null) return _productPriceProvider;
                lock (this)
                {
                    if (_productPriceProvider != null) return _productPriceProvider;
                    _productPriceProvider = new PriceList.ProductPriceProvider(_priceList, Id, AccountingUnitId, Units);
                    return _productPriceProvider;
                }
            }
        }

        /// <summary>
        /// Same lazy pattern. ProductType and the Components array are captured at first read.
        /// </summary>
        public PriceList.ProductAmountProvider ProductAmountProvider
        {
            get
            {
                if (_productAmountProvider != null) return _productAmountProvider;
                lock (this)
                {
                    if (_productAmountProvider != null) return _productAmountProvider;
                    _productAmountProvider = new PriceList.ProductAmountProvider(_priceList, Id, ProductType, Components);
                    return _productAmountProvider;
                }
            }
        }

        /// <summary>
        /// Same lazy pattern, built from the Categories ids held at first read.
        /// </summary>
        public PriceList.ProductCategoriesProvider ProductCategoriesProvider
        {
            get
            {
                if (_productCategoriesProvider != null) return _productCategoriesProvider;
                lock (this)
                {
                    if (_productCategoriesProvider != null) return _productCategoriesProvider;
                    _productCategoriesProvider = new PriceList.ProductCategoriesProvider(_priceList, Categories);
                    return _productCategoriesProvider;
                }
            }
        }

        /// <summary>
        /// Same lazy pattern. It reads a field of _priceList directly, so it needs InitProviders to
        /// have run or the access throws.
        /// </summary>
        public PriceList.FavoritesProvider ProductFavoriteProvider
        {
            get
            {
                if (_productFavoriteProvider != null) return _productFavoriteProvider;
                lock (this)
                {
                    if (_productFavoriteProvider != null) return _productFavoriteProvider;
                    _productFavoriteProvider = new PriceList.FavoritesProvider(_priceList._favoriteProductService, Id);
                    return _productFavoriteProvider;
                }
            }
        }

        /// <summary>
        /// Same lazy pattern, built from the price list's hidden-element service. It also needs
        /// _priceList to be set.
        /// </summary>
        public PriceList.PriceElementHiddenProvider PriceElementHiddenProvider
        {
            get
            {
                if (_priceElementHiddenProvider != null) return _priceElementHiddenProvider;
                lock (this)
                {
                    if (_priceElementHiddenProvider != null) return _priceElementHiddenProvider;
                    _priceElementHiddenProvider = new PriceList.PriceElementHiddenProvider(_priceList._priceElementHiddenService, Id);
                    return _priceElementHiddenProvider;
                }
            }
        }

        /// <summary>
        /// Stored only through the favorites provider. The setter raises PropertyChanged so that
        /// bound views refresh.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public bool IsFavorite
        {
            get => ProductFavoriteProvider.IsFavorite;
            set
            {
                ProductFavoriteProvider.IsFavorite = value;
                OnPropertyChanged(nameof(IsFavorite));
            }
        }

        /// <summary>
        /// Passes straight through to the hidden provider and raises no change notification.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public bool IsHidden
        {
            get => PriceElementHiddenProvider.IsHidden;
            set => PriceElementHiddenProvider.IsHidden = value;
        }

        /// <summary>
        /// The combined name format comes from a string extension method applied to Title.
        /// </summary>
        public string GetItemNameWithUnit(string unitTitle)
        {
            return Title.GetItemNameWithUnit(unitTitle);
        }

        public string GetItemNameWithUnit(ProductUnit unit)
        {
            return GetItemNameWithUnit(unit.Title);
        }

        [Ignore]
        [JsonIgnore]
        public IReadOnlyList<Category> CategoriesObjects => ProductCategoriesProvider.ProductCategories;

        [Ignore]
        [JsonIgnore]
        public IReadOnlyList<Guid> ParentCategories => ProductCategoriesProvider.ParentCategories;

        /// <summary>
        /// Returns the first price whose UnitId equals unit.Id. With no match, FirstOrDefault
        /// yields a default tuple whose Envelope is null, so the result is null instead of an
        /// exception.
        /// </summary>
        public decimal? TryGetPriceForUnit(ProductUnit unit)
        {
            return Prices.FirstOrDefault(t => t.Envelope.UnitId == unit.Id).Envelope?.Value;
        }

        /// <summary>
        /// Each price is paired with the provider's HasPreprocessedPoint flag. TryGetPriceForUnit
        /// reads only the Envelope part.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public IReadOnlyList<(Price Envelope, bool HasPreprocessedPoint)> Prices => ProductPriceProvider.Prices;

        [Ignore]
        [JsonIgnore]
        public bool IsAnyPriceExists => ProductPriceProvider.Prices.Any();

        /// <summary>
        /// Takes the first sale unit, so SaleUnits must contain at least one entry or indexing
        /// throws.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public ProductUnit DefaultUnitForSale => SaleUnits[0];

        [Ignore]
        [JsonIgnore]
        public ProductUnit[] SaleUnits => ProductPriceProvider.SaleUnits;

        [Ignore]
        [JsonIgnore]
        public ProductUnit UnitForPriceListScreen => ProductPriceProvider.UnitForPriceListScreen;

        /// <summary>
        /// Comes from the price provider, which was given AccountingUnitId and Units.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public ProductUnit AccountingUnit => ProductPriceProvider.AccountingUnit;

        [Ignore]
        [JsonIgnore]
        public bool PriceExists => TryGetPriceForUnit(UnitForPriceListScreen).HasValue;

        /// <summary>
        /// Converts the provider's stock from base units into the given unit. For example, 5000
        /// base units at a ratio of 1000 give 5. A ratio of zero throws on division.
        /// </summary>
        public decimal Amount(decimal baseToUnitRatio)
        {
            return ProductAmountProvider.Amount / baseToUnitRatio;
        }

        /// <summary>
        /// Computes the amount still free to add. It subtracts what the sale already holds from the
        /// store-available amount, both in base units, divides by the ratio, and clamps at zero.
        /// When selectedComponents is null or empty, the product's own Components are converted to
        /// SaleItemComponent entries and the flag passed is false. Example: 10 available and 4 in
        /// the sale at ratio 1 gives 6, and 12 in the sale gives 0.
        /// </summary>
        public decimal AmountForAddingToSale(decimal baseToUnitRatio, IReadOnlySale sale, List<SaleItemComponent> selectedComponents = null)
        {
            return LetFunc.Let((ProductAmountProvider.GetStoreAvailableAmount(selectedComponents)
                    - sale.GetAlreadyInSaleAmount(Id,
                        ProductType,
                        selectedComponents != null && selectedComponents.Any()
                            ? selectedComponents
                            : Components
                                .Select(y =>
                                    new SaleItemComponent
                                    {
                                        Amount = y.Amount,
                                        BaseToUnitRatio = y.Unit.BaseToUnitRatio,
                                        ProductId = y.ProductId,
                                        SlotNumber = y.SlotNumber,
                                        UnitTitle = y.Unit.Title
                                    })
                                .ToList(),
                        selectedComponents != null && selectedComponents.Any())) / baseToUnitRatio,
                a => a < decimal.Zero
                    ? decimal.Zero
                    : a);
        }

        /// <summary>
        /// Same calculation as AmountForAddingToSale, except that editingItemId is passed to the
        /// sale's editing variant so the sale can take into account the item being edited.
        /// </summary>
        public decimal AmountForEditingInSale(decimal baseToUnitRatio, IReadOnlySale sale, List<SaleItemComponent> selectedComponents, Guid editingItemId)
        {
            return LetFunc.Let((ProductAmountProvider.GetStoreAvailableAmount(selectedComponents)
                    - sale.GetAlreadyInSaleAmountForEditing(Id,
                        ProductType,
                        selectedComponents != null && selectedComponents.Any()
                            ? selectedComponents
                            : Components
                                .Select(y =>
                                    new SaleItemComponent
                                    {
                                        Amount = y.Amount,
                                        BaseToUnitRatio = y.Unit.BaseToUnitRatio,
                                        ProductId = y.ProductId,
                                        SlotNumber = y.SlotNumber,
                                        UnitTitle = y.Unit.Title
                                    })
                                .ToList(),
                        selectedComponents != null && selectedComponents.Any(),
                        editingItemId)) / baseToUnitRatio,
                a => a < decimal.Zero
                    ? decimal.Zero
                    : a);
        }

        /// <summary>
        /// Stock changes are delegated to the amount provider, whose Amount feeds Amount() and the
        /// amount text properties.
        /// </summary>
        public void DecreaseAmount(SaleItem saleItem)
        {
            ProductAmountProvider.DecreaseAmount(saleItem);
        }

        public void IncreaseAmount(SaleItem saleItem)
        {
            ProductAmountProvider.IncreaseAmount(saleItem);
        }

        public void IncreaseAmount(decimal amountInBaseUnits, SaleItemComponent[] components)
        {
            ProductAmountProvider.IncreaseAmount(amountInBaseUnits, components);
        }

        /// <summary>
        /// Ranks folder elements against the query. A non-product whose title matches ranks 0; a
        /// product ranks 1 for an article match, 2 for a title match and 3 for a barcode match.
        /// Elements failing priorityPredicate get 1000 added, so every priority hit comes before
        /// any other, and non-matches get a null key and are dropped. Example: a non-priority
        /// article hit (1001) follows a priority barcode hit (3). GroupBy keeps the input order
        /// within each rank.
        /// </summary>
        public static IEnumerable<IFolderElement> Match(
            IEnumerable<IFolderElement> products,
            string query,
            Func<IFolderElement, bool> priorityPredicate)
        {
            return products
                .GroupBy(t =>
                {
                    int? rank;

                    if (t is Product product)
                    {
                        if (product.Article.CydevelSearch(query)
                            || product.Title.CydevelSearch(query)
                            || product.Barcodes.Select(barcode => barcode.Value).CydevelSearch(query))
                        {
                            rank = product.Article.CydevelSearch(query) 
                                ? 1
                                : (product.Title.CydevelSearch(query)
                                    ? 2
                                    : 3);
                        }
                        else
                        {
                            rank = default(int?);
                        }
                    }
                    else if (t.Title.CydevelSearch(query))
                    {
                        rank = 0;
                    }
                    else
                    {
                        rank = default(int?);
                    }

                    return LetFunc.Let(rank, r => r.HasValue && !priorityPredicate(t) ? r + 1000 : r);
                }).Where(t => t.Key.HasValue)
                .OrderBy(t => t.Key)
                .SelectMany(t => t);
        }

        /// <summary>
        /// Product-only ranking. Article, title and barcode matches rank 0, 1 and 2, with the same
        /// +1000 shift for elements failing priorityPredicate.
        /// </summary>
        public static IEnumerable<Product> Match(IEnumerable<Product> products, string query,
            Func<Product, bool> priorityPredicate)
        {
            return products
                .GroupBy(t =>
                {
                    int? rank;

                    if (t.Article.CydevelSearch(query)
                        || t.Title.CydevelSearch(query)
                        || t.Barcodes.Select(barcode => barcode.Value).CydevelSearch(query))
                    {
                        rank = t.Article.CydevelSearch(query) ? 0 : (t.Title.CydevelSearch(query) ? 1 : 2);
                    }
                    else
                    {
                        rank = default(int?);
                    }

                    return LetFunc.Let(rank, r => r.HasValue && !priorityPredicate(t) ? r + 1000 : r);
                }).Where(t => t.Key.HasValue)
                .OrderBy(t => t.Key)
                .SelectMany(t => t);
        }

        /// <summary>
        /// Same ranking without a priority shift. A key of -1 marks products that do not match and
        /// is filtered out.
        /// </summary>
        public static IEnumerable<Product> Match(IEnumerable<Product> products, string query)
        {
            return products
                .GroupBy(t =>
                {
                    if (t.Article.CydevelSearch(query)
                        || t.Title.CydevelSearch(query)
                        || t.Barcodes.Select(barcode => barcode.Value).CydevelSearch(query))
                    {
                        return t.Article.CydevelSearch(query) ? 0 : (t.Title.CydevelSearch(query) ? 1 : 2);
                    }

                    return -1;
                }).Where(t => t.Key != -1)
                .OrderBy(t => t.Key)
                .SelectMany(t => t);
        }

        #endregion

        /// <summary>
        /// All three size variants come from string extension methods applied to PictureURL.
        /// </summary>
        public string PictureUrlWithSmallestSize()
        {
            return PictureURL.PictureUrlWithSmallestSize();
        }

        public string PictureUrlWithSmallSize()
        {
            return PictureURL.PictureUrlWithSmallSize();
        }

        public string PictureUrlWithBigSize()
        {
            return PictureURL.PictureUrlWithBigSize();
        }

        [Ignore]
        [JsonIgnore]
        public string PictureUrl => PictureUrlWithSmallSize();

        [Ignore]
        [JsonIgnore]
        public string ItemName => Title;

        /// <summary>
        /// The same figure as AmountText, but without the unit title.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string AmountForPriceScreen => Amount(UnitForPriceListScreen.BaseToUnitRatio).GetFormatCount();

        /// <summary>
        /// The same choice as PriceText, but formatted without the currency symbol.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string PriceForPriceScreen => LetFunc.Let(TryGetPriceForUnit(UnitForPriceListScreen),
            p => p.HasValue
                ? p.Value.GetFormatPrice()
                : CommonResources.common_no_price);

        /// <summary>
        /// Falls back to the accounting unit's title when the price-list unit is null.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string UnitTitle => UnitForPriceListScreen?.Title ?? AccountingUnit.Title;
        
        /// <summary>
        /// Recursive check. The result is true if any component found in the price list is a
        /// composite that itself passes this check. Otherwise it is true when some slot holds more
        /// than one component; for example, slots [1, 1, 2] give true. Components missing from the
        /// price list are skipped in the recursive step.
        /// </summary>
        public bool IsCompositeWithMultipleComponents()
        {
            if (!IsComposite)
            {
                return false;
            }

            if (Components.Any(t => _priceList.GetPriceListItemByServerId(t.ProductId) != null
                                    && _priceList.GetPriceListItemByServerId(t.ProductId).IsComposite
                                    && _priceList.GetPriceListItemByServerId(t.ProductId).IsCompositeWithMultipleComponents()))
            {
                return true;
            }

            // группируем по слоту и ищем те, где в группах по два и больше элемента товара
            return Components.GroupBy(t => t.SlotNumber)
                .Any(x => x.Count() > 1);
        }

        /// <summary>
        /// A non-composite product always passes. A composite fails if any component is absent from
        /// the price list, or if a component is a composite that fails this same check. Because
        /// &amp;&amp; binds tighter than ||, the recursive test applies only to components that are
        /// found.
        /// </summary>
        public bool HasAllValidSuppliers()
        {
            if (!IsComposite)
            {
                return true;
            }

            if (Components.Any(t => _priceList.GetPriceListItemByServerId(t.ProductId) == null
                                    || _priceList.GetPriceListItemByServerId(t.ProductId).IsComposite
                                    && !_priceList.GetPriceListItemByServerId(t.ProductId).HasAllValidSuppliers()))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Scans the flattened component list and returns true on the first component that is
        /// marked, or that is a composite containing marked components. Every component's lookup
        /// result is dereferenced, so each one must exist in the price list.
        /// </summary>
        public bool ContainsMarkedComponents()
        {
            if (!IsComposite)
            {
                return false;
            }

            foreach (var component in ComponentsWithoutSubComposites())
            {
                var product = _priceList.GetPriceListItemByServerId(component.ProductId);
                
                if (product.IsComposite && product.ContainsMarkedComponents())
                {
                    return true;
                }
                
                if (product.IsMarked)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Flattens nested composites into leaf components. An inner component's amount is
        /// multiplied by its parent's amount; for example, 2 of composite B, where B holds 3 of C,
        /// gives 6 of C, with C's own slot number.
        /// </summary>
        public List<SaleItemComponent> ComponentsWithoutSubComposites()
        {
            var result = new List<SaleItemComponent>();

            foreach (var component in Components)
            {
                if (_priceList.GetPriceListItemByServerId(component.ProductId) != null
                    && _priceList.GetPriceListItemByServerId(component.ProductId).IsComposite)
                {
                    result.AddRange(_priceList.GetPriceListItemByServerId(component.ProductId)
                        .ComponentsWithoutSubComposites()
                        .Select(t => new SaleItemComponent
                        {
                            Amount = t.Amount * component.Amount,
                            ProductId = t.ProductId,
                            SlotNumber = t.SlotNumber,
                            UnitTitle = t.UnitTitle,
                            BaseToUnitRatio = t.BaseToUnitRatio,
                            IsMarked =  t.IsMarked,
                            IsExcisable = t.IsExcisable
                        }));
                }
                else
                {
                    // For a leaf, the unit title and ratio come from the target product's unit
                    // whose id matches the component's unit. Otherwise the target's UnitTitle and
                    // a ratio of 1 are used. The marked and excisable flags are read from
                    // targetProduct, which must be found in the price list.
                    var targetProduct = _priceList.GetPriceListItemByServerId(component.ProductId);
                    
                    var newComponent = new SaleItemComponent
                    {
                        Amount = component.Amount,
                        ProductId = component.ProductId,
                        SlotNumber = component.SlotNumber,
                        UnitTitle = _priceList?.GetPriceListItemByServerId(component.ProductId)?.Units?.FirstOrDefault(w => w.Id == component.Unit.Id)?.Title ?? _priceList?.GetPriceListItemByServerId(component.ProductId)?.UnitTitle,
                        BaseToUnitRatio = _priceList.GetPriceListItemByServerId(component.ProductId)?.Units?.FirstOrDefault(w => w.Id == component.Unit.Id)?.BaseToUnitRatio ?? 1,
                        IsMarked = targetProduct.IsMarked,
                        IsExcisable = targetProduct.IsExcisable
                    };

                    result.Add(newComponent);
                }
            }

            return result;
        }

        /// <summary>
        /// Checks only the first level of components. Each component's lookup result is
        /// dereferenced, so every component must be present in the price list.
        /// </summary>
        public bool ContainsSubComposites()
        {
            return IsComposite && Components.Any(t => _priceList.GetPriceListItemByServerId(t.ProductId).IsComposite);
        }

        #endregion Calculated and runtime properties
    }
}
