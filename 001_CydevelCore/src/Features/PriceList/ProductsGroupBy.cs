using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.TenantDatabase.Entities;
using Cydevel.Core.Helpers.DataList;

namespace Cydevel.Core.Features.PriceList
{
    /// <summary>
    /// Folder navigation over one grouping: the open folder (the current criterion) shows the
    /// folders FilterCriteria keeps, followed by the products FilterProductsByCriterion keeps. The
    /// lists are worked out from the sources on every read and announce a change when a source
    /// changes or another folder is opened.
    /// </summary>
    public abstract class ProductsGroupBy : IProductsGroupBy
    {
        private readonly IListData<IFolder> _allCriteria;
        private readonly IListData<Product> _products;
        private readonly Func<Guid, Task> _saveCurrentCriterion;
        private readonly ListDataProxy<IFolder> _folders;
        private readonly ListDataProxy<Product> _folderProducts;
        private readonly ListDataProxy<IFolderElement> _currentFolderElements;
        private readonly List<NotifyCollectionChangedEventHandler> _sourceHandlers = new List<NotifyCollectionChangedEventHandler>();
        private readonly object _locker = new object();
        private Guid _currentCriterion;

        protected ProductsGroupBy(IListData<IFolder> allCriteria,
            IListData<Product> products,
            Func<Guid> getSavedCurrentCriterion,
            Func<Guid, Task> saveCurrentCriterion)
        {
            _allCriteria = allCriteria ?? throw new ArgumentNullException(nameof(allCriteria));
            _products = products ?? throw new ArgumentNullException(nameof(products));
            if (getSavedCurrentCriterion == null)
                throw new ArgumentNullException(nameof(getSavedCurrentCriterion));
            _saveCurrentCriterion = saveCurrentCriterion ?? throw new ArgumentNullException(nameof(saveCurrentCriterion));
            _currentCriterion = getSavedCurrentCriterion();

            _folders = new ListDataProxy<IFolder>(
                () => FilterCriteria(_allCriteria.GetList(), _products.GetList(), _currentCriterion),
                SubscribeSources,
                UnsubscribeSources);
            _folderProducts = new ListDataProxy<Product>(
                () => FilterProductsByCriterion(_products.GetList(), _currentCriterion, GetCriterionTitle(_currentCriterion)),
                SubscribeSources,
                UnsubscribeSources);
            _currentFolderElements = new ListDataProxy<IFolderElement>(
                () => _folders.GetList().Cast<IFolderElement>().Concat(_folderProducts.GetList()).ToList(),
                SubscribeSources,
                UnsubscribeSources);
        }

        public abstract ProductsGroupByMode Mode { get; }

        /// <summary>
        /// The folders shown inside the folder criterion.
        /// </summary>
        protected abstract IReadOnlyList<IFolder> FilterCriteria(IReadOnlyList<IFolder> criteria, IReadOnlyList<Product> products, Guid criterion);

        /// <summary>
        /// The products shown inside the folder criterion; criterionTitle is that folder's title,
        /// null when no folder has this id.
        /// </summary>
        protected abstract IReadOnlyList<Product> FilterProductsByCriterion(IReadOnlyList<Product> products, Guid criterion, string criterionTitle);

        /// <summary>
        /// Opening another folder saves it (without waiting) and refreshes the lists.
        /// </summary>
        public Guid CurrentCriterion
        {
            get => _currentCriterion;
            set
            {
                if (_currentCriterion == value)
                    return;

                _currentCriterion = value;
                _saveCurrentCriterion(value);

                var reset = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                _folders.SourceChanged(reset);
                _folderProducts.SourceChanged(reset);
                _currentFolderElements.SourceChanged(reset);
            }
        }

        public IListData<IFolderElement> CurrentFolderElements => _currentFolderElements;

        public IListData<IFolder> Folders => _folders;

        public IListData<Product> FolderProducts => _folderProducts;

        public IListData<IFolder> AllCriteria => _allCriteria;

        /// <summary>
        /// A product belongs to the open folder when the folder would list it; a folder when it is
        /// one of the open folder's folders.
        /// </summary>
        public bool TestProductForCurrentFolderCriterion(IFolderElement folderElement)
        {
            switch (folderElement)
            {
                case null:
                    return false;
                case Product product:
                    return FilterProductsByCriterion(new[] { product }, _currentCriterion, GetCriterionTitle(_currentCriterion)).Count != 0;
                case IFolder folder:
                    return _folders.GetList().Any(t => t.Id == folder.Id);
                default:
                    return false;
            }
        }

        private string GetCriterionTitle(Guid criterion)
        {
            return _allCriteria.GetList().FirstOrDefault(t => t.Id == criterion)?.Title;
        }

        private void SubscribeSources(NotifyCollectionChangedEventHandler handler)
        {
            lock (_locker)
            {
                _sourceHandlers.Add(handler);
            }

            _allCriteria.CollectionChanged += handler;
            _products.CollectionChanged += handler;
        }

        private void UnsubscribeSources(NotifyCollectionChangedEventHandler handler)
        {
            lock (_locker)
            {
                if (!_sourceHandlers.Remove(handler))
                    return;
            }

            _allCriteria.CollectionChanged -= handler;
            _products.CollectionChanged -= handler;
        }

        /// <summary>
        /// Stops listening to the sources even while the lists still have listeners, so a
        /// replaced grouping is no longer kept alive by them.
        /// </summary>
        public void Dispose()
        {
            NotifyCollectionChangedEventHandler[] handlers;
            lock (_locker)
            {
                handlers = _sourceHandlers.ToArray();
            }

            foreach (var handler in handlers)
            {
                UnsubscribeSources(handler);
            }
        }
    }
}
