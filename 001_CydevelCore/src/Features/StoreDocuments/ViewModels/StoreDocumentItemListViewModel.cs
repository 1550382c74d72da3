/*
 * Presents the items of a locally edited store document and keeps the list in step with changes to
 * that document. Init fetches the editing copy from the service, builds a list proxy that reads
 * the document's items on demand, and sets the title. StartCommand subscribes to the service's
 * change stream until StopCommand disposes the subscription. Clicking an item opens an item
 * dialog; the Inactive flag blocks further clicks until ItemClosedCommand clears it.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.StoreDocuments.Models;
using Cydevel.Core.Features.StoreDocuments.Models.Post;
using Cydevel.Core.Features.StoreDocuments.Services;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.StoreDocuments.ViewModels
{
    public sealed class StoreDocumentItemListViewModel : NotifyObject
    {
        private readonly IStoreDocumentService _storeDocumentService;
        /// <summary>
        /// Reassigned whenever a local change for the same document arrives, so the list factory
        /// always reads the newest instance.
        /// </summary>
        private Features.StoreDocuments.Models.Post.StoreDocument _storeDocument;
        /// <summary>
        /// Collects the change-stream subscription so StopCommand can end it.
        /// </summary>
        private readonly Disposable _disposable = new Disposable();
        private bool _inactive;
        private ListDataProxy<StoreDocumentItem> _storeDocumentItems;
        private string _title;

        public IPriceList PriceList { get; }

        public StoreDocumentItemListViewModel(
            IStoreDocumentService storeDocumentService,
            IPriceList priceList)
        {
            PriceList = priceList;
            _storeDocumentService =
                storeDocumentService ?? throw new ArgumentNullException(nameof(storeDocumentService));
        }

        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequested { get; } = new ViewRequest<ConfirmDialogRequestedArgs>();

        public ViewRequest<StoreDocumentItem> ItemDialogRequested { get; } = new ViewRequest<StoreDocumentItem>();

        public ViewRequest CloseRequested { get; } = new ViewRequest();
        
        public IListData<StoreDocumentItem> StoreDocumentItems => _storeDocumentItems;

        public string Title
        {
            get => _title;
            private set => Set(ref _title, value);
        }

        public bool Inactive
        {
            get => _inactive;
            private set => Set(ref _inactive, value);
        }

        public void Init(Guid storeDocumentId)
        {
            _storeDocument = _storeDocumentService.GetEditingStoreDocument(storeDocumentId);
            // The factory reads the _storeDocument field at call time rather than a captured list,
            // so a Reset after a document swap rebuilds from the new items.
            _storeDocumentItems = new ListDataProxy<StoreDocumentItem>(
                () => _storeDocument.ItemsList
                    .Do(t =>
                    {
                        t.PriceList = PriceList;
                        // Prices are hidden for Retrieval documents and shown for every other
                        // type.
                        t.PriceVisible = _storeDocument.Type != StoreDocumentType.Retrieval;
                    }).ToList(),
                null,
                null);

            // An empty string stands in when the type has no name.
            Title = _storeDocument.Type.GetTypeName() ?? "";
        }

        /// <summary>
        /// Requires Init first, since the handler reads _storeDocument.Id and _storeDocumentItems.
        /// </summary>
        public void StartCommand()
        {
            _storeDocumentService.StoreDocumentChanged
                .Subscribe(e =>
                    {
                        // Change events for other documents are ignored.
                        if (e.DocumentId != _storeDocument.Id)
                        {
                            return;
                        }

                        // Any local change replaces the held document, including change kinds that
                        // do not refresh the list below.
                        switch (e)
                        {
                            case StoreDocumentChangedArgs.LocalDocumentChanged localChange:
                                _storeDocument = localChange.Document;
                                break;
                        }

                        // Item adds, removes and replacements all send a Reset, so the proxy
                        // re-runs its factory and rebuilds the whole list.
                        switch (e)
                        {
                            case StoreDocumentChangedArgs.LocalDocumentChanged.ItemAdded _:
                            case StoreDocumentChangedArgs.LocalDocumentChanged.ItemRemoved _:
                                _storeDocumentItems.SourceChanged(
                                    new NotifyCollectionChangedEventArgs(
                                        NotifyCollectionChangedAction.Reset));
                                break;
                            case StoreDocumentChangedArgs.LocalDocumentChanged.ItemReplaced _:
                                _storeDocumentItems.SourceChanged(
                                    new NotifyCollectionChangedEventArgs(
                                        NotifyCollectionChangedAction.Reset));
                                break;
                        }
                    })
                .AttachTo(_disposable);
        }

        public void StopCommand()
        {
            _disposable.Dispose();
        }

        public void BackClickedCommand()
        {
            CloseRequested.OnNext(null);
        }

        public void StoreDocumentItemClicked(StoreDocumentItem item)
        {
            // While an item dialog is open, further clicks are dropped.
            if (Inactive)
            {
                return;
            }

            // Items whose product has no price-list entry cannot be opened.
            if (PriceList.GetPriceListItemByServerId(item.ProductId) == null)
            {
                return;
            }

            ItemDialogRequested?.OnNext(item);
            // Set after the request, so clicks stay blocked until ItemClosedCommand clears the
            // flag.
            Inactive = true;
        }

        public void ItemClosedCommand()
        {
            Inactive = false;
        }
    }
}
