/*
 * Groups a product list into folders either by category or by unit, and shows whichever grouping
 * is active through proxy lists that stay the same objects. ProductsGroupByCategory turns each
 * Category into a Folder, picks the folders visible under the current criterion and filters
 * products by category membership. ProductsGroupBySwitch builds the grouping that matches the
 * partner's ProductsGroupByMode setting and builds a new one when that setting's change event
 * fires. It forwards the active grouping's collection changes as Reset notifications on its own
 * proxies, so consumers bind once and survive mode switches.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.TenantDatabase.Entities;
using Cydevel.Core.Features.Partner;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;

namespace Cydevel.Core.Features.PriceList
{
    /// <summary>
    /// Category-based grouping: the base class gets the categories already converted to folders,
    /// plus the saved-criterion getter and setter for categories.
    /// </summary>
    internal sealed class ProductsGroupByCategory : ProductsGroupBy
    {
        public ProductsGroupByCategory(IListData<Category> allCriteria,
            IListData<Product> products,
            Func<Guid> getSavedCurrentCriterion,
            Func<Guid, System.Threading.Tasks.Task> saveCurrentCriterion)
            : base(new TransformedListData<Category, IFolder>(allCriteria,
                    t =>
                    {
                        // Each category becomes one Folder carrying its id, parent id, title,
                        // picture URL, hidden flag and FolderType.Category; the list is presized
                        // to the category count.
                        var list = new List<IFolder>(t.Count);
                        list.AddRange(t
                            .Select(x =>
                            {
                                var id = x.Id;
                                var parentId = x.ParentId;
                                return new Folder<Category>(in x, in id, in parentId, x.Title, x.PictureUrl, false, FolderType.Category, x.IsHidden);
                            }));
                        return list;
                    }),
                products,
                getSavedCurrentCriterion,
                saveCurrentCriterion)
        {
        }

        public override ProductsGroupByMode Mode => ProductsGroupByMode.ByCategory;

        /// <summary>
        /// Returns false when the product has no parent-category list or an empty one, so such
        /// products never make a category folder visible.
        /// </summary>
        private bool ProductInChildCategory(IReadOnlyList<Guid> parents, Guid criterion) => parents != null && parents.Count != 0 && parents.Contains(criterion);

        protected override IReadOnlyList<IFolder> FilterCriteria(IReadOnlyList<IFolder> criteria, IReadOnlyList<Product> products, Guid criterion)
        {
            var list = new List<IFolder>(criteria.Count);
            // A folder is kept by three rules. The all-categories folder is always kept. The
            // without-category folder is kept only at the root and only if some product has an
            // empty Categories array. Any other folder needs a product listing its id among
            // ParentCategories, and it must be a direct child of the criterion; at the root,
            // top-level folders with an empty ParentId count too. Example: at the root, top-level
            // category A with a matching product is kept, and its child B appears only once the
            // criterion is A.
            list.AddRange(criteria.Where(t => t.Id == Category.AllCategoriesId ? true :
                t.Id == Category.WithoutCategoryId && criterion == Category.RootCategoryId ? products
                    .FirstOrDefault(x => x.Categories.Length == 0) != null :
                    products.FirstOrDefault(x => ProductInChildCategory(x.ParentCategories, t.Id)) != null
                    && ((t.ParentId == Guid.Empty && criterion == Category.RootCategoryId) || t.ParentId == criterion)));

            return list;
        }

        protected override IReadOnlyList<Product> FilterProductsByCriterion(IReadOnlyList<Product> products,
            Guid criterion,
            string criterionTitle)
        {
            // For the all-categories criterion the input list itself is returned, not a filtered
            // copy.
            if (criterion == Category.AllCategoriesId) return products;

            // The capacity of a fifth of the input is only a starting size; the list grows past it
            // when more products match.
            var filteredProducts = new List<Product>(products.Count / 5);
            // Matching checks only the product's own Categories array, not ParentCategories, so
            // FilterCriteria and this filter use different fields.
            filteredProducts.AddRange(criterion == Category.WithoutCategoryId
                ? products.Where(t => t.Categories.Length == 0)
                : products.Where(t => t.Categories.Contains(criterion)));

            return filteredProducts;
        }
    }

    public sealed class ProductsGroupBySwitch : IProductsGroupBy
    {
        private readonly IListData<Product> _products;
        private readonly IListData<Category> _allCategories;
        private readonly IListData<ProductUnit> _allUnits;
        private readonly Func<Guid> _getSavedCurrentCategory;
        private readonly Func<Guid, System.Threading.Tasks.Task> _saveCurrentCategory;
        private readonly Func<Guid> _getSavedCurrentUnit;
        private readonly Func<Guid, System.Threading.Tasks.Task> _saveCurrentUnit;

        public ProductsGroupBySwitch(IPartnerService partnerService,
            IListData<Product> products,
            IListData<Category> allCategories,
            IListData<ProductUnit> allUnits,
            Func<Guid> getSavedCurrentCategory,
            Func<Guid, System.Threading.Tasks.Task> saveCurrentCategory,
            Func<Guid> getSavedCurrentUnit,
            Func<Guid, System.Threading.Tasks.Task> saveCurrentUnit)
        {
            // partnerService is used only inside the constructor and is not stored.
            if (partnerService == null)
                throw new ArgumentNullException(nameof(partnerService));
            _products = products ?? throw new ArgumentNullException(nameof(products));
            _allCategories = allCategories ?? throw new ArgumentNullException(nameof(allCategories));
            _allUnits = allUnits ?? throw new ArgumentNullException(nameof(allUnits));
            _getSavedCurrentCategory = getSavedCurrentCategory ?? throw new ArgumentNullException(nameof(getSavedCurrentCategory));
            _saveCurrentCategory = saveCurrentCategory ?? throw new ArgumentNullException(nameof(saveCurrentCategory));
            _getSavedCurrentUnit = getSavedCurrentUnit ?? throw new ArgumentNullException(nameof(getSavedCurrentUnit));
            _saveCurrentUnit = saveCurrentUnit ?? throw new ArgumentNullException(nameof(saveCurrentUnit));

            // The proxies read _current through a lambda on each GetList call, so they always
            // return the lists of whichever grouping is active at that moment.
            Folders = new ListDataProxy<IFolder>(() => _current.Folders.GetList());
            FolderProducts = new ListDataProxy<Product>(() => _current.FolderProducts.GetList());
            CurrentFolderElements = new ListDataProxy<IFolderElement>(() => _current.CurrentFolderElements.GetList());

            // The subscription re-reads the setting on every change event, and _ctorDisposable
            // releases it in Dispose.
            partnerService.ProductsGroupByModeChanged.Subscribe(_ => Mode = partnerService.PartnerSettings.ProductsGroupByMode).AttachTo(_ctorDisposable);
            // _current is still null here, so the guard in the setter cannot skip this first
            // build, even when the mode equals the enum's default value.
            Mode = partnerService.PartnerSettings.ProductsGroupByMode;
        }

        public ProductsGroupByMode Mode
        {
            get => _mode;
            private set
            {
                // An unchanged mode does nothing, but only once a grouping exists.
                if (_mode == value && _current != null) return;

                _mode = value;

                // The old grouping is unhooked first so its later collection changes no longer
                // reset the proxies.
                if (_current != null)
                {
                    _current.CurrentFolderElements.CollectionChanged -= UpdateCurrentCriterionProducts;
                    _current.Folders.CollectionChanged -= UpdateCriteria;
                    _current.FolderProducts.CollectionChanged -= UpdateFolderProducts;
                }

                switch (value)
                {
                    case ProductsGroupByMode.ByCategory:
                        _current = new ProductsGroupByCategory(_allCategories, _products, _getSavedCurrentCategory, _saveCurrentCategory);
                        break;
                    case ProductsGroupByMode.ByUnit:
                        _current = new ProductsGroupByUnit(_allUnits, _products, _getSavedCurrentUnit, _saveCurrentUnit);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(value), value, null);
                }

                // Hooks are attached only after _current holds the new grouping, so each handler
                // resets the proxies that now read from it.
                _current.CurrentFolderElements.CollectionChanged += UpdateCurrentCriterionProducts;
                _current.Folders.CollectionChanged += UpdateCriteria;
                _current.FolderProducts.CollectionChanged += UpdateFolderProducts;

                // Resets all three proxies once, so consumers reload lists from the new grouping.
                UpdateCurrentCriterionProducts(null, null);
            }
        }

        private readonly Disposable _ctorDisposable = new Disposable();

        IProductsGroupBy _current;
        ProductsGroupByMode _mode;

        /// <summary>
        /// A change in the folder's products only affects the combined element list, so just that
        /// proxy is reset.
        /// </summary>
        private void UpdateFolderProducts(object sender, NotifyCollectionChangedEventArgs e)
        {
            ((ListDataProxy<IFolderElement>) CurrentFolderElements).SourceChanged(
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        /// <summary>
        /// Resets every proxy; this runs after a mode switch and whenever the active grouping's
        /// combined elements change.
        /// </summary>
        private void UpdateCurrentCriterionProducts(object sender, NotifyCollectionChangedEventArgs e)
        {
            ((ListDataProxy<IFolder>) Folders).SourceChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            ((ListDataProxy<Product>) FolderProducts).SourceChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            ((ListDataProxy<IFolderElement>) CurrentFolderElements).SourceChanged(
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// A change in folders only alters the combined element list, so only that proxy is reset.
        /// </summary>
        private void UpdateCriteria(object sender, NotifyCollectionChangedEventArgs e)
        {
            ((ListDataProxy<IFolderElement>) CurrentFolderElements).SourceChanged(
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }


        /// <summary>
        /// Reads and writes go to the active grouping; category and unit groupings get separate
        /// saved-criterion delegates, so each keeps its own current criterion.
        /// </summary>
        public Guid CurrentCriterion
        {
            get => _current.CurrentCriterion;
            set => _current.CurrentCriterion = value;
        }

        public IListData<IFolderElement> CurrentFolderElements { get; }

        public bool TestProductForCurrentFolderCriterion(IFolderElement folderElement) => _current.TestProductForCurrentFolderCriterion(folderElement);
        public IListData<IFolder> Folders { get; }
        public IListData<Product> FolderProducts { get; }
        /// <summary>
        /// Not proxied: each access returns the active grouping's list, and a list obtained earlier
        /// keeps pointing at the grouping in use when it was read.
        /// </summary>
        public IListData<IFolder> AllCriteria => _current.AllCriteria;
        /// <summary>
        /// The current grouping is disposed, and the subscription held by _ctorDisposable is
        /// released here.
        /// </summary>
        public void Dispose()
        {
            // The mode subscription is released before the active grouping is disposed.
            _ctorDisposable.Dispose();
            _current.Dispose();
        }
    }
}
