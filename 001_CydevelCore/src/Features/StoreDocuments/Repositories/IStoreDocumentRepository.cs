/*
 * Declares local storage of store documents. It can load all documents, get or remove one by id,
 * and save one with or without its items. Per-item save and remove return list indexes, old and
 * new, or the removed index. HasEditingDocuments reports whether any are being edited.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cydevel.Core.Features.StoreDocuments.Models.Post;

namespace Cydevel.Core.Features.StoreDocuments.Repositories
{
    public interface IStoreDocumentRepository
    {
        Task<List<StoreDocument>> GetStoreDocuments();

        StoreDocument GetStoreDocument(Guid id);

        void SaveStoreDocument(StoreDocument storeDocument, bool saveItems);

        void RemoveStoreDocument(Guid storeDocumentId);

        (int oldIndex, int newIndex) SaveStoreDocumentItem(StoreDocument storeDocument, StoreDocumentItem storeDocumentItem);

        (int index, StoreDocumentItem removedItem) RemoveStoreDocumentItem(StoreDocument storeDocument, Guid storeDocumentItemId);

        bool HasEditingDocuments();
    }
}
